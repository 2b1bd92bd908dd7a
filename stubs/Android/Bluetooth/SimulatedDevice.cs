// Stand-in for a Bluetooth LE peripheral in the phone's radio range: the base of the simulated band and scale. It
// holds the device's GATT table and answers reads, writes and descriptor writes; replies go back as notifications.
using System;
using System.Collections.Generic;
using System.Text;
using Java.Util;

namespace Android.Bluetooth
{
	public abstract partial class SimulatedDevice
	{
		protected SimulatedDevice(string name, string address)
		{
			Device = new BluetoothDevice(name, address);
			Rssi = -60;
		}

		/// <summary>The device as a scan reports it.</summary>
		public BluetoothDevice Device { get; }

		public string Name {
			get { return Device.Name; }
		}

		public string Address {
			get { return Device.Address; }
		}

		public int Rssi { get; set; }

		/// <summary>The advertisement: flags and the complete local name.</summary>
		internal byte[] ScanRecord()
		{
			byte[] name = Encoding.ASCII.GetBytes(Name);
			var record = new List<byte> { 0x02, 0x01, 0x06, (byte)(name.Length + 1), 0x09 };
			record.AddRange(name);
			return record.ToArray();
		}

		/// <summary>The GATT table, new for each client that discovers it.</summary>
		internal abstract IEnumerable<BluetoothGattService> CreateServices();

		internal abstract byte[] Read(UUID characteristic);

		/// <summary>A write from the phone; the device answers through notify(characteristic, value).</summary>
		internal abstract void Write(UUID characteristic, byte[] value, Action<UUID, byte[]> notify);

		internal virtual void WriteDescriptor(UUID characteristic, UUID descriptor, byte[] value)
		{
		}

		/// <summary>A descriptor write (e.g. notifications turned on); the device may answer through notify.</summary>
		internal virtual void WriteDescriptor(UUID characteristic, UUID descriptor, byte[] value, Action<UUID, byte[]> notify)
		{
			WriteDescriptor(characteristic, descriptor, value);
		}

		/// <summary>A 16-bit id on the Bluetooth base UUID: "fff0" gives 0000fff0-0000-1000-8000-00805f9b34fb.</summary>
		protected static UUID Uuid16(string id)
		{
			return UUID.FromString("0000" + id + "-0000-1000-8000-00805f9b34fb");
		}

		protected static BluetoothGattService Service(string id, params BluetoothGattCharacteristic[] characteristics)
		{
			var service = new BluetoothGattService(Uuid16(id));
			foreach (BluetoothGattCharacteristic characteristic in characteristics) {
				service.AddCharacteristic(characteristic);
			}
			return service;
		}

		protected static BluetoothGattCharacteristic Characteristic(string id, params string[] descriptorIds)
		{
			var characteristic = new BluetoothGattCharacteristic(Uuid16(id));
			foreach (string descriptorId in descriptorIds) {
				characteristic.AddDescriptor(new BluetoothGattDescriptor(Uuid16(descriptorId)));
			}
			return characteristic;
		}

		/// <summary>Little-endian seconds since 2000-01-01 plus one minute: the band's and the scale's time stamp.</summary>
		protected static void PutTime(byte[] frame, int at, DateTime time)
		{
			long seconds = (long)(time - new DateTime(2000, 1, 1)).TotalSeconds + 60;
			for (int i = 0; i < 4; i++) {
				frame[at + i] = (byte)(seconds >> (8 * i));
			}
		}

		/// <summary>The sum of bytes 0 to 18 modulo 256, as the band's 20-byte frames carry in byte 19.</summary>
		protected static byte Checksum(byte[] frame)
		{
			int sum = 0;
			for (int i = 0; i < 19; i++) {
				sum += frame[i];
			}
			return (byte)(sum % 256);
		}
	}
}
