/*
 * Serializable summary of a group: id, name, member and invite counts, picture, goal type codes, a
 * nullable status byte, the leader as a MiniUser, a description and flags for visibility, board
 * locking and member approval.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace GalriVel
{
    [DataContract]
    public class MiniGroup
    {
	    /// <summary>
	    /// Starts GoalTypes as an empty list so new instances never hold null there;
	    /// DataContractSerializer does not run constructors, so a deserialized group missing that
	    /// member gets null.
	    /// </summary>
	    public MiniGroup() 
        {
            GoalTypes = new List<byte>();
        }

        [DataMember]
        public int GroupId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int MembersCount { get; set; }

        [DataMember]
        public string GroupPicThumbnail { get; set; }

        [DataMember]
        public List<byte> GoalTypes { get; set; }

        [DataMember]
        public Byte? UsersStatus { get; set; }

        /// <summary>
        /// Nested MiniUser, so the leader serializes with that class's members inside each group.
        /// </summary>
        [DataMember]
        public MiniUser Leader { get; set; }

        [DataMember]
        public bool IsPublic { get; set; }

        [DataMember]
        public bool MsgBoardLocked { get; set; }

        [DataMember]
        public bool ApproveNewUsers { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int UsersInvited { get; set; }
    }

    
}
