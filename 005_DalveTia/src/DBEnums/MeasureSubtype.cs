using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	/// <summary>
	/// Sleep depth values come first, then nutrition food groups; the numbers are persisted.
	/// </summary>
	public enum MeasureSubtype : byte
	{
		Light = 1,
		Medium = 2,
		Deep = 3,
		Scale = 4,
		Grains = 5,
		Fruits = 6,
		Dairy = 7,
		Vegetables = 8,
		Proteins = 9
	};
}
