/*
 * Byte-sized codes 1 to 4 naming which application is calling.
 */
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	public enum CallerApp : byte
	{
		Fitness = 1,
		Medical = 2,
		AdminSite = 3,
		PharmacistSite = 4
	};
}
