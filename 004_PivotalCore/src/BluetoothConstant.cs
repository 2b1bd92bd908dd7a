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
			VALUE_CHANGE 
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
			NONE
		}

		public enum BluetoothProgress
		{
			SYNC_DATA,
			RESET_TIME_ON_DEVICE,
			SET_SETTINGS_ON_DEVICE,
			REGISTRATION,
			READ_WEIGHT_VALUE,
			REPLACE_DEVICE,
		}

		/// <summary>
		/// ALL is used when scanning for any device kind during registration.
		/// </summary>
		public enum DeviceType
		{
			INVALID,
			BAND,
			SCALE,
			ALL
		}
	}
}
