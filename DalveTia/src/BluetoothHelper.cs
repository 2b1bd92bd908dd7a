/*
 * Builds the 20-byte command frames for the tracker and keeps one shared BandBluetoothManager.
 * Every frame starts with 0xAA (170), has a second header byte at index 1 and payload from index
 * 2, and ends with a checksum at index 19. The checksum is the sum of bytes 0 to 18, modulo 256.
 * The manager is created on first access and cleared by ReleaseBluetoothManager, after which the
 * next access builds a new one.
 */
using System;
using System.Linq;
using Android.Bluetooth;
using Java.Util;
using System.Collections.Generic;
using Pivotal.Core;
using Pivotal.Core.Droid;

namespace DalveTia
{
    public static class BluetoothHelper {
        /// <summary>
        /// Keeps the last 36 characters, which is the length of a hyphenated UUID string. For
        /// example, a 40-character identifier loses its first 4 characters, and shorter ones come
        /// back unchanged. A null identifier throws.
        /// </summary>
        public static string GetDeviceCode(string identifier) {
            return identifier.Length >= 36 ? identifier.Substring(identifier.Length - 36, 36) : identifier;
        }

        private static BandBluetoothManager bandBluetoothManager;

        /// <summary>
        /// Built on first read with a DroidDeviceBluetooth handler; later reads return the same
        /// instance until ReleaseBluetoothManager sets the field back to null.
        /// </summary>
        public static BandBluetoothManager GlobalBandBluetoothManager {
            get {
                if (bandBluetoothManager == null) {
                    var bleHandler = new DroidDeviceBluetooth ();
                    bandBluetoothManager = new BandBluetoothManager (bleHandler);
                }
                return bandBluetoothManager;
            }
        }

        public static void ReleaseBluetoothManager() {
            bandBluetoothManager = null;
        }

        /// <summary>
        /// Header 170, 161, then the low byte of epoch. Aggregate sums all 20 bytes, but index 19
        /// is still 0, so the result equals the usual checksum: epoch 5 gives 170 + 161 + 5 = 336,
        /// stored as 80.
        /// </summary>
        public static byte[] GetEpochData(int epoch) {
            var valueArray = new byte[20];
            valueArray [0] = 170;
            valueArray [1] = 161;
            valueArray [2] = (byte)epoch;
            var checksum = valueArray.Aggregate (0, (current, val) => current + val);
            valueArray [19] = (byte)(checksum % 256);
            return valueArray;
        }

        /// <summary>
        /// Uses the same height bands as the public calculateStepDistance, which is the one the
        /// settings frame calls.
        /// </summary>
        private static int CalculateStepDistance(int height) {
            if (height < 145) {
                return 45;
            }
            if (height >= 145 && height < 165) {
                return 55;
            }
            if (height >= 165 && height < 180) {
                return 65;
            }
            if (height >= 180 && height < 195) {
                return 75;
            }
            if (height >= 195) {
                return 85;
            }
            return 65;
        }

