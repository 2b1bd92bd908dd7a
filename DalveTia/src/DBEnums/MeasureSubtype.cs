using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	/// <summary>
	/// Sleep depth values come first, then nutrition food groups, then how a weight was taken;
	/// the numbers are persisted. NotEstablished (0) goes to the server as no subtype.
	/// </summary>
	public enum MeasureSubtype : byte
	{
		NotEstablished = 0,
		Light = 1,
		Medium = 2,
		Deep = 3,
		Scale = 4,
		Grains = 5,
		Fruits = 6,
		Dairy = 7,
		Vegetables = 8,
		Proteins = 9,
		Manual = 10,
		Body_Fat = 11
	};
}
