/*
 * Device and GATT client passed when GattCallback reports a connection change.
 */
using System;
using Android.Bluetooth;

namespace Pivotal.Core.Droid
{
	public class DeviceConnectionEventArgs : EventArgs
	{
		public BluetoothDevice Device { get; set; }

		public BluetoothGatt Gatt { get; set; }
	}
}
