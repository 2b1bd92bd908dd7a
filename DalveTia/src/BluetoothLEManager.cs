using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Android.App;
using Android.Bluetooth;
using Android.OS;

namespace DalveTia
{
	/// <summary>
	/// The app's shared BLE scanner and connection keeper, one instance at a time through Current.
	/// It scans for the device at deviceAddress (any device when that is empty), connects the
	/// devices it is asked to, and raises each step as an event: discovered, connected,
	/// disconnected, services discovered, characteristic written, and the scan timing out. Reset
	/// replaces the instance, so handlers are attached after a Reset.
	/// </summary>
	public class BluetoothLEManager : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
	{
		/// <summary>
		/// Time for finding and connecting a device, as DroidDeviceBluetooth allows a band.
		/// </summary>
		private const int ScanTimeout = 20000;

		private static BluetoothLEManager current;

		public static BluetoothLEManager Current
		{
			get
			{
				if (current == null)
				{
					current = new BluetoothLEManager();
				}
				return current;
			}
		}

		/// <summary>
		/// Stops the old instance's scan and timer and starts over with a manager that has no
		/// handlers, no devices and no address. Open connections are not closed here; callers
		/// disconnect first.
		/// </summary>
		public static void Reset()
		{
			if (current != null)
			{
				current.StopScanningForDevices();
				current.stopTimer();
			}
			current = new BluetoothLEManager();
		}

		public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered = delegate { };
		public event EventHandler<DeviceConnectionEventArgs> DeviceConnected = delegate { };
		public event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected = delegate { };
		public event EventHandler<ServiceDiscoveredEventArgs> ServiceDiscovered = delegate { };
		public event EventHandler<CharacteristicEventArgs> WroteCharacteristicValue = delegate { };
		public event EventHandler ScanTimeoutElapsed = delegate { };

		/// <summary>
		/// Address of the device to look for; an empty address takes every device found.
		/// </summary>
		public string deviceAddress = string.Empty;

		public bool IsScanning { get; private set; }

		/// <summary>
		/// The connected devices with their GATT connection, matched by device address.
		/// </summary>
		public IDictionary<BluetoothDevice, BluetoothGatt> ConnectedDevices { get { return connectedDevices; } }

		private readonly BluetoothAdapter adapter;
		private readonly LEGattCallback gattCallback;
		private readonly Dictionary<BluetoothDevice, BluetoothGatt> connectedDevices = new Dictionary<BluetoothDevice, BluetoothGatt>(new DeviceAddressComparer());
		private readonly List<string> discoveredAddresses = new List<string>();
		private readonly object scanLock = new object();
		private Timer scanTimer;

		private BluetoothLEManager()
		{
			adapter = BluetoothAdapter.DefaultAdapter;
			gattCallback = new LEGattCallback(this);
		}

		/// <summary>
		/// Each device is reported once per scan. The timeout runs from here until stopTimer, a
		/// connection attempt restarting it.
		/// </summary>
		public void StartScanningForDevices()
		{
			StopScanningForDevices();
			lock (scanLock)
			{
				discoveredAddresses.Clear();
			}

			// StartLeScan and StopLeScan are posted to the main looper; IsScanning changes at once.
			new Handler(Looper.MainLooper).Post(() => { adapter.StartLeScan(this); });
			IsScanning = true;

			StartTimer();
		}

		public void StopScanningForDevices()
		{
			if (!IsScanning)
			{
				return;
			}
			IsScanning = false;
			new Handler(Looper.MainLooper).Post(() => { adapter.StopLeScan(this); });
		}

		public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
		{
			// Results can still arrive after StopLeScan was posted; they are ignored.
			if (!IsScanning)
			{
				return;
			}
			if (!string.IsNullOrEmpty(deviceAddress) && device.Address != deviceAddress)
			{
				return;
			}
			lock (scanLock)
			{
				if (discoveredAddresses.Contains(device.Address))
				{
					return;
				}
				discoveredAddresses.Add(device.Address);
			}
			DeviceDiscovered(this, new DeviceDiscoveredEventArgs { Device = device });
		}