        /// <summary>
        /// Builds the settings data for the tracker
        /// </summary>
        public static byte[] GetSettingsForLifeTracker(
            int height,
            int weight,
            int alarmHour,
            int alarmMinute,
            int alarmDays,
            int activeAlarmStartHour,
            int activeAlarmEndHour,
            int activeAlarmDays,
            int activeAlarmInterval,
            int intelligentAwakeInterval,
            bool reset = false,
            int distance = 0
        ) {
            // Zero or negative height and weight are replaced with 170 and 60 first, so the step
            // distance computed below also uses the default height.
            if (height < 1)
                height = 170;
            if (weight < 1)
                weight = 60;

            var valueArray = new byte[20];
            valueArray [0] = 0xAA;
            valueArray [1] = 0x00;
            if (reset) {
                valueArray [1] = 0x01;
            }
            var now = UserDefaultsHelper.GetCurrentDateTime();
            // The year is sent as an offset from 2000 so that it fits in one byte.
            var year = now.Year - 2000;
            var month = now.Month;
            var day = now.Day;
            var hour = now.Hour;
            var minute = now.Minute;
            Console.WriteLine("year:" + year + "- month:" + month + "- day:" + day + "- hour:" + hour + "- minute:" + minute);
            Console.WriteLine("distance:" + distance);

            // Each cast keeps only the low 8 bits, so values over 255 wrap; a height of 300 is
            // sent as 44.
            valueArray [2] = (byte)year;
            valueArray [3] = (byte)month;
            valueArray [4] = (byte)day;
            valueArray [5] = (byte)hour;
            valueArray [6] = (byte)minute;
            valueArray [7] = (byte)height;
            valueArray [8] = (byte)weight;
            valueArray [9] = (byte)calculateStepDistance(height);
            valueArray [10] = (byte)alarmDays;
            valueArray [11] = (byte)alarmHour;
            valueArray [12] = (byte)alarmMinute;
            valueArray [13] = (byte)intelligentAwakeInterval;
            valueArray [14] = (byte)activeAlarmDays;
            valueArray [15] = (byte)activeAlarmStartHour;
            valueArray [16] = (byte)activeAlarmEndHour;
            valueArray [17] = (byte)activeAlarmInterval;
            valueArray [18] = (byte)distance;
            var checksum = 0;
            for (var i = 0; i < 19; i++) {
                if (valueArray[i] >= 0) {
                    checksum += valueArray[i];
                } else {                       
                    checksum = checksum + 256 + valueArray[i];
                }
            }
            valueArray [19] = (byte)(checksum % 256);
            Console.WriteLine("GetSettingsForLifeTracker");
            // Writes each byte in decimal with no separator, so the console shows one unbroken run
            // of digits.
            foreach (var i in valueArray) {
                Console.Write(i + string.Empty);
            }
            Console.WriteLine();
            return  valueArray;
        }

        /// <summary>
        /// Same frame as GetEpochData, with hourLabel in byte 2: hourLabel 3 gives 170 + 161 + 3 =
        /// 334, checksum 78.
        /// </summary>
        public static byte[] requestBLE20MinData(int hourLabel) {
            var valueArray = new byte[20];
            valueArray [0] = 170;
            valueArray [1] = 161;
            valueArray [2] = (byte)hourLabel;

            var checksum = 0;
            for (var i = 0; i < 19; i++)
            {
                if (valueArray[i] >= 0)
                {
                    checksum += valueArray[i];
                }
                else
                {                       
                    checksum = checksum + 256 + valueArray[i];
                }
            }
            valueArray [19] = (byte)(checksum % 256);

            return valueArray;
        }

        /// <summary>
        /// Header byte 0xD1 (209). Byte 2 is 0 for 24-hour time and 1 for 12-hour time, the
        /// opposite of the flag; byte 3 is 1 for imperial units. With both defaults the sum is 170
        /// + 209 + 1 = 380, checksum 124.
        /// </summary>
        public static byte[] GetSettingsForUnits(bool imperial = false, bool is24HourFormat = false) {
            var valueArray = new byte[20];
            valueArray [0] = 0xAA;
            valueArray [1] = 0xD1;
            if (is24HourFormat) {
                valueArray [2] = 0x00;
            } else {
                valueArray [2] = 0x01;
            }
            if (imperial) {
                valueArray [3] = 0x01;
            } else {
                valueArray [3] = 0x00;
            }
            var checksum = 0;
            for (var i = 0; i < 19; i++) {
                if (valueArray[i] >= 0) {
                    checksum += valueArray[i];
                } else {                       
                    checksum = checksum + 256 + valueArray[i];
                }
            }
            valueArray [19] = (byte)(checksum % 256);
            return valueArray;
        }

        /// <summary>
        /// Sums only the first 19 entries, so a list shorter than 19 throws. The result is the same
        /// low byte the frame builders compute inline.
        /// </summary>
        private static byte CalculateChecksum(IList<byte> valueArray)
        {
            var checksum = 0;
            for (var i = 0; i < 19; i++)
            {
                checksum += valueArray[i];
            }

            return (byte)(checksum % 256);
        }

        /// <summary>
        /// Maps height to a step length by band: below 145 gives 45, 145–164 gives 55, 165–179
        /// gives 65, 180–194 gives 75, and 195 or more gives 85.
        /// </summary>
        public static int calculateStepDistance(int height)
        {
            if (height < 145)
            {
                return 45;
            }
            if (height >= 145 && height < 165)
            {
                return 55;
            }
            if (height >= 165 && height < 180)
            {
                return 65;
            }
            if (height >= 180 && height < 195)
            {
                return 75;
            }
            if (height >= 195)
            {
                return 85;
            }
            return 65;
        }
    }
}
