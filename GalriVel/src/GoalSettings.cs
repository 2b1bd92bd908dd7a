/*
 * Editable goal settings with the same identifying fields as GoalDisplay but a list of target
 * values per unit system. The copy constructor builds a new instance from an existing one; no
 * score or fetch date is kept here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class GoalSettings
    {
        public GoalSettings()
        {}

       /// <summary>
       /// Copies all eleven members. The two lists are assigned by reference, so adding to
       /// ValMetric on the copy also changes the original's list; passing null throws
       /// NullReferenceException on the first read.
       /// </summary>
       public GoalSettings(GoalSettings otherGoalSettings)
        {
            GoalID = otherGoalSettings.GoalID;
            FitnessProfileID = otherGoalSettings.FitnessProfileID;
            PopulationID = otherGoalSettings.PopulationID;
            GoalTypeID = otherGoalSettings.GoalTypeID;
            IsDaySpecific = otherGoalSettings.IsDaySpecific;
            GoalTrackingStart = otherGoalSettings.GoalTrackingStart;
            ValMetric = otherGoalSettings.ValMetric;
            ValImperial = otherGoalSettings.ValImperial;
            GoalsDefaultID = otherGoalSettings.GoalsDefaultID;
            StartWeightMetric = otherGoalSettings.StartWeightMetric;
            StartWeightImperial = otherGoalSettings.StartWeightImperial;
        }

        [DataMember]
        public Int64 GoalID { get; set; }

        [DataMember]
        public int? FitnessProfileID { get; set; }

        [DataMember]
        public int? PopulationID { get; set; }

       [DataMember]
        public byte GoalTypeID { get; set; }

       [DataMember]
        public bool IsDaySpecific { get; set; }

        [DataMember]
        public string GoalTrackingStart { get; set; }

        /// <summary>
        /// No constructor creates these lists, so they stay null until assigned, copied or
        /// deserialized with values.
        /// </summary>
        [DataMember]
        public List<decimal> ValMetric { get; set; }

        [DataMember]
        public List<decimal> ValImperial { get; set; }

        [DataMember]
        public int? GoalsDefaultID { get; set; }

        [DataMember]
        public Decimal? StartWeightMetric { get; set; }

        [DataMember]
        public Decimal? StartWeightImperial { get; set; }
    }

}
