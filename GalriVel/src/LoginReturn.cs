/*
 * Serializable result and statistic shapes, plus TwoWeeks, the one type here with logic.
 * LoginReturn bundles the user, session, goal settings and notifications of a login, and the stat
 * classes carry scores and averages in both unit systems. TwoWeeks turns any moment into a
 * midnight-aligned, Sunday-to-Sunday window of fourteen days that contains it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class LoginReturn
    {
        /// <summary>
        /// This is a public field rather than a property; the constructor sets it to false, which
        /// is the same as its default.
        /// </summary>
        [DataMember]
        public Boolean IsSucessWithTempPassword;
        /// <summary>
        /// The lists start empty so callers can add to them without a null check, while User and
        /// Session stay null until set. The data contract serializer does not run constructors, so
        /// a deserialized instance has null lists when the payload omits them.
        /// </summary>
        public LoginReturn()
        {
            IsSucessWithTempPassword = false;
            this.GoalSettings = new List<GoalSettings>();
            this.Notifications = new List<Notification>();
            
        }
        [DataMember]
        public User User { get; set; }
        [DataMember]
        public Session Session { get; set; }
        [DataMember]
        public List<GoalSettings> GoalSettings { get; set; }
        [DataMember]
        public List<Notification> Notifications { get; set; }
    }

    /// <summary>
    /// User's specific goal type stats
    /// </summary>
    [DataContract]
    public class UserGoalTypeStat
    {
        public UserGoalTypeStat() { }

        [DataMember]
        public byte GoalTypeID { get; set; }
        [DataMember]
        public byte Timescale { get; set; }
        [DataMember]
        public decimal AvgUserMetric { get; set; }
        [DataMember]
        public decimal AvgUserImperial { get; set; }
        [DataMember]
        public decimal AvgFriendsMetric { get; set; }
        [DataMember]
        public decimal AvgFriendsImperial { get; set; }
        [DataMember]
        public decimal AvgAllMetric { get; set; }
        [DataMember]
        public decimal AvgAllImperial { get; set; }
    }

    /// <summary>
    /// Gender and age specific measurement stat
    /// </summary>
    [DataContract]
    public class GenderAgeGroupStat
    {
        public GenderAgeGroupStat() { }

        [DataMember]
        public byte MeasurementTypeID { get; set; }
        [DataMember]
        public decimal ValueMetric { get; set; }
        [DataMember]
        public decimal ValueImperial { get; set; }        
    }

    [DataContract]
    public class UserGoalStat
    {
        public UserGoalStat() { }

        [DataMember]
        public byte Timescale { get; set; }
        [DataMember]
        public MiniUser User { get; set; }
        [DataMember]
        public decimal ActivityScore { get; set; }
        [DataMember]
        public decimal CalorieBurnScore { get; set; }
        [DataMember]
        public decimal HydrationScore { get; set; }
        [DataMember]
        public decimal SleepScore { get; set; }
        [DataMember]
        public decimal TotalStepsScore { get; set; }
        [DataMember]
        public decimal TargetWeightScore { get; set; }
    }

    [DataContract]
    public class UserGoalMiniStat
    {
        public UserGoalMiniStat() { }

        [DataMember]
        public MiniUser User { get; set; }
        [DataMember]
        public decimal AverageScoreDay { get; set; }
        [DataMember]
        public decimal AverageScoreWeek { get; set; }
    }

    public class TwoWeeks 
    {
        /// <summary>
        /// DayOfWeek counts Sunday as 0, so 7 minus it moves forward 1 to 7 days to the next Sunday
        /// and never stays on the same day; the start falls 14 days earlier. Example: a Wednesday
        /// at 15:30 gives 7 - 3 = 4, so the end is the following Sunday and the start is the Sunday
        /// two weeks before it. A Sunday gives 7 - 0 = 7, so it opens the window's second week.
        /// </summary>
        public TwoWeeks(DateTime _date) 
        {
            date = _date;
            endDate = _date.AddDays(7 - (int)_date.DayOfWeek);
            startDate = endDate.AddDays(-14);

            // Truncation runs after the day arithmetic and drops the time of day. The new values
            // have DateTimeKind Unspecified whatever the input's kind, while date keeps its time
            // and kind.
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0);
            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
        }

        public DateTime date { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }

    [DataContract]
    public class ContinuityStat 
    {
        public ContinuityStat() { }
        [DataMember]
        public string FetchDate { get; set; }
        [DataMember]
        public decimal CaloriesScore { get; set; }
        [DataMember]
        public decimal HydrationScore { get; set; }
        [DataMember]
        public decimal SleepScore { get; set; }
        [DataMember]
        public decimal StepsScore { get; set; }
        [DataMember]
        public decimal WeightScore { get; set; }
        [DataMember]
        public decimal DistanceScore { get; set; }
    }

    [DataContract]
    public class SyncDate 
    {
        public SyncDate() { }
        /// <summary>
        /// Both strings are stored as given, without parsing; the parameterless constructor leaves
        /// them null.
        /// </summary>
        public SyncDate(String _date, String _lastSyncDate) 
        {
            Date = _date;
            LastSynDate = _lastSyncDate;
        }
        [DataMember]
        public string Date;
        [DataMember]
        public string LastSynDate;
    }
}
