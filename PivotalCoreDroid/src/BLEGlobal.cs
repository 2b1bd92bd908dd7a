/*
 * Holds fixed GATT service, characteristic and descriptor identifiers and chooses between two sets
 * of them by device name. Each getter calls BluetoothHelper.IsScale once: it returns the scale
 * identifier when that is true and the other identifier otherwise. Callers pass only a name, so
 * which identifiers a device gets rests wholly on IsScale.
 */
using Java.Util;

namespace Pivotal.Core.Droid
{
    public class BLEGlobal
    {
        /// <summary>
        /// These two fields are not readonly, so assigning either one changes what every non-scale
        /// getter that returns it yields from then on.
        /// </summary>
        public static UUID UUID_SERVICE = UUID.FromString("0000fff0-0000-1000-8000-00805f9b34fb");
        public static UUID UUID_CHARACTERISTIC_COMMUNICATION = UUID.FromString("0000fff1-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_DESCRIPTOR_CONFIGURATION = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        public static readonly UUID UUID_DEVICE_INFORMATION = UUID.FromString("0000180a-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_CHARACTERISTIC_SYSTEMID = UUID.FromString("00002a23-0000-1000-8000-00805f9b34fb");

        public static readonly UUID UUID_SCALE_SERVICE_DEVICE_INFORMATION = UUID.FromString("00001800-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_SCALE_CHARACTERISTIC_SYSTEMID = UUID.FromString("00002a00-0000-1000-8000-00805f9b34fb");

        public static readonly UUID UUID_SCALE_SERVICE_DATA = UUID.FromString("0000ffe0-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_SCALE_CHARACTERISTIC_COMMUNICATION = UUID.FromString("0000ffe4-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_DESCRIPTOR_DATA_SCALE = UUID.FromString("00002901-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// For scales, settings use a service and characteristic of their own, separate from the
        /// ffe0/ffe4 pair used for measurement data.
        /// </summary>
        public static readonly UUID ScaleSettingsServiceUuid = UUID.FromString("0000ffe5-0000-1000-8000-00805f9b34fb");
        public static readonly UUID ScaleSettingsCharacteristicUuid = UUID.FromString("0000ffe9-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// For a non-scale name this returns the same service as GetMesurementServiceUuid, and
        /// GetCharacteristicSettingUuid likewise matches GetMesurementCharacteristicUuid, so
        /// settings and measurements share one characteristic there.
        /// </summary>
        public static UUID GetServiceSettingUuid(string deviceName)
        {
            return BluetoothHelper.IsScale(deviceName) ? ScaleSettingsServiceUuid : UUID_SERVICE;
        }

        public static UUID GetCharacteristicSettingUuid(string deviceName)
        {
            return BluetoothHelper.IsScale(deviceName) ? ScaleSettingsCharacteristicUuid : UUID_CHARACTERISTIC_COMMUNICATION;
        }

        public static UUID GetDescriptiorUuid(string deviceName)
        {
            return BluetoothHelper.IsScale(deviceName) ? UUID_DESCRIPTOR_DATA_SCALE : UUID_DESCRIPTOR_CONFIGURATION;
        }

        public static UUID GetDeviceIinformationServiceUuid(string deviceName)
        {
            return BluetoothHelper.IsScale(deviceName) ? UUID_SCALE_SERVICE_DEVICE_INFORMATION : UUID_DEVICE_INFORMATION;
        }

        public static UUID GetMesurementServiceUuid(string deviceName)
        {
            return BluetoothHelper.IsScale(deviceName) ? UUID_SCALE_SERVICE_DATA : UUID_SERVICE;
        }

        public static UUID GetMesurementCharacteristicUuid(string deviceName)
        {
            return BluetoothHelper.IsScale(deviceName) ? UUID_SCALE_CHARACTERISTIC_COMMUNICATION : UUID_CHARACTERISTIC_COMMUNICATION;
        }

        /// <summary>
        /// This branches on the same IsScale test as GetDeviceIinformationServiceUuid, so for one
        /// name the two getters give a matching service and characteristic.
        /// </summary>
        public static UUID GetDeviceIinformationCharacteristicUuid(string deviceName)
        {
            return BluetoothHelper.IsScale(deviceName) ? UUID_SCALE_CHARACTERISTIC_SYSTEMID : UUID_CHARACTERISTIC_SYSTEMID;
        }
    }
}
