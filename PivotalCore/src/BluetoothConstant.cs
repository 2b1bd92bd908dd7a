/*
 * Holds the nested enums that the manager, the platform implementation and BluetoothResponse
 * share. Several members are aliases that share the numeric value of an upper-case member, so they
 * compare equal to it and cannot appear as separate switch cases. Enum.ToString on such a value
 * may return either name.
 */
namespace Pivotal.Core
{
	public static class BluetoothConstant
	{
		public enum BluetoothStatus
		{
			STATE_CHANGE,
			SUCCESS,
			FAILED,
			BLUETOOTH_OFF,
			VALUE_CHANGE,
			// The names the app uses. BandBluetoothManager reports a device not found as FAILED, so
			// NotFound and its aliases never arrive.
			Success = SUCCESS, Successful = SUCCESS, Done = SUCCESS, Connected = SUCCESS, Found = SUCCESS,
			Failed = FAILED, Fail = FAILED, Failure = FAILED, Error = FAILED, TurnOnBluetooth = BLUETOOTH_OFF,
			InProgress = STATE_CHANGE, ReadingData = STATE_CHANGE, Progress = VALUE_CHANGE,
			/// <summary>
			/// NotFound is 5, one past VALUE_CHANGE. It and its three aliases are the only status
			/// values with no upper-case counterpart.
			/// </summary>
			NotFound = VALUE_CHANGE + 1, Timeout = NotFound, NoDeviceFound = NotFound, DeviceNotFound = NotFound
		}

		public enum BluetoothTask
		{
			SCAN_FOR_DEVICE,
			SCAN_FOR_BAND,
			SCAN_FOR_SCALE,
			READ_DEVICE_CODE,
			READ_MEASUREMENT, 
			WRITE_DATA_TO_DEVICE,
			SEARCH_AND_KEEP_CONNECTION,
			READ_WEIGHT_VALUE,
			SEARCH_SCALE_AND_KEEP_CONNECTION,
			/// <summary>
			/// The manager sets NONE when an operation fails or a search is stopped, and reads
			/// WRITE_DATA_TO_DEVICE to hold off StopSearchAndKeepConnection.
			/// </summary>
			NONE,
			ConfirmDevice = SCAN_FOR_DEVICE, Fishing = SEARCH_AND_KEEP_CONNECTION, DownloadData = READ_MEASUREMENT,
			ReadWeight = READ_WEIGHT_VALUE, WriteSetting = WRITE_DATA_TO_DEVICE
		}

		public enum BluetoothProgress
		{
			/// <summary>
			/// SYNC_DATA is 0, so it is the default value of an unset progress field.
			/// </summary>
			SYNC_DATA,
			RESET_TIME_ON_DEVICE,
			SET_SETTINGS_ON_DEVICE,
			REGISTRATION,
			READ_WEIGHT_VALUE,
			REPLACE_DEVICE,
			ReadWeight = READ_WEIGHT_VALUE
		}

		/// <summary>
		/// INVALID is 0 and is what GetDeviceType returns for unrecognised names; ALL is the
		/// default type for SearchAndKeepConnection.
		/// </summary>
		public enum DeviceType
		{
			INVALID,
			BAND,
			SCALE,
			ALL,
			Band = BAND, Scale = SCALE, All = ALL, DEVICE_TYPE_NONE = INVALID, DEVICE_TYPE_BAND = BAND, DEVICE_TYPE_SCALE = SCALE,
			DaysmartWristBand = BAND, Pivotal = BAND, PivotalExtraBand = BAND
		}
	}
}
