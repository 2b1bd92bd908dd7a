/*
 * Byte-sized device kinds, with None as zero and three device codes.
 */
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	public enum DeviceType : byte
	{
		None = 0,
		Band = 1,
		Scale = 2,
		PillOrganiser = 3
	};
}
