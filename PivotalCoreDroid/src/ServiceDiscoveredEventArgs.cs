/*
 * GATT client passed when GattCallback reports that service discovery finished.
 */
using System;
using Android.Bluetooth;

namespace Pivotal.Core.Droid
{
	public class ServiceDiscoveredEventArgs : EventArgs
	{
		public BluetoothGatt Gatt { get; set; }
	}
}
