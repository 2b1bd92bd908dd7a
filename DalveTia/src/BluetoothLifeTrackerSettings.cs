/*
 * Writes a band's personal, alarm and unit settings over Bluetooth LE and reports the outcome
 * through callbacks. Control moves through BluetoothLEManager events: a discovered device is
 * connected, the connection triggers service discovery, and the discovered service has the
 * settings payload written to its communication characteristic. Each completed write then either
 * sends the unit payload once or finishes the session. Every failure path goes through
 * handelWriteFailed, which tears the connection down and raises writeFailAction with status 0 or
 * 1. parentActivity must be set before any callback fires, since the callbacks toast and run work
 * on its UI thread.
 */
using System;
using Android.App;
using Android.Bluetooth;
using GalriVel;
using Android.Widget;
using System.Linq;
using AndroidHUD;
using Pivotal.Core.Droid;
using Pivotal.Core;

namespace DalveTia
{
	public class BluetoothLifeTrackerSettings
	{
		/// <summary>
		/// Static, so every instance builds its manager over one shared device wrapper.
		/// </summary>
		static DroidDeviceBluetooth bluetoothLE = new DroidDeviceBluetooth();
		BandBluetoothManager manager = new BandBluetoothManager (bluetoothLE);

		Action writeDoneAction;
		Action scanTimeoutElapsedAction;
		Action deviceDisconnectedAction;

		/// <summary>
		/// Starts with an empty handler, so raising it never needs a null check.
		/// </summary>
		public event EventHandler<int> writeFailAction = (a,b) => {};

		BluetoothGatt connectedGatt = null;
		BluetoothDevice connectedPeripheral = null;
		BluetoothGattCharacteristic settingsCharacteristic = null;

		string deviceAddress = string.Empty;

		public int Height;
		public int Weight;

		/// <summary>
		/// These flags track one write session and steer the event handlers below.
		/// </summary>
		bool reset = false;
		bool writeDone = false;
		bool writeDoneInvoked = false;
		bool setImperialSettings = false;
		bool connectedFlag = false;
		int scansLeft;
		string ownDeviceCode;
		bool initializing = false;
		bool wroteDateTime = false;
		bool wroteImperial = false;

		public int AlarmHour;
		public int AlarmMinute;
		public int AlarmDays;

		public int ActiveAlarmStartHour;
		public int ActiveAlarmEndHour;
		public int ActiveAlarmDays;
		public int ActiveAlarmInterval;

		public int DistanceValue;

		public int IntelligentAwakeInterval;

		/// <summary>
		/// Throws on a null or empty address, and the height also sets DistanceValue. Any running
		/// scan is stopped and BluetoothLEManager is reset before use.
		/// </summary>
		public BluetoothLifeTrackerSettings (string address,
			bool setImperialSettings = false,
			int height = 170,
			int weight = 60)
		{
			if (String.IsNullOrEmpty (address)) {
				throw new Exception ("No identifiers specified");
			} else {
				deviceAddress = address;
			}

			this.Height = height;
			this.Weight = weight;
			this.setImperialSettings = setImperialSettings;

			writeDone = false;
			writeDoneInvoked = false;
			connectedFlag = false;

			DistanceValue = HelperMethods.calculateStepDistance(height);

			if (BluetoothLEManager.Current.IsScanning) {
				BluetoothLEManager.Current.StopScanningForDevices ();
			}


			if (connectedPeripheral != null) {
				//initializing marks the next DeviceDisconnectedEvent as caused by this reset,
				//since the disconnected event may also fire without the user turning off bluetooth
				initializing = true;
				parentActivity.RunOnUiThread(() =>{BluetoothLEManager.Current.DisconnectAll ();});
			}
			BluetoothLEManager.Reset ();
		}

