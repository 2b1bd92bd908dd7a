/*
 * Static helpers for the Bluetooth layer: GATT identifiers, device-type detection from the
 * advertised name, the framing of a data request, decoding of band timestamps, hex output,
 * 20-minute window bounds, and the epoch count that SyncData passes to ReadMeasurement.
 */
using System;
using System.Text;

namespace Pivotal.Core
{
	public static class BluetoothHelper
	{
		/// <summary>
		/// Short 16-bit UUID strings. The value and settings characteristics share one identifier,
		/// so reads and settings writes use the same characteristic.
		/// </summary>
		public static readonly string VALUE_CHARACTERISTIC = "fff1";
		public static readonly string SETTINGS_CHARACTERISTIC = "fff1";
		public static readonly string DEVICE_SYSTEM_ID_CHARACTERISTIC = "2a23";
		public static readonly string VALUE_SERVICE = "fff0";
		public static readonly string DEVICE_INFO_SERVICE = "180a";
		public static readonly string SCALE_INFO_SERVICE = "1800";
		public static readonly string SCALE_SYSTEM_ID_CHARACTERISTIC = "2a00";

		public static readonly string WEIGHT_INFO_SERVICE_ID = "ffe0";
		public static readonly string WEIGHT_CHARACTERISTIC_ID = "ffe4";

		public static readonly string SCALE_SETTINGS_SERVICE_UUID = "ffe5";
		public static readonly string SCALE_SETTINGS_CHARACTERISTIC_UUID = "ffe9";

		public static bool IsScale(string deviceName)
		{
			return deviceName.Contains("PL Smart Scale");
		}

		public static BluetoothConstant.DeviceType GetDeviceType(string deviceName)
		{
			// The scale check runs first, so a name that matches both checks is classed as SCALE.
			// A null name throws in Contains.
			if (IsScale(deviceName)) {
				return BluetoothConstant.DeviceType.SCALE;
			}
			if (IsBand(deviceName)) {
				return BluetoothConstant.DeviceType.BAND;
			}
			return BluetoothConstant.DeviceType.INVALID;
		}

		public static bool IsBand(string deviceName)
		{
			return deviceName.Contains("LifeTracker1") || 
				deviceName.Contains("Pivotal Tracker 1") || 
				deviceName.Contains("ObbeTecBand");
		}

		/// <summary>
		/// Builds a 20-byte frame that is zero except for bytes 0 to 2 and byte 19. Byte 19 holds
		/// the sum of bytes 0 to 18 mod 256. hourLabel keeps only its low 8 bits. Example:
		/// hourLabel 5 gives 170 + 161 + 5 = 336, and 336 % 256 = 80, so byte 19 is 0x50.
		/// </summary>
		public static byte[] RequestBLE20MinData(int hourLabel)
		{
			byte[] container = new byte[20];
			container[0] = (byte)0xAA;
			container[1] = (byte)0xA1;
			container[2] = (byte)hourLabel;
			int sum = 0;
			for (int i = 0; i < 19; i++) {
				if (container[i] >= 0) {
					sum += container[i];
				} else {
					sum = sum + 256 + container[i];
				}
			}
			container[19] = (byte)(sum % 256);
			return container;
		}

		/// <summary>
		/// Joins the four bytes with byte3 most significant into an unsigned count of seconds since
		/// 2000-01-01 00:00, then subtracts one minute. Example: (60, 0, 0, 0) is 60 s, 00:01:00,
		/// minus 1 min, which gives 2000-01-01 00:00:00. Arguments above 255 give more than 8
		/// binary digits and shift the other bytes.
		/// </summary>
		public static DateTime GetDateFromBand(int byte0, int byte1, int byte2, int byte3)
		{
			string byte0Str = byteToBinaryString(byte0);
			string byte1Str = byteToBinaryString(byte1);
			string byte2Str = byteToBinaryString(byte2);
			string byte3Str = byteToBinaryString(byte3);
			Int64 com = Convert.ToInt64(byte3Str + byte2Str + byte1Str + byte0Str, 2);
			DateTime dt = new DateTime(2000, 1, 1, 0, 0, 0, 0);
			dt = dt.AddMilliseconds(com * 1000);
			dt = dt.AddMinutes(-1);
			return dt;
		}

		/// <summary>
		/// Lower-case hex, two characters per byte: {0x0A, 0xFF} gives "0aff". A null array throws.
		/// </summary>
		public static String ByteArrayToStringAndroid(byte[] ba)
		{
			StringBuilder hex = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}

		/// <summary>
		/// Left-pads the binary digits to 8, e.g. 5 becomes "00000101". Longer strings are returned
		/// unchanged.
		/// </summary>
		private static string byteToBinaryString(int b)
		{
			string byte_str = Convert.ToString(b, 2);
			int byte_str_len = byte_str.Length;
			if (byte_str_len < 8) {
				for (int i = 0; i < 8 - byte_str_len; i++) {
					byte_str = "0" + byte_str;
				}
			}
			return byte_str;
		} 

		/// <summary>
		/// Windows run :19–:38, :39–:58 and :59–:18. The start has seconds zeroed, and minutes 0–18
		/// belong to the window that began at :59 of the previous hour. Example: 10:05 gives
		/// 09:59:00, and 10:59 gives 10:59:00.
		/// </summary>
		public static DateTime GetStartTime(DateTime currentTime)
		{
			int startMinute = 59;
			if (currentTime.Minute >= 19 && currentTime.Minute < 39) {
				startMinute = 19;
			} else if (currentTime.Minute >= 39 && currentTime.Minute < 59) {
				startMinute = 39;
			} 
			var startTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, startMinute, 0);
			if (currentTime.Minute >= 0 && currentTime.Minute < 19) {
				startTime = startTime.Subtract(TimeSpan.FromHours(1));
			}
			return startTime;
		}

		/// <summary>
		/// The matching window end, at second 59. Minute 59 rolls into the next hour. Example:
		/// 10:59 gives 11:18:59, and 10:05 gives 10:18:59.
		/// </summary>
		public static DateTime GetEndTime(DateTime currentTime)
		{
			int endMinute = 18;
			if (currentTime.Minute >= 19 && currentTime.Minute < 39) {
				endMinute = 38;
			} else if (currentTime.Minute >= 39 && currentTime.Minute < 59) {
				endMinute = 58;
			}
			var endTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, endMinute, 59);
			if (currentTime.Minute == 59) {
				endTime = endTime.Add(TimeSpan.FromHours(1));
			}
			return endTime;
		}

		/// <summary>
		/// Calculates the number of epoch (20-minute interval data).
		/// </summary>
		/// <returns>The number of epochs.</returns>
		public static int GetNumberOfEpochs(DateTime date)
		{
			DateTime toDay = DateTime.Now;
			TimeSpan ts = toDay-date;

			// Seconds are ignored: 20 min 30 s has Minutes 20, so no partial epoch is added.
			int partialEpoch = (ts.Minutes % 20) > 0? 1 : 0;
			int numberOfEpochs = ((int)ts.TotalMinutes / 20) + partialEpoch + 3;

			// A negative result, as for a date far enough in the future, becomes 72 (24 hours of
			// epochs). Larger results are capped at 216, which is 72 hours.
			if(numberOfEpochs <0)
			{
				numberOfEpochs = 72;
			}else if (numberOfEpochs > 216) {
				numberOfEpochs = 216;
			}
			return numberOfEpochs;
		}
	}
}
