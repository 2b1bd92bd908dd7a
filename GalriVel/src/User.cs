using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// Data contract exchanged between client apps and the server; only members marked DataMember
    /// are serialized, so a new property needs the attribute to travel.
    /// </summary>
    [DataContract]
    public class User
    {
        public User() { }

        /// <summary>
        /// Nullable so a partially filled user can be sent before the server assigns an id.
        /// </summary>
        [DataMember]
        public Int32? UserId { get; set; }

        /// <summary>
        /// User's email, used to uniquely identify a user.
        ///         Each oAuth provider will provider an email.  If the 
        ///         provider does not, the app will need to collect one.
        /// </summary>
        [DataMember]
        public String Email { get; set; }


        /// <summary>
        /// Serialized like every other member, so it goes wherever this object is sent.
        /// </summary>
        [DataMember]
        public String Token { get; set; }

        /// <summary>
        /// Subscription expiration date.
        /// </summary>
        [DataMember]
        public String SubscriptionExpiration { get; set; }


        /// <summary>
        /// Account is actively being used.  This can be toggled by the user
        ///         or by the EaaS System to deactivate them. 
        /// </summary>
        [DataMember]
        public Boolean? IsActive { get; set; }

        /// <summary>
        /// Empty if the user authenticates with an oAuth provider.
        /// </summary>
        [DataMember]
        public String Password { get; set; }


        /// <summary>
        /// Authentication provider (facebook, Google, EaaS, etc.)
        /// </summary>
        [DataMember]
        public Byte ProviderId { get; set; }

        /// <summary>
        /// Author, Beta Users 
        /// </summary>
        [DataMember]
        public Byte UserTypeId { get; set; }

        /// <summary>
        /// Id for user's profile.
        /// </summary>
        [DataMember]
        public Int32? ProfileId { get; set; }


        /// <summary>
        /// Carried alongside ProfileId so callers can show the name without a second lookup.
        /// </summary>
        [DataMember]
        public string ProfileName { get; set; }


        /// <summary>
        /// Small user description
        /// </summary>
        [DataMember]
        public string About { get; set; }

        /// <summary>
        /// 0 = female, 1 = male
        /// </summary>
        [DataMember]
        public bool? Gender { get; set; }

        /// <summary>
        /// Indicates if the user's profile is private(False). Only the user can search profiles they manage
        /// </summary>
        [DataMember]
        public bool? IsPublic { get; set; }

        /// <summary>
        /// Centimeters
        /// </summary>
        [DataMember]
        public decimal? HeightMetric { get; set; }

        /// <summary>
        /// Inches
        /// </summary>
        [DataMember]
        public decimal? HeightImperial { get; set; }

        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string MiddleName { get; set; }
        [DataMember]
        public string Prefix { get; set; }
        [DataMember]
        public string Suffix { get; set; }

        /// <summary>
        /// Date of Birth
        /// </summary>
        [DataMember]
        public string DateOfBirth { get; set; }

        /// <summary>
        /// kilograms
        /// </summary>
        [DataMember]
        public decimal? WeightMetric { get; set; }

        /// <summary>
        /// Pounds
        /// </summary>
        [DataMember]
        public decimal? WeightImperial { get; set; }

        /// <summary>
        /// Personal or Profile location
        /// </summary>
        [DataMember]
        public int? LocationId { get; set; }

        /// <summary>
        /// City and State are flattened copies of the location fields and are compared by
        /// IsEqualEditProfile.
        /// </summary>
        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public int? FitnessProfileId { get; set; }

        /// <summary>
        /// Not created by the constructor, so this stays null unless the sender fills it.
        /// </summary>
        [DataMember]
        public List<Device> Devices { get; set; }

        /// <summary>
        /// The registration date of this instance.
        /// </summary>
        /// <value>The registration date.</value>
       [DataMember]
       public string RegistrationDate { get; set; }

        /// <summary>
        /// The System related fields
        /// </summary>
        /// <value>The populations count.</value>
        [DataMember]
        public int PopulationsCount { get; set; }
        /// <summary>
        /// Non-nullable counts default to zero when absent from the payload.
        /// </summary>
        [DataMember]
        public int FriendsCount { get; set; }
        [DataMember]
        public byte? RelationshipToUser { get; set; }

       /// <summary>
       /// Not created by the constructor, so these lists stay null unless the sender fills them.
       /// </summary>
       [DataMember]
       public List<MiniUser> FriendsFriends { get; set; }

       [DataMember]
       public List<MiniGroup> FriendsGroups { get; set; }


       /// <summary>
       /// Goal Overview 
       /// </summary>
       /// <value>The goals overview.</value>
       [DataMember]
       public GoalOverview GoalsOverview { get; set; }

       /// <summary>
       /// Gets or sets the user pic.
       /// </summary>
       /// <value>The user pic.</value>
       [DataMember]
       public string UserPic { get; set; }

       [DataMember]
       public string AppAccessDeviceToken { get; set; }

       [DataMember]
       public Byte? AppAccessDeviceType { get; set; }

       [DataMember]
       public string LastDeviceSyncTime { get; set; }


       /// <summary>
       /// Shallow copy: Devices, FriendsFriends, FriendsGroups and GoalsOverview stay shared with
       /// the original, so editing them through the clone changes both objects.
       /// </summary>
       public User Clone()
       {
           return (User)this.MemberwiseClone();
       }

        /// <summary>
        /// Compares only the fields an edit-profile screen can change; ids, token, counts and lists
        /// are ignored, so two different users can compare equal here. anotherUser must not be
        /// null.
        /// </summary>
        public bool IsEqualEditProfile(User anotherUser)
        {

            if (!Object.Equals(About, anotherUser.About))
                return false;
            if (!Object.Equals(FirstName, anotherUser.FirstName))
                return false;
            if (!Object.Equals(LastName, anotherUser.LastName))
                return false;
            // Compares by calendar date so a change in time of day is not seen as an edit.
            // Convert.ToDateTime turns a null string into DateTime.MinValue, but throws
            // FormatException on text that does not parse, and parsing follows the current
            // culture.
            if (!Object.Equals(Convert.ToDateTime(DateOfBirth).Date, Convert.ToDateTime(anotherUser.DateOfBirth).Date))
                return false;
            if (!Object.Equals(Gender, anotherUser.Gender))
                return false;
            if (!Object.Equals(HeightImperial, anotherUser.HeightImperial))
                return false;
            if (!Object.Equals(HeightMetric, anotherUser.HeightMetric))
                return false;
            if (!Object.Equals(WeightImperial, anotherUser.WeightImperial))
                return false;
            if (!Object.Equals(WeightMetric, anotherUser.WeightMetric))
                return false;
            if (!Object.Equals(City, anotherUser.City))
                return false;
            if (!Object.Equals(State, anotherUser.State))
                return false;
            if (!Object.Equals(UserPic, anotherUser.UserPic))
                return false;
            if (!Object.Equals(IsPublic, anotherUser.IsPublic))
                return false;
            return true;
        }
    }

}