		/// <summary>
		/// Turns a save status into user feedback on the UI thread. Only Success marks the write
		/// done, and statuses not listed here do nothing.
		/// </summary>
		void SaveSettingCallBack(BluetoothResponse response)
		{
			switch (response.StatusCode) {
			case BluetoothConstant.BluetoothStatus.Success:
				parentActivity.RunOnUiThread (() => {
					AndHUD.Shared.Dismiss();
					global::Android.Widget.Toast.MakeText (parentActivity, "Settings successfully saved!", global::Android.Widget.ToastLength.Long).Show ();
					handleWriteDone ();
				});
				break;
			case BluetoothConstant.BluetoothStatus.DeviceNotFound:
				parentActivity.RunOnUiThread (() => {
					AndHUD.Shared.Dismiss();
					global::Android.Widget.Toast.MakeText (parentActivity, "No band found. Please try again.", global::Android.Widget.ToastLength.Long).Show ();
				});
				break;
			case BluetoothConstant.BluetoothStatus.InProgress :
				parentActivity.RunOnUiThread (() => {
					global::Android.Widget.Toast.MakeText (parentActivity, "Saving...", global::Android.Widget.ToastLength.Long).Show ();
				});
				break;
			}
		}

		/// <summary>
		/// Builds the settings and unit payloads and picks the last registered band,
		/// but writes nothing itself; with no devices the code becomes empty.
		/// </summary>
		public void ScanAndWrite(bool reset=false)
		{
			// Stored so that the disconnect handler and DiscoveredServiceEvent reuse the same
			// reset flag when they rebuild the payload.
			this.reset = reset;
			byte[] settings = BluetoothHelper.GetSettingsForLifeTracker (Height, Weight, AlarmHour, AlarmMinute, AlarmDays, ActiveAlarmStartHour, ActiveAlarmEndHour, ActiveAlarmDays,
				ActiveAlarmInterval, IntelligentAwakeInterval, reset, DistanceValue);

			byte[] forHour;
			bool is24Hourformat = global::Android.Text.Format.DateFormat.Is24HourFormat (parentActivity);

			if (UserDefaultsHelper.GetMeasurementUnit () == "Imperial") {
				forHour = BluetoothHelper.GetSettingsForUnits (true, is24Hourformat);
			} else {
				forHour = BluetoothHelper.GetSettingsForUnits (false, is24Hourformat);
			}

			var devices = GlobalBundle.loginReturn.User.Devices;
			if (devices != null && devices.Count > 0) {
				// Picks the last band-type device in the list; if none is a band, ownDeviceCode
				// keeps its previous value.
				var device = devices.LastOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
				if (device != null)
					ownDeviceCode = device.DeviceCode;
			} else {
				ownDeviceCode = string.Empty;
			}
		}


		void InitializeBLEManager()
		{
			// Resets BluetoothLEManager, subscribes every session handler to its Current instance
			// and gives it the target address.
			GlobalBundle.connectionCounter = 0;
			BluetoothLEManager.Reset ();
			BluetoothLEManager.Current.DeviceDiscovered += DeviceDiscoveredEvent;
			BluetoothLEManager.Current.DeviceConnected += DeviceConnectedEvent;
			BluetoothLEManager.Current.DeviceDisconnected += DeviceDisconnectedEvent;
			BluetoothLEManager.Current.ScanTimeoutElapsed += ScanTimeoutElapsedEvent;
			BluetoothLEManager.Current.ServiceDiscovered += DiscoveredServiceEvent;
			BluetoothLEManager.Current.deviceAddress = deviceAddress;
		}

		public Action WriteDoneAction {
			get {
				return writeDoneAction;
			}
			set {
				writeDoneAction = value;
			}
		}

		public Action ScanTimeoutElapsedAction{
			get {
				return scanTimeoutElapsedAction;
			}
			set {
				scanTimeoutElapsedAction = value;
			}
		}

		public Action DeviceDisconnectedAction{
			get {
				return deviceDisconnectedAction;
			}
			set {
				deviceDisconnectedAction = value;
			}
		}

