using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// Data contract holding the city and state a User's LocationId refers to.
    /// </summary>
    [DataContract]
    public class Location
    {
        public Location(){ }
       /// <summary>
       /// Gets or sets the location id.
       /// </summary>
       /// <value>The location id.</value>
        [DataMember]
        public int LocationId { get; set; }

       /// <summary>
       /// Gets or sets the city.
       /// </summary>
       /// <value>The city.</value>
        [DataMember]
        public string City { get; set; }
         /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [DataMember]
        public string State { get; set; }
    }
}
