/*
 * Serializable read model of one goal: owner by fitness profile or population, goal type,
 * day-specific flag, tracking start, one target value in metric and imperial units, a fetch date
 * and score, and optional default-goal link and start weights.
 */
using System;
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class GoalDisplay
    {
        public GoalDisplay()
        { }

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
       /// One value per unit system, where GoalSettings holds lists; both units are stored as given
       /// and nothing here converts one into the other.
       /// </summary>
       [DataMember]
        public decimal ValueMetric { get; set; }

       [DataMember]
        public decimal ValueImperial { get; set; }

       [DataMember]
        public string FetchDate { get; set; }

       [DataMember]
        public decimal Score { get; set; }

       [DataMember]
        public int? GoalsDefaultID { get; set; }

       [DataMember]
        public Decimal? StartWeightMetric { get; set; }

       [DataMember]
        public Decimal? StartWeightImperial { get; set; }
    }

}
