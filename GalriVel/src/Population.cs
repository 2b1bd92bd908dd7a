/*
 * Serializable population record that flattens contact details into its own fields and nests its
 * admin as a MiniUser. Clone returns a shallow copy, and IsEqualEditTeam compares two instances on
 * five settings only, so a copy taken earlier can be compared with a later edited instance.
 */
using System;
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class Population
    {
        public Population()
        { }

        [DataMember]
        public int? PopulationId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// ContactInfoId sits beside copies of ContactInfo's fields; nothing in this class keeps
        /// the id and those fields in step.
        /// </summary>
        [DataMember]
        public int? ContactInfoId { get; set; }

        [DataMember]
        public string DateCreated { get; set; }

        [DataMember]
        public int MemberCount { get; set; }

        [DataMember]
        public string PopulationPic { get; set; }
        
        [DataMember]
        public int? PopulationAppId { get; set; }

        [DataMember]
        public bool IsPublic { get; set; }

        [DataMember]
        public bool IsFollowOnly { get; set; }

        [DataMember]
        public int? AdminId { get; set; }

        [DataMember]
        public bool MsgBoardLocked { get; set; }

        [DataMember]
        public bool ApproveMembers { get; set; }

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

        [DataMember]
        public MiniUser Admin { get; set; }

        [DataMember]
        public Byte? UsersStatus { get; set; }

        [DataMember]
        public bool? UsersReceiveMsgNotfFlag { get; set; }

        [DataMember]
        public bool IsOpen { get; set; }

        /// <summary>
        /// MemberwiseClone copies field values only: strings and value types become independent,
        /// but Admin still refers to the same MiniUser, so changing the clone's Admin object also
        /// changes the original's.
        /// </summary>
        public Population Clone()
        {
            return (Population) this.MemberwiseClone();
        }

        /// <summary>
        /// Returns true only when Name, Description, IsPublic, ApproveMembers and MsgBoardLocked
        /// all match; every other field, such as City or MemberCount, is ignored. A null argument
        /// throws NullReferenceException.
        /// </summary>
        public bool IsEqualEditTeam(Population anotherTeam)
        {
            // object.Equals treats two null strings as equal and compares boxed bools by value:
            // Name "Runners" on both, Description null on both and equal flags give true even when
            // Email differs.
            if (!object.Equals(this.Name, anotherTeam.Name))
            {
                return false;
            }
            if (!object.Equals(this.Description, anotherTeam.Description))
            {
                return false;
            }
            if (!object.Equals(this.IsPublic, anotherTeam.IsPublic))
            {
                return false;
            }
            if (!object.Equals(this.ApproveMembers, anotherTeam.ApproveMembers))
            {
                return false;
            }
            if (!object.Equals(this.MsgBoardLocked, anotherTeam.MsgBoardLocked))
            {
                return false;
            }
            return true;
        }
    }
}
