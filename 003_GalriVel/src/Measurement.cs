using System;
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// One measurement reading; dates are carried as strings, so their format is set by whoever
    /// produces them.
    /// </summary>
    [DataContract]
    public class Measurement
    {
        public Measurement(){}

        /// <summary>
        /// Nullable so a new reading can be sent before the server assigns an id.
        /// </summary>
        [DataMember]
        public Int64? MeasurementId { get; set; }

        /// <summary>
        /// Not nullable, so a missing UserId deserializes as zero.
        /// </summary>
        [DataMember]
        public int UserId { get; set; }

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

        [DataMember]
        public Int16? MeasurementTypeId { get; set; }

        [DataMember]
        public Int16? MeasurementSubtypeId { get; set; }

        [DataMember]
        public String SynchronizationTime { get; set; }

        [DataMember]
        public decimal? GPSLatitude { get; set; }

        /// <summary>
        /// The member name is part of the serialized contract; renaming it breaks the exchange with
        /// existing peers.
        /// </summary>
        [DataMember]
        public decimal? GPSLongitute { get; set; }

        /// <summary>
        /// Int16 offset whose unit is not fixed here.
        /// </summary>
        [DataMember]
        public Int16? Timezone { get; set; }
    }
}
