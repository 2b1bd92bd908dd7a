/*
 * Table row for one timed reading: a decimal value between a start and an end time, with its unit,
 * device, type ids, sync time and optional location and timezone.
 */
using System;
using SQLite;

namespace DalveTia
{
	public class DbMeasurement
	{
		public DbMeasurement ()
		{
			
		}
		[PrimaryKey, AutoIncrement]
		public int MeasurementId {get; set;}
		public DateTime MeasurementStart {get; set;}
		public DateTime MeasurementEnd {get; set;}
		public decimal Value {get; set;}
		public int MeasurementUnit {get; set;}
		public string DeviceCode { get; set; }
		/// <summary>
		/// Nullable, so a reading can carry a device code without a linked device row.
		/// </summary>
		public int? DeviceId { get; set; }
		public short MeasurementTypeId { get; set; }
		public short? MeasurementSubtypeId { get; set; }
		public DateTime SynchronizationTime { get; set; }
		public decimal? GPSLatitude { get; set; }
		public decimal? GPSLongitute { get; set; }
		public short? Timezone { get; set; }
	}
}