		/// <summary>
		/// Records the device as connectedPeripheral, which later tells the disconnect handler that
		/// a session was under way, and then connects on the UI thread.
		/// </summary>
		void DeviceDiscoveredEvent(object sender, BluetoothLEManager.DeviceDiscoveredEventArgs e)
		{
			var deviceId = e.Device.Address;
			connectedPeripheral = e.Device;
			parentActivity.RunOnUiThread (() =>{BluetoothLEManager.Current.ConnectToDevice (e.Device);});
			System.Console.WriteLine ("Discovered device that has been registered!");
		}

		/// <summary>
		/// Stops scanning, connections and the timer, clears connectedPeripheral and then raises
		/// writeFailAction. Status 1 comes from a missing gatt, service or characteristic after
		/// connecting. Status 0 comes from a disconnect before the write finished or from a missing
		/// characteristic at write time.
		/// </summary>
		void handelWriteFailed(int status)
		{
			connectedPeripheral = null;
			BluetoothLEManager.Current.StopScanningForDevices ();
			BluetoothLEManager.Current.DisConnect ();
			BluetoothLEManager.Current.DisconnectAll ();
			BluetoothLEManager.Current.stopTimer ();
			writeFailAction(this, status);
		}

		/// <summary>
		/// writeDone is set on every call, but writeDoneInvoked lets WriteDoneAction run at most
		/// once per instance, even when both the write event and SaveSettingCallBack report
		/// success.
		/// </summary>
		void handleWriteDone()
		{
			writeDone = true;
			if (writeDoneAction != null && !writeDoneInvoked) {
				System.Console.WriteLine ("Invoked writeDoneAction!");
				writeDoneAction ();
				writeDoneInvoked = true;
			}
		}

		void DeviceConnectedEvent(object sender, BluetoothLEManager.DeviceConnectionEventArgs e)
		{
			connectedFlag = true;
			BluetoothLEManager.Current.StopScanningForDevices ();
			System.Console.WriteLine ("Device has been connected!");
			// Removing the handler before adding it keeps a single subscription when the connected
			// event fires more than once.
			BluetoothLEManager.Current.ServiceDiscovered -= DiscoveredServiceEvent;
			BluetoothLEManager.Current.ServiceDiscovered += DiscoveredServiceEvent;

			BluetoothGatt gatt = null;
			// A connected device that is missing from ConnectedDevices is treated as a failure
			// with status 1.
			if (BluetoothLEManager.Current.ConnectedDevices.TryGetValue (e.Device, out gatt)) {
				connectedGatt = gatt;
				connectedGatt.DiscoverServices ();
			} else {
				handelWriteFailed(1);
			}
				
		}

		void DeviceDisconnectedEvent(object sender, BluetoothLEManager.DeviceConnectionEventArgs e)
		{
			// Clears the flag, so only one disconnect is ignored.
			if (initializing) {
				initializing = false;
				return;
			}
			// A disconnect before any connection succeeded reruns ScanAndWrite with the stored
			// reset flag.
			if (!connectedFlag) {
				ScanAndWrite (reset);
			}
			string deviceId = e.Device.Address;
			if (connectedPeripheral != null) {
				parentActivity.RunOnUiThread (() =>{BluetoothLEManager.Current.DisconnectAll ();});
				// Losing the device before the write finished counts as a failure with status 0;
				// after it finished, the peripheral is only cleared.
				if (!writeDone) {
					handelWriteFailed (0);
				} else {
					connectedPeripheral = null;
				}
			}

			System.Console.WriteLine ("Device with identifier " + deviceId + " has been disconnected!");
		}

