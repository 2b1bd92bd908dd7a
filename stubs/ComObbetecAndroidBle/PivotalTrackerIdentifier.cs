// Stand-in for the Java class com.obbetec.android.ble.PivotalTrackerIdentifier of the band's Java library:
// scans for bands, connects to each one found, reads its system id and reports it to the app's
// IPivotalTrackerIdentifierCallback (NotifyIdentifierFound(address, system id); (null, null) when the
// band could not be connected or read). Works on the band through BandRadio.
using System.Collections.Generic;
using Android.Runtime;

namespace ComObbetecAndroidBle
{
	internal class PivotalTrackerIdentifier
	{
		internal const string DeviceInformationService = "0000180a-0000-1000-8000-00805f9b34fb";
		internal const string SystemIdCharacteristic = "00002a23-0000-1000-8000-00805f9b34fb";
		const string NotifyIdentifierFound = "(Ljava/lang/String;[B)V";

		// android.bluetooth.BluetoothProfile connection states.
		const int StateDisconnected = 0, StateConnecting = 1, StateConnected = 2;

		readonly object gate = new object();
		readonly HashSet<string> seen = new HashSet<string>();
		object activity;
		object callback;
		string code;
		bool autoDisconnect = true;
		bool scanning;
		bool reading;
		int connectionState = StateDisconnected;
		string address;
		string connectedAddress;
		byte[] systemId;

		static IBandRadio Radio => BandRadio.Current;

		/// <param name="code">the band code the app passes (null in all its calls); kept, not used for the search.</param>
		internal void Init(object activity, object callback, string code)
		{
			this.activity = activity;
			this.callback = callback;
			this.code = code;
		}

		/// <summary>True when the device has Bluetooth.</summary>
		internal bool Initialize() => Radio != null;

		internal void SetAutoDisconnect(bool value) => autoDisconnect = value;

		/// <summary>Starts (true) or stops (false) the scan; each band is reported once from one start.</summary>
		internal void Scan(bool enable)
		{
			var radio = Radio;
			lock (gate) {
				if (enable)
					seen.Clear();
				if (enable == scanning || radio == null)
					return;
				scanning = enable;
			}
			if (enable)
				radio.StartScan(Found);
			else
				radio.StopScan();
		}

		void Found(string bandAddress)
		{
			lock (gate)
				if (!scanning || !seen.Add(bandAddress))
					return;
			if (!Connect(bandAddress)) {
				JavaClass.Call(callback, "NotifyIdentifierFound", NotifyIdentifierFound, null, null);
				return;
			}
			address = bandAddress;
			ReadAndReport(radio => radio.Read(bandAddress, DeviceInformationService, SystemIdCharacteristic));
		}

		/// <summary>Reads from the connected band and reports what it read as its identifier.</summary>
		void ReadAndReport(System.Func<IBandRadio, byte[]> read)
		{
			string bandAddress = connectedAddress;
			reading = true;
			byte[] value = bandAddress == null || Radio == null ? null : read(Radio);
			reading = false;
			if (value != null)
				systemId = value;
			if (autoDisconnect)
				Disconnect();
			JavaClass.Call(callback, "NotifyIdentifierFound", NotifyIdentifierFound, value == null ? null : bandAddress, value);
		}

		internal bool Connect(string bandAddress)
		{
			var radio = Radio;
			connectionState = StateConnecting;
			if (radio != null && bandAddress != null && radio.Connect(bandAddress)) {
				connectedAddress = bandAddress;
				connectionState = StateConnected;
				return true;
			}
			connectionState = StateDisconnected;
			return false;
		}

		internal void Disconnect()
		{
			if (connectedAddress != null)
				Radio?.Disconnect(connectedAddress);
			connectedAddress = null;
			connectionState = StateDisconnected;
		}

		internal void Close()
		{
			Scan(false);
			Disconnect();
		}

		internal void ReadCharacteristic(object service, object characteristic) =>
			ReadAndReport(radio => radio.Read(connectedAddress, service?.ToString(), characteristic?.ToString()));

		internal void ReadCharacteristic(Android.Bluetooth.BluetoothGattCharacteristic characteristic) =>
			ReadAndReport(radio => radio.Read(connectedAddress, characteristic));

		/// <summary>The address of the last band found.</summary>
		internal string Address => address;

		/// <summary>The address of the band connected now; null when none is.</summary>
		internal string DeviceAddress => connectedAddress;

		internal int ConnectionState => connectionState;

		internal bool ReadingStatus => reading;

		internal byte[] SystemId => systemId;
	}
}
