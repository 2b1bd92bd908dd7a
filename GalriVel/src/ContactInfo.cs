/*
 * Serializable contact record: up to three phone numbers, an email, a street address, optional GPS
 * coordinates, and a location id with city and state.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class ContactInfo
    {
        public ContactInfo()
        { }

        /// <summary>
        /// Nullable, so an instance can exist before an id is assigned; with default DataMember
        /// settings a null value is still written out.
        /// </summary>
        [DataMember]
        public int? ContactInfoId { get; set; }

        [DataMember]
        public string PhoneNo1 { get; set; }

        [DataMember]
        public string PhoneNo2 { get; set; }

        [DataMember]
        public string PhoneNo3 { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Latitude and longitude are separately nullable decimals, so either can be set without
        /// the other and no range is checked here.
        /// </summary>
        [DataMember]
        public decimal? GPSLattitude { get; set; }

        [DataMember]
        public decimal? GPSLongitude { get; set; }

        [DataMember]
        public int? LocationId { get; set; }

        [DataMember]
        public string City { get; set; }

       [DataMember]
       public string State { get; set; }

    }

}
