// Stand-in for Android.Bluetooth.BluetoothGatt (Xamarin.Android): a GATT client link to a simulated device. As on
// Android, every answer comes later on the link's own thread, one operation (read or write) is in flight at a time
// (a second one returns false), and after Close no callback is delivered.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
	public sealed partial class BluetoothGatt : Java.Lang.Object
	{
		private const int CallbackDelay = 5;
		private const int ConnectDelay = 30;

		private readonly BluetoothGattCallback callback;
		private readonly object sync = new object();
		private Task queue = Task.CompletedTask;
		// Bumped when the link ends: callbacks queued for the old link are dropped.
		private int generation;
		private bool closed;
		private bool busy;
		private ProfileState state = ProfileState.Disconnected;
		private SimulatedDevice peer;
		private List<BluetoothGattService> services = new List<BluetoothGattService>();

		internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
		{
			Device = device;
			this.callback = callback;
		}

		public BluetoothDevice Device { get; }

		public IList<BluetoothGattService> Services {
			get { return services; }
		}

		public bool Connect()
		{
			lock (sync) {
				if (closed) {
					return false;
				}
				if (state != ProfileState.Disconnected) {
					return true;
				}
				state = ProfileState.Connecting;
			}
			Later(() => {
				SimulatedDevice found = BluetoothAdapter.DefaultAdapter.Reach(Device.Address);
				lock (sync) {
					state = found != null ? ProfileState.Connected : ProfileState.Disconnected;
					peer = found;
				}
				if (found != null) {
					BluetoothAdapter.DefaultAdapter.Track(this, true);
					callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
				} else {
					callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected);
				}
			}, ConnectDelay);
			return true;
		}

		public void Disconnect()
		{
			Drop(GattStatus.Success);
		}

		/// <summary>Ends the link with the status given and tells the app (the adapter calls it when the link is lost).</summary>
		internal void Drop(GattStatus status)
		{
			lock (sync) {
				if (closed || state == ProfileState.Disconnected) {
					return;
				}
				EndLink();
			}
			Later(() => callback.OnConnectionStateChange(this, status, ProfileState.Disconnected));
		}

		public void Close()
		{
			lock (sync) {
				closed = true;
				EndLink();
			}
		}

		private void EndLink()
		{
			state = ProfileState.Disconnected;
			peer = null;
			busy = false;
			generation++;
			BluetoothAdapter.DefaultAdapter.Track(this, false);
		}

		public bool DiscoverServices()
		{
			SimulatedDevice device = Peer();
			if (device == null) {
				return false;
			}
			Later(() => {
				services = new List<BluetoothGattService>(device.CreateServices());
				callback.OnServicesDiscovered(this, GattStatus.Success);
			});
			return true;
		}

		public BluetoothGattService GetService(UUID uuid)
		{
			return services.Find(s => s.Uuid.Equals(uuid));
		}

		/// <summary>
		/// Any characteristic is accepted here, since this stub models no properties, while Android
		/// returns false for one without the read property.
		/// </summary>
		public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			SimulatedDevice device = Begin();
			if (device == null) {
				return false;
			}
			Later(() => {
				characteristic.SetValue(device.Read(characteristic.Uuid));
				End();
				callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
			});
			return true;
		}

		/// <summary>
		/// Neither the write properties nor WriteType are looked at, so every accepted write ends
		/// in OnCharacteristicWrite once the device has taken it, while Android returns false for a
		/// characteristic that has no write property.
		/// </summary>
		public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			SimulatedDevice device = Begin();
			if (device == null) {
				return false;
			}
			byte[] value = characteristic.GetValue();
			Later(() => {
				device.Write(characteristic.Uuid, value, Notify);
				End();
				callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
			});
			return true;
		}

		public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
		{
			SimulatedDevice device = Begin();
			if (device == null) {
				return false;
			}
			byte[] value = descriptor.GetValue();
			Later(() => {
				device.WriteDescriptor(descriptor.Characteristic.Uuid, descriptor.Uuid, value, Notify);
				End();
				callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
			});
			return true;
		}

		public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
		{
			characteristic.Notifying = enable;
			return !closed;
		}

		/// <summary>The device sends a notification: it reaches the app if notifications are on for that characteristic.</summary>
		private void Notify(UUID characteristicUuid, byte[] value)
		{
			Later(() => {
				foreach (BluetoothGattService service in services) {
					BluetoothGattCharacteristic characteristic = service.GetCharacteristic(characteristicUuid);
					if (characteristic != null && characteristic.Notifying) {
						characteristic.SetValue(value);
						callback.OnCharacteristicChanged(this, characteristic);
						return;
					}
				}
			});
		}

		private SimulatedDevice Peer()
		{
			lock (sync) {
				return state == ProfileState.Connected ? peer : null;
			}
		}

		private SimulatedDevice Begin()
		{
			lock (sync) {
				if (state != ProfileState.Connected || busy) {
					return null;
				}
				busy = true;
				return peer;
			}
		}

		private void End()
		{
			lock (sync) {
				busy = false;
			}
		}

		private void Later(Action action, int delay = CallbackDelay)
		{
			lock (sync) {
				int link = generation;
				queue = queue.ContinueWith(async _ => {
					await Task.Delay(delay);
					lock (sync) {
						if (link != generation) {
							return;
						}
					}
					try {
						action();
					} catch (Exception e) {
						Console.WriteLine("BluetoothGatt callback failed: " + e);
					}
				}, TaskScheduler.Default).Unwrap();
			}
		}
	}
}
