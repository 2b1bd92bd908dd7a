/*
 * Plain data holders for a user's alarm settings, notification preferences and a short
 * notification reference, with no behaviour beyond empty constructors and auto-properties. Callers
 * set the values; nothing here validates them or checks one against another.
 */
using System;
using System.Runtime.Serialization;

namespace GalriVel
{

    /// <summary>
    /// Every property is nullable, so null can mark a setting the sender left out, as distinct from
    /// zero or false. The class has no DataContract attribute, unlike MiniNotification; under the
    /// data contract serializer such a type is serialized by its public members, not chosen by the
    /// DataMember marks.
    /// </summary>
    public class Alarm
    {

        public Alarm()
        {

        }

        [DataMember]
        public Int32? UserId { get; set; }

        [DataMember]
        public Int32? DeviceId { get; set; }

        [DataMember]
        public Int32? Height { get; set; }

        [DataMember]
        public Int32? Weight { get; set; }

        [DataMember]
        public Byte? AlarmHour { get; set; }

        [DataMember]
        public Byte? AlarmMinute { get; set; }

        /// <summary>
        /// AlarmDays is stored separately from the per-day wake-up flags below, and no code here
        /// keeps the two in step.
        /// </summary>
        [DataMember]
        public Byte? AlarmDays { get; set; }

        [DataMember]
        public Byte? ActiveAlarmStartHour { get; set; }

        [DataMember]
        public Byte? ActiveAlarmEndHour { get; set; }

        [DataMember]
        public Byte? ActiveAlarmDays { get; set; }

        [DataMember]
        public Byte? ActiveAlarmInterval { get; set; }

        [DataMember]
        public Boolean? WakeUpSwitchOn { get; set; }

        /// <summary>
        /// The every-day flag and the seven weekday flags are independent values, so a reader has
        /// to decide how to combine them when both are set.
        /// </summary>
        [DataMember]
        public Boolean? WakeUpEveryDaySwitchOn { get; set; }

        [DataMember]
        public Boolean? WakeUpMondaySwitchOn { get; set; }

        [DataMember]
        public Boolean? WakeUpTuesdaySwitchOn { get; set; }

        [DataMember]
        public Boolean? WakeUpWednesdaySwitchOn { get; set; }

        [DataMember]
        public Boolean? WakeUpThursdaySwitchOn { get; set; }

        [DataMember]
        public Boolean? WakeUpFridaySwitchOn { get; set; }

        [DataMember]
        public Boolean? WakeUpSaturdaySwitchOn { get; set; }

        [DataMember]
        public Boolean? WakeUpSundaySwitchOn { get; set; }
     
        [DataMember]
        public Boolean? ActiveSwitchOn { get; set; }

        [DataMember]
        public Boolean? ActiveEveryDaySwitchOn { get; set; }

        [DataMember]
        public Boolean? ActiveMondaySwitchOn { get; set; }

        [DataMember]
        public Boolean? ActiveTuesdaySwitchOn { get; set; }

        [DataMember]
        public Boolean? ActiveWednesdaySwitchOn { get; set; }

        [DataMember]
        public Boolean? ActiveThursdaySwitchOn { get; set; }

        [DataMember]
        public Boolean? ActiveFridaySwitchOn { get; set; }

        [DataMember]
        public Boolean? ActiveSaturdaySwitchOn { get; set; }

        [DataMember]
        public Boolean? ActiveSundaySwitchOn { get; set; }

        [DataMember]
        public Boolean? IntelligentAwakeSwitchOn { get; set; }

        [DataMember]
        public Byte? IntelligentAwake { get; set; }

    }

    /// <summary>
    /// Unlike Alarm, these members are non-nullable, so an unfilled instance reports 0 ids, false
    /// flags and UnitSystemType 0 rather than unset; only the two dates can be null.
    /// </summary>
    public class NotificationSetting
    {
        public NotificationSetting()
        {

        }

        [DataMember]
        public Int32 NotificationSettingID { get; set; }

        [DataMember]
        public Int32 FitnessProfileID { get; set; }

        [DataMember]
        public Boolean IsHydration { get; set; }

        [DataMember]
        public Boolean IsWeight { get; set; }

        [DataMember]
        public Boolean IsSyncNSave { get; set; }

        [DataMember]
        public Boolean IsCoaching { get; set; }

        [DataMember]
        public DateTime? CreatedDate { get; set; }

        [DataMember]
        public DateTime? ModifiedDate { get; set; }

        [DataMember]
        public Int32 UnitSystemType { get; set; }
    }
    /// <summary>
    /// Because the class is marked DataContract, only its DataMember properties take part in data
    /// contract serialization.
    /// </summary>
    [DataContract]
    public class MiniNotification
    {
        public MiniNotification()
        {
        }

        [DataMember]
        public Int32 NotificationID { get; set; }

        [DataMember]
        public Int32 NotificationTypeID { get; set; }

        [DataMember]
        public String CallbackParams { get; set; }
    }
}
