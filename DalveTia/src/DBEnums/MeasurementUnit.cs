/*
 * Byte-sized unit system choice: Metric is 1, Imperial is 2.
 */
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DBEnums
{
	public enum MeasurementUnit : byte
	{
		Metric = 1,
		Imperial = 2
	};
}