		public void ConnectToDevice(BluetoothDevice device)
		{
			if (device == null)
			{
				return;
			}
			StartTimer();
			// autoConnect is false: a direct attempt, limited by the timeout.
			device.ConnectGatt(Application.Context, false, gattCallback);
		}

		/// <summary>
		/// Disconnects the device at deviceAddress; DeviceDisconnected follows from the callback.
		/// </summary>
		public void DisConnect()
		{
			foreach (var pair in connectedDevices.ToList())
			{
				if (pair.Key.Address == deviceAddress)
				{
					pair.Value.Disconnect();
				}
			}
		}

		public void DisconnectAll()
		{
			foreach (var gatt in connectedDevices.Values.ToList())
			{
				gatt.Disconnect();
			}
		}

		private void StartTimer()
		{
			stopTimer();
			scanTimer = new Timer(ScanTimeout);
			scanTimer.AutoReset = false;
			scanTimer.Elapsed += OnScanTimerElapsed;
			scanTimer.Start();
		}

		public void stopTimer()
		{
			if (scanTimer != null)
			{
				scanTimer.Stop();
				scanTimer.Dispose();
				scanTimer = null;
			}
		}

		private void OnScanTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// A timer stopped meanwhile may still raise Elapsed once; only the current one counts.
			if (sender != scanTimer)
			{
				return;
			}
			stopTimer();
			StopScanningForDevices();
			ScanTimeoutElapsed(this, EventArgs.Empty);
		}

		private void OnConnectionStateChange(BluetoothGatt gatt, ProfileState newState)
		{
			if (newState == ProfileState.Connected)
			{
				connectedDevices[gatt.Device] = gatt;
				DeviceConnected(this, new DeviceConnectionEventArgs { Device = gatt.Device });
			}
			else if (newState == ProfileState.Disconnected)
			{
				connectedDevices.Remove(gatt.Device);
				gatt.Close();
				DeviceDisconnected(this, new DeviceConnectionEventArgs { Device = gatt.Device });
			}
		}

		/// <summary>
		/// Passes the GATT callbacks on to the manager's events.
		/// </summary>
		private class LEGattCallback : BluetoothGattCallback
		{
			private readonly BluetoothLEManager manager;

			public LEGattCallback(BluetoothLEManager manager)
			{
				this.manager = manager;
			}

			public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
			{
				manager.OnConnectionStateChange(gatt, newState);
			}

			public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
			{
				manager.ServiceDiscovered(manager, new ServiceDiscoveredEventArgs { Gatt = gatt });
			}

			public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
			{
				manager.WroteCharacteristicValue(manager, new CharacteristicEventArgs { Gatt = gatt, Characteristic = characteristic });
			}
		}

		/// <summary>
		/// Two device objects for one address are the same device.
		/// </summary>
		private class DeviceAddressComparer : IEqualityComparer<BluetoothDevice>
		{
			public bool Equals(BluetoothDevice x, BluetoothDevice y)
			{
				return x.Address == y.Address;
			}

			public int GetHashCode(BluetoothDevice device)
			{
				return device.Address.GetHashCode();
			}
		}

		public class DeviceDiscoveredEventArgs : EventArgs
		{
			public BluetoothDevice Device { get; set; }
		}

		public class DeviceConnectionEventArgs : EventArgs
		{
			public BluetoothDevice Device { get; set; }
		}

		public class ServiceDiscoveredEventArgs : EventArgs
		{
			public BluetoothGatt Gatt { get; set; }
		}

		public class CharacteristicEventArgs : EventArgs
		{
			public BluetoothGattCharacteristic Characteristic { get; set; }
			public BluetoothGatt Gatt { get; set; }
		}
	}
}
