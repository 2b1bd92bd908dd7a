/*
 * Serializable record of one message-board post: its id, the population it belongs to, the posting
 * user, the text and a posting time kept as a string.
 */
using System;
using System.Runtime.Serialization;


namespace GalriVel
{
    [DataContract]
    public class BoardMsg
    {
        public BoardMsg()
        { }

        [DataMember]
        public Int64 BoardMsgId { get; set; }

        [DataMember]
        public int PopulationId { get; set; }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public String Message { get; set; }

        /// <summary>
        /// PostedOn is a plain string, so its date format is whatever the code filling it uses;
        /// nothing here parses or checks it.
        /// </summary>
        [DataMember]
        public string PostedOn { get; set; }
    }
}
