/*
 * Carries a session's string id, its user id and a string start time as a data contract.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
	/// <summary>
	/// Session info
	/// </summary>
   [DataContract]	
   public class Session
    {
        public Session(){ }

		[DataMember]
		public string SessionId { get; set; }

		[DataMember]
		public int UserId { get; set; }

		[DataMember]
		public string Start { get; set; }
    }
}
