/*
 * Data contract for a board post with its author's profile name and thumbnail carried beside the
 * message fields that BoardMsg also has, so one object holds both.
 */
using System;
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class BoardPost
    {
        public BoardPost()
        { }

        [DataMember]
        public int UserId { get; set; }
        [DataMember]
        public string UserPicThumbnail { get; set; }
        [DataMember]
        public string ProfileName { get; set; }
        [DataMember]
        public Int64 BoardMsgId { get; set; }
        [DataMember]
        public int PopulationId { get; set; }
        [DataMember]
        public String Message { get; set; }
        /// <summary>
        /// Like BoardMsg.PostedOn, this time is an unparsed string, and no conversion between the
        /// two classes is shown.
        /// </summary>
        [DataMember]
        public string PostedOn { get; set; }
}

}
