/*
 * Characteristic and GATT client passed with GattCallback's read, change and write events.
 */
using System;
using Android.Bluetooth;

namespace Pivotal.Core.Droid
{
	public class CharacteristicEventArgs : EventArgs
	{
		public BluetoothGattCharacteristic Characteristic { get; set; }

		public BluetoothGatt Gatt { get; set; }
	}
}
