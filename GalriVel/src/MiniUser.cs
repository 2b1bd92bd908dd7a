/*
 * Compact serializable user summary: id, thumbnail, profile and full names, about text, an
 * optional relationship byte and score, a public flag and a nested Location.
 */
using System.Runtime.Serialization;


namespace GalriVel
{
    [DataContract]
    public class MiniUser {
	    public MiniUser() 
        {
        }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public string UserPicThumbnail { get; set; }

        [DataMember]
        public string ProfileName { get; set; }

        [DataMember]
        public string About { get; set; }

        /// <summary>
        /// Nullable, so an absent relationship stays distinct from any byte value, including 0.
        /// </summary>
        [DataMember]
        public byte? RelationshipToUser { get; set; }

        [DataMember]
        public decimal? Score { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public bool IsPublic { get; set; }

        [DataMember]
        public Location Location { get; set; }
    }
}
