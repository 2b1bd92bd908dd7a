/*
 * Holds two data contracts: Device describes a device by type id, code, active flag and optional
 * pill-organiser order, and Login carries an email, a secret string, the calling app's name and
 * device details. Only members marked [DataMember] take part in DataContractSerializer output.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class Device
    {
        public Device()
        {
        }
        [DataMember]
        public int? DeviceId { get; set; }
        [DataMember]
        public int DeviceTypeId { get; set; }
        [DataMember]
        public string DeviceCode { get; set; }
        [DataMember]
        public bool IsActive { get; set; }
        [DataMember]
        public int? PillOrganiserOrderId { get; set; }
        /// <summary>
        /// Has no [DataMember], so DataContractSerializer skips it and it never travels with a
        /// serialized Device.
        /// </summary>
        public string bluetoothAddress { get; set; }

        /// <summary>
        /// The kind of device the app runs on (Login.AppAccessDeviceType).
        /// </summary>
        public enum DeviceAccessType : byte
        {
            /// <summary>
            /// The enum's byte base type matches Login.AppAccessDeviceType, so
            /// (byte)DeviceAccessType.Android yields 2 for the Login constructor.
            /// </summary>
            Android = 2
        }
    }

    [DataContract]
    public class Login
    {
        public Login()
        { }

        /// <summary>
        /// Sets only four members; LastSyncTime and AppAccessDeviceToken stay null until assigned
        /// separately, and the password argument is stored in OtherTruth.
        /// </summary>
        public Login(string pEmail, string pPassword, string pCallerApp, byte pAppAccessDeviceType)
        {
            Email = pEmail;
            OtherTruth = pPassword;
            CallerApp = pCallerApp;
            AppAccessDeviceType = pAppAccessDeviceType;
        }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string OtherTruth { get; set; }

        [DataMember]
        public string CallerApp { get; set; }

        [DataMember]
        public string LastSyncTime { get; set; }

        [DataMember]
        public string AppAccessDeviceToken { get; set; }

        [DataMember]
        public byte? AppAccessDeviceType { get; set; }
    }
}