		void DiscoveredServiceEvent(object sender, BluetoothLEManager.ServiceDiscoveredEventArgs e)
		{
			BluetoothGatt gatt = e.Gatt;
			if (gatt == null) {
				handelWriteFailed (1);
				return;
			}
			BluetoothGattService service = gatt.GetService (BLEGlobal.UUID_SERVICE);
			if (service == null) {
				handelWriteFailed (1);
				return;
			}
			BluetoothGattCharacteristic characteristic = service.GetCharacteristic (BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION);
			if (characteristic == null) {
				handelWriteFailed (1);
				return;
			}
			// Re-subscribing on each discovery keeps a single write handler.
			BluetoothLEManager.Current.WroteCharacteristicValue -= WroteCharacteristicValueEvent;
			BluetoothLEManager.Current.WroteCharacteristicValue += WroteCharacteristicValueEvent;
			settingsCharacteristic = characteristic;
			byte[] settings = BluetoothHelper.GetSettingsForLifeTracker (Height, Weight, AlarmHour, AlarmMinute, AlarmDays, ActiveAlarmStartHour, ActiveAlarmEndHour, ActiveAlarmDays,
				ActiveAlarmInterval, IntelligentAwakeInterval, reset, DistanceValue);

			if (reset) {
				parentActivity.RunOnUiThread (() => {
					global::Android.Widget.Toast.MakeText (parentActivity, "User measurements are being reset", global::Android.Widget.ToastLength.Long).Show ();
				});
			} 			
			WriteCharacteristic (gatt, BLEGlobal.UUID_SERVICE, BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION, settings);


		}

		/// <summary>
		/// The first completed write is the settings payload. If setImperialSettings is set, the
		/// flag is cleared and the unit payload is written, so the next completion reaches the else
		/// branch and finishes. Without the flag, the first completion finishes the session.
		/// </summary>
		void WroteCharacteristicValueEvent(object sender, BluetoothLEManager.CharacteristicEventArgs e){
			System.Console.WriteLine ("Write done, clear done?");

			if (setImperialSettings) {
				setImperialSettings = false;
				System.Console.WriteLine ("Writing measurement units settings");
				byte[] settings;
				bool is24Hourformat = global::Android.Text.Format.DateFormat.Is24HourFormat (parentActivity);

				if (UserDefaultsHelper.GetMeasurementUnit () == "Imperial") {
					settings = BluetoothHelper.GetSettingsForUnits (true, is24Hourformat);
				} else {
					settings = BluetoothHelper.GetSettingsForUnits (false, is24Hourformat);
				}
				WriteCharacteristic (e.Gatt, BLEGlobal.UUID_SERVICE, BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION, settings);
			} else {
				parentActivity.RunOnUiThread (() => {handleWriteDone ();});
			}

		}

		/// <summary>
		/// A characteristic missing from the service fails the session with status 0.
		/// GattWriteType.Default requests a write with response.
		/// </summary>
		void WriteCharacteristic(BluetoothGatt gatt, Java.Util.UUID uuidService, Java.Util.UUID uuidCharacter, byte[] value)
		{
			var service = gatt.GetService (uuidService);
			var character = service.GetCharacteristic (uuidCharacter);
			if (character == null) {
				handelWriteFailed (0);
				return;
			}
			character.SetValue (value);
			character.WriteType = GattWriteType.Default;
			gatt.WriteCharacteristic (character);
		}

		/// <summary>
		/// Ends the scan and all connections; scanTimeoutElapsedAction runs only if nothing has
		/// been written yet.
		/// </summary>
		void ScanTimeoutElapsedEvent(object sender, EventArgs e)
		{
			BluetoothLEManager.Current.StopScanningForDevices ();
			BluetoothLEManager.Current.DisConnect ();
			BluetoothLEManager.Current.DisconnectAll ();
				//Scan time out for unavailable device
			if (!writeDone && scanTimeoutElapsedAction != null) {
				System.Console.WriteLine ("Invoked scanTimeoutElapsedAction!");
				scanTimeoutElapsedAction ();
			}
		}


		public Activity parentActivity;

		/// <summary>
		/// Stops scanning and disconnects, while the event subscriptions stay in place.
		/// </summary>
		public void Stop ()
		{
			BluetoothLEManager.Current.StopScanningForDevices ();
			BluetoothLEManager.Current.DisConnect ();
		}
	}
}
