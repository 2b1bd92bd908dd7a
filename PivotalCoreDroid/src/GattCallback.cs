/*
 * Subclasses Android's BluetoothGattCallback and raises a .NET event for each callback it
 * overrides. Each event carries an EventArgs object holding the BluetoothGatt together with the
 * device, characteristic or descriptor involved. Handlers run on whichever thread Android calls
 * the callback on, one after another in the order they subscribed.
 */
using System;
using Android.Bluetooth;

namespace Pivotal.Core.Droid
{
	/// <summary>
	/// Turns the GATT client's callbacks into the events DroidDeviceBluetooth listens to. Reads and
	/// notifications both arrive as CharacteristicValueUpdated.
	/// </summary>
	public class GattCallback : BluetoothGattCallback
	{
		protected DroidDeviceBluetooth _parent;

		/// <summary>
		/// Each event starts with an empty delegate, so raising it needs no null check even when
		/// nobody has subscribed.
		/// </summary>
		public event EventHandler<DeviceConnectionEventArgs> DeviceConnected = delegate { };
		public event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected = delegate { };
		public event EventHandler<ServiceDiscoveredEventArgs> ServicesDiscovered = delegate { };
		public event EventHandler<CharacteristicEventArgs> WroteCharacteristicValue = delegate { };
		public event EventHandler<CharacteristicEventArgs> CharacteristicValueUpdated = delegate { };
		public event EventHandler<WroteDescriptorEventArgs> WroteDescriptor = delegate { };

		public GattCallback(DroidDeviceBluetooth parent)
		{
			this._parent = parent;
		}

		public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
		{
			// Only the Connected and Disconnected states raise events, and Connecting or
			// Disconnecting pass silently. The status is not looked at, so a connection attempt
			// that fails and ends Disconnected still raises DeviceDisconnected.
			switch (newState)
			{
				case ProfileState.Connected:
					this.DeviceConnected(this, new DeviceConnectionEventArgs() { Device = gatt.Device, Gatt = gatt });
					break;
				case ProfileState.Disconnected:
					this.DeviceDisconnected(this, new DeviceConnectionEventArgs() { Device = gatt.Device, Gatt = gatt });
					break;
			}
		}

		public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
		{
			this.ServicesDiscovered(this, new ServiceDiscoveredEventArgs() { Gatt = gatt });
		}

		public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			this.CharacteristicValueUpdated(this, new CharacteristicEventArgs() { Characteristic = characteristic, Gatt = gatt });
		}

		public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
		{
			this.CharacteristicValueUpdated(this, new CharacteristicEventArgs() { Characteristic = characteristic, Gatt = gatt });
		}

		/// <summary>
		/// Raised whatever the status, so a handler is told of the write even when it failed and
		/// gets no way to tell the two apart.
		/// </summary>
		public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			this.WroteCharacteristicValue(this, new CharacteristicEventArgs() { Characteristic = characteristic, Gatt = gatt });
		}

		public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
		{
			this.WroteDescriptor(this, new WroteDescriptorEventArgs() { Descriptor = descriptor, Gatt = gatt });
		}
	}
}
