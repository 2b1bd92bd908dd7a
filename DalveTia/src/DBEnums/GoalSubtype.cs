/*
 * Byte-sized goal direction codes: Loose is 1 and Gain is 2.
 */
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	public enum GoalSubtype : byte
	{
		Loose = 1,
		Gain = 2
	};
}
