// Part of the stand-in for the Java library com.obbetec.android.ble: the seam through which the library
// reaches the band over Bluetooth: by default its radio over Android.Bluetooth (GattRadio);
// a host may set another.
using System;

namespace ComObbetecAndroidBle
{
	public interface IBandRadio
	{
		/// <summary>Starts a scan for bands; found gets the address of each band seen (the app may stop
		/// the scan, connect and read from within found).</summary>
		void StartScan(Action<string> found);

		void StopScan();

		/// <summary>Connects to the band at the address; false when it can't.</summary>
		bool Connect(string address);

		void Disconnect(string address);

		/// <summary>Reads a characteristic (service and characteristic as UUID strings) of the band;
		/// null when the read fails.</summary>
		byte[] Read(string address, string service, string characteristic);

		/// <summary>Reads a characteristic given as the app's BluetoothGattCharacteristic; null when the read fails.</summary>
		byte[] Read(string address, Android.Bluetooth.BluetoothGattCharacteristic characteristic);
	}

	public static class BandRadio
	{
		/// <summary>The radio the library works on; null when the device has no Bluetooth.</summary>
		public static IBandRadio Current { get; set; } = new GattRadio();
	}
}
