/*
 * Carries one handler event to the caller. StatusCode decides which other fields matter:
 * connection events fill the device fields, ActionSuccess fills MeasurementData, ActionValueChange
 * fills Value, and ActionFailed fills StringMessage.
 */
namespace Pivotal.Core
{
	public class BluetoothResponse
	{
		public BluetoothResponse ()
		{
			// INVALID is also the enum's zero value; connection events overwrite it with the
			// reported type.
			DeviceType = BluetoothConstant.DeviceType.INVALID;
		}

		public BluetoothConstant.BluetoothStatus StatusCode { get; set; }

		public string StringMessage { get; set;}

		public float Value { get; set; }

		public string DeviceId { get; set; }

		public string BluetoothId { get; set; }

		public System.Collections.Generic.IList<MeasurementRecord> MeasurementData { get; set; }

		public BluetoothConstant.DeviceType DeviceType { get; set; }
	}
}
