// Part of the stand-in for the Java library com.obbetec.android.ble: its radio over Android.Bluetooth, as the
// library reaches the band on a phone (scan, GATT connect, service discovery, characteristic reads).
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Bluetooth;
using Java.Util;

namespace ComObbetecAndroidBle
{
	sealed class GattRadio : IBandRadio
	{
		const int TimeoutMs = 5000;
		readonly Dictionary<string, Link> links = new Dictionary<string, Link>();
		ScanCallback scan;

		public void StartScan(Action<string> found)
		{
			StopScan();
			scan = new ScanCallback(found);
			BluetoothAdapter.DefaultAdapter?.StartLeScan(scan);
		}

		public void StopScan()
		{
			ScanCallback current = scan;
			scan = null;
			if (current != null)
				BluetoothAdapter.DefaultAdapter?.StopLeScan(current);
		}

		public bool Connect(string address)
		{
			BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
			if (adapter == null || !adapter.IsEnabled)
				return false;
			var link = new Link();
			link.Gatt = adapter.GetRemoteDevice(address).ConnectGatt(Android.App.Application.Context, false, link);
			if (link.Gatt == null || !link.Connected.WaitOne(TimeoutMs) || !link.Gatt.DiscoverServices() || !link.Discovered.WaitOne(TimeoutMs)) {
				link.Gatt?.Close();
				return false;
			}
			lock (links)
				links[address] = link;
			return true;
		}

		public void Disconnect(string address)
		{
			Link link;
			lock (links)
				if (!links.Remove(address, out link))
					return;
			link.Gatt.Disconnect();
			link.Gatt.Close();
		}

		public byte[] Read(string address, string service, string characteristic)
		{
			Link link = Find(address);
			BluetoothGattCharacteristic found = link?.Gatt.GetService(UUID.FromString(service))?.GetCharacteristic(UUID.FromString(characteristic));
			return found == null ? null : link.Read(found);
		}

		public byte[] Read(string address, BluetoothGattCharacteristic characteristic) =>
			characteristic == null ? null : Find(address)?.Read(characteristic);

		Link Find(string address)
		{
			lock (links)
				return address != null && links.TryGetValue(address, out Link link) ? link : null;
		}

		sealed class ScanCallback : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
		{
			readonly Action<string> found;

			public ScanCallback(Action<string> found)
			{
				this.found = found;
			}

			// The library answers only its own band, which advertises as a LifeTracker.
			public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
			{
				if (device.Name != null && device.Name.StartsWith("LifeTracker", StringComparison.Ordinal))
					found(device.Address);
			}
		}

		sealed class Link : BluetoothGattCallback
		{
			public BluetoothGatt Gatt;
			public readonly AutoResetEvent Connected = new AutoResetEvent(false);
			public readonly AutoResetEvent Discovered = new AutoResetEvent(false);
			readonly AutoResetEvent read = new AutoResetEvent(false);
			byte[] value;

			public byte[] Read(BluetoothGattCharacteristic characteristic)
			{
				value = null;
				if (!Gatt.ReadCharacteristic(characteristic) || !read.WaitOne(TimeoutMs))
					return null;
				return value;
			}

			public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
			{
				if (newState == ProfileState.Connected)
					Connected.Set();
			}

			public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) => Discovered.Set();

			public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
			{
				value = status == GattStatus.Success ? characteristic.GetValue() : null;
				read.Set();
			}
		}
	}
}
