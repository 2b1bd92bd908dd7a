/*
 * Carries one timed reading as a data contract: who took it, from which device, its value in both
 * unit systems, an optional GPS position and timezone, and nested enums naming the type and
 * subtype numbers.
 */
using System;
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class Measurement
    {
        public Measurement(){}

        [DataMember]
        public Int64? MeasurementId { get; set; }

        [DataMember]
        public int UserId { get; set; }

        /// <summary>
        /// Start and end are kept as strings; no parsing or ordering check happens here.
        /// </summary>
        [DataMember]
        public string MeasurementStart { get; set; }

        [DataMember]
        public string MeasurementEnd { get; set; }

        [DataMember]
        public decimal? ValueMetric { get; set; }

        [DataMember]
        public decimal? ValueImperial { get; set; }

        [DataMember]
        public Int32? DeviceId { get; set; }

        /// <summary>
        /// This is stored as Int16 while MeasurementTypeEnum is byte-based, so a cast is needed
        /// between them, and numbers outside the enum are still accepted.
        /// </summary>
        [DataMember]
        public Int16? MeasurementTypeId { get; set; }

        [DataMember]
        public Int16? MeasurementSubtypeId { get; set; }

        [DataMember]
        public String SynchronizationTime { get; set; }

        [DataMember]
        public decimal? GPSLatitude { get; set; }

        [DataMember]
        public decimal? GPSLongitute { get; set; }

        [DataMember]
        public Int16? Timezone { get; set; }

        /// <summary>
        /// MeasurementTypeId values; they share their numbers with the app's measurement types.
        /// </summary>
        public enum MeasurementTypeEnum : byte
        {
            /// <summary>
            /// The numbers are sparse, so values such as 1, 5 and 10 have no name here.
            /// </summary>
            Water = 2,
            SleepTime = 3,
            Steps = 4,
            Calories = 6,
            Fat = 9,
            BPSystolic = 11,
            BPPulse = 12
        }

        /// <summary>
        /// MeasurementSubtypeId values: the source of a reading.
        /// </summary>
        public enum MeasurementSubtypeEnum : byte
        {
            AAC = 1,
            BP = 2,
            Bioelectric = 3,
            Eatino = 4,
            Fitness = 5,
            Manual = 6,
            MiCoach = 7,
            Omron = 8,
            SPO2 = 9
        }
    }
}
