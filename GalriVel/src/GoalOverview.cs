/*
 * Serializable shapes for a user's goal summary and for a notification record, both plain
 * auto-properties with no logic. GoalOverview carries each measure twice, once per unit system,
 * and Notification records who posted a message and whom it targets.
 */
using System;
using System.Runtime.Serialization;

namespace GalriVel
{

    /// <summary>
    /// Score and UserId are non-nullable and default to 0, while each of the six measures has a
    /// nullable Imperial and Metric pair; the two halves of a pair are independent properties, so
    /// setting one does not fill the other.
    /// </summary>
    public class GoalOverview
    {
        public GoalOverview()
        {

        }

        
        [DataMember]
        public Int32 UserId { get; set; }

        [DataMember]
        public Decimal Score { get; set; }

        [DataMember]
        public Decimal? CalorieBurnImperial { get; set; }

        [DataMember]
        public Decimal? HydrationImperial { get; set; }

        [DataMember]
        public Decimal? SleepImperial { get; set; }

        [DataMember]
        public Decimal? TotalStepsImperial { get; set; }

        [DataMember]
        public Decimal? TargetWeightImperial { get; set; }

        [DataMember]
        public Decimal? ActivityImperial { get; set; }

        [DataMember]
        public Decimal? CalorieBurnMetric { get; set; }

        [DataMember]
        public Decimal? HydrationMetric { get; set; }

        [DataMember]
        public Decimal? SleepMetric { get; set; }

        [DataMember]
        public Decimal? TotalStepsMetric { get; set; }

        [DataMember]
        public Decimal? TargetWeightMetric { get; set; }

        [DataMember]
        public Decimal? ActivityMetric { get; set; }

    }
    
    /// <summary>
    /// Data Contract class for notification type
    /// Description: Provides the facility to handle notification types 
    /// </summary>
    [DataContract]
    public class Notification
    {
       
        public Notification() { }
        [DataMember]
        public String TimeText { get; set; }
        /// <summary>
        /// This id is a nullable 64-bit value, wider than the Int32 NotificationID of
        /// MiniNotification, so it can be null when no id has been set.
        /// </summary>
        [DataMember]
        public Int64? NotificationID { get; set; }
        [DataMember]
        public String AddedOn { get; set; }
        [DataMember]
        public String Text { get; set; }
        [DataMember]
        public int NotificationTypeID { get; set; }
        [DataMember]
        public String CallbackParams { get; set; }
        [DataMember]
        public String Thumbnail { get; set; }    
        [DataMember]
        public Int32? PosterUserID { get; set; }
        [DataMember]
        public Int32? PosterPopulationID { get; set; }
        [DataMember]
        public Int32? PosterPharmacyID { get; set; }
        [DataMember]
        public Int32? TargetUserID { get; set; }
        [DataMember]
        public Int32? TargetPopulationID { get; set; }
        [DataMember]
        public Boolean? TargetPopulationAdmins { get; set; }
        /// <summary>
        /// TargetAll is the only non-nullable target field and defaults to false; the user,
        /// population, admin and app targets can each be null when not set.
        /// </summary>
        [DataMember]
        public Boolean TargetAll { get; set; }
        [DataMember]
        public byte? TargetApp { get; set; }

    }
}
