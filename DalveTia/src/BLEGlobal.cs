/*
 * Holds the Bluetooth Low Energy UUIDs: the 0xFFF0 service and its 0xFFF1 characteristic, plus
 * standard Bluetooth SIG identifiers.
 */
using Android.Content;
using Android.Content.PM;

namespace DalveTia
{
    public class BLEGlobal
    {
        public BLEGlobal() {
        }

        public static Java.Util.UUID UUID_SERVICE = Java.Util.UUID.FromString("0000fff0-0000-1000-8000-00805f9b34fb");
        public static Java.Util.UUID UUID_CHARACTERISTIC_COMMUNICATION = Java.Util.UUID.FromString("0000fff1-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// This is the standard 0x2902 Client Characteristic Configuration descriptor, written to
        /// turn notifications on or off. 0x180A and 0x2A23 are the standard Device Information
        /// service and System ID characteristic.
        /// </summary>
        public static readonly Java.Util.UUID UUID_DESCRIPTOR_CONFIGURATION = Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        public static readonly Java.Util.UUID UUID_DEVICE_INFORMATION = Java.Util.UUID.FromString("0000180a-0000-1000-8000-00805f9b34fb");
        public static readonly Java.Util.UUID UUID_CHARACTERISTIC_SYSTEMID = Java.Util.UUID.FromString("00002a23-0000-1000-8000-00805f9b34fb");
    }
}
