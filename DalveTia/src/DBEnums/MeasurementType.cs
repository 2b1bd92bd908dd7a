/*
 * Byte-sized measurement kinds numbered 1 to 10, so zero matches no member.
 */
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	public enum MeasurementType : byte
	{
		Activity = 1,
		Hydration = 2,
		Sleep = 3,
		Steps = 4,
		Weight = 5,
		Calories = 6,
		SleepMinutes = 7,
		SleepMovement = 8,
		Fat = 9,
		Nutrition = 10
	}
}
