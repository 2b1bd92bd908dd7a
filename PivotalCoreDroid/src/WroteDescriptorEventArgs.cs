/*
 * Descriptor and GATT client passed after GattCallback's descriptor write completes.
 */
using System;
using Android.Bluetooth;

namespace Pivotal.Core.Droid
{
	public class WroteDescriptorEventArgs : EventArgs
	{
		public BluetoothGattDescriptor Descriptor { get; set; }

		public BluetoothGatt Gatt { get; set; }
	}
}
