/*
 * Carries one goal as a data contract, with its type, a string tracking start and an optional
 * target held in both metric and imperial units.
 */
using System;
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class Goal
    {
        public Goal() { }

         [DataMember]
        public Int64 GoalId { get; set; }

         [DataMember]
         public Int32 GoalTypeId { get; set; }

         [DataMember]
         public string GoalTrackingStart { get; set; }

         [DataMember]
         public decimal? ValueMetric { get; set; }

         [DataMember]
         public decimal? ValueImperial { get; set; }

         [DataMember]
         public bool IsDaySpecific { get; set; }

         /// <summary>
         /// Both owners are nullable, and nothing here checks that either one is set.
         /// </summary>
         [DataMember]
        public Int32? UserId { get; set; }
         [DataMember]
        public Int32? PopulationId { get; set; }
    }
}
