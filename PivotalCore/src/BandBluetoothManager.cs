/*
 * Runs one Bluetooth LE operation at a time against a band or scale through an IDeviceBluetooth
 * implementation. Each public method stores the caller's callback and a BluetoothProgress value,
 * sets the device type to look for, and starts a scan. The implementation then calls the private
 * handlers registered in the constructor, and these pick the next device command by switching on
 * the stored progress. Results reach the caller as BluetoothResponse objects through that one
 * stored callback. Starting a new operation overwrites the callback and progress of any operation
 * still running.
 */
using System;
using System.Collections.Generic;
using static Pivotal.Core.BluetoothConstant;

namespace Pivotal.Core
{
	public class BandBluetoothManager
	{
		#region Service
		/// <summary>
		/// The single caller callback shared by all handlers. Every handler checks it for null
		/// before invoking it, so device commands still run when no callback is given. ActionFailed
		/// clears it, and so does ActionSuccess outside registration, so later events from that
		/// operation are dropped.
		/// </summary>
		private Action<BluetoothResponse> _actionResult;
		/// <summary>
		/// Selects what the discovery and connection handlers do next. Until a public method sets
		/// it, it holds SYNC_DATA, the enum's zero value.
		/// </summary>
		private BluetoothProgress bluetoothProgress;
		/// <summary>
		/// Set only by SyncData and passed to ReadMeasurement once the band is found or connected.
		/// </summary>
		private int epochNumber;

		#endregion

		#region Interface

		IDeviceBluetooth deviceBluetooth;

		#endregion

		#region Properties

		/// <summary>
		/// Identifier passed to every targeted scan. ResetTimeOnDevice and SetSettingOnScale do
		/// nothing while it is null; the other methods pass it on as is.
		/// </summary>
		public string DeviceId { get; set; }

		private string bluetoothId;
		public string BluetoothId { set { bluetoothId = value; } }

		/// <summary>
		/// The three settings buffers are stored by the public methods and later handed to
		/// WriteSettingsToDevice from the discovery and connection handlers, in the pairs
		/// (DatetimeSettings, UnitSettings) or (AlarmSettings, UnitSettings).
		/// </summary>
		public byte[] DatetimeSettings { get; set; }

		public byte[] AlarmSettings { get; set; }

		public byte[] UnitSettings { get; set; }

		#endregion

		#region Init

		public BandBluetoothManager (IDeviceBluetooth deviceBluetooth)
		{
			this.deviceBluetooth = deviceBluetooth;
			// Handlers are registered here so they are in place before any public method starts a
			// scan.
			SetDelegateForBluetoothLE();
		}

		#endregion

		#region BAND Delegate 

		private void SetDelegateForBluetoothLE()
		{
			deviceBluetooth.SetDiscoveredDelegate(ActionDiscoveredDevice);
			deviceBluetooth.SetConnectedDeviceDelegate(ActionConnectedDevice);
			deviceBluetooth.SetDisconnectedDeviceDelegate(ActionDisconnectedDevice);
			deviceBluetooth.SetFailedDelegate(ActionFailed);
			deviceBluetooth.SetSuccessDelegate(ActionSuccess);
			deviceBluetooth.SetValueChangeDelegate(ActionValueChange);
		}

		/// <summary>
		/// Actions the discovered device. This is a delegate of BLUETOOTH LE connect. This action will call when the bluetooth find the band.
		/// </summary>
		/// <param name="bluetoothId">Bluetooth ID of device.</param>
		private void ActionDiscoveredDevice (string bluetoothId)
		{
			BluetoothResponse responseData = new BluetoothResponse ();
			responseData.StatusCode = BluetoothStatus.STATE_CHANGE;
			responseData.StringMessage = "Band found";
			responseData.BluetoothId = bluetoothId;
			// Scanning stops as soon as a device is reported, whatever the progress. For
			// REGISTRATION and REPLACE_DEVICE no case matches, so discovery only stops the scan
			// and sends no callback.
			deviceBluetooth.StopScanningForDevices();

			switch (bluetoothProgress) {
			case BluetoothProgress.SYNC_DATA:
				deviceBluetooth.ReadMeasurement(epochNumber);
				if (_actionResult != null) {
					_actionResult (responseData);
				}
				break;
			case BluetoothProgress.READ_WEIGHT_VALUE:
				if (_actionResult != null) {
					_actionResult (responseData);
				}
				responseData.StringMessage = "Scale found";
				// The callback has already been invoked with "Band found" at this point; the
				// weight read is the only device command in this case.
				deviceBluetooth.ReadWeightValue ();
				break;
			case BluetoothProgress.RESET_TIME_ON_DEVICE:
				deviceBluetooth.WriteSettingsToDevice (DatetimeSettings, UnitSettings);
				if (_actionResult != null) {
					_actionResult (responseData);
				}
				break;
			case BluetoothProgress.SET_SETTINGS_ON_DEVICE:
				deviceBluetooth.WriteSettingsToDevice (AlarmSettings, UnitSettings);
				if (_actionResult != null) {
					_actionResult (responseData);
				}
				break;
			}
		}

		/// <summary>
		/// Actions the connected device. This is a delegate of BLUETOOTH LE device. This action will call when the bluetooth connected successfully to the band.
		/// </summary>
		/// <param name="deviceId">Device code.</param>
		/// <param name="bluetoothId">Bluetooth code/ID of device.</param>
		private void ActionConnectedDevice(string deviceId, string bluetoothId, DeviceType deviceType)
		{
			BluetoothResponse responseData = new BluetoothResponse ();
			responseData.DeviceType = deviceType;
			responseData.DeviceId = deviceId;
			responseData.BluetoothId = bluetoothId;

			// Every case stops scanning and then issues one device command, except
			// READ_WEIGHT_VALUE, which only reports. REGISTRATION and REPLACE_DEVICE report
			// SUCCESS instead of STATE_CHANGE and keep the link open, so the caller decides
			// whether to resume or stop the search.
			switch (bluetoothProgress) 
			{
			case BluetoothProgress.SYNC_DATA:
				if (_actionResult != null) {
					responseData.StatusCode = BluetoothStatus.STATE_CHANGE;
					responseData.StringMessage = "Reading measurement";
					_actionResult (responseData);
				}
				deviceBluetooth.StopScanningForDevices();
				deviceBluetooth.ReadMeasurement (epochNumber);
				break;
			case BluetoothProgress.RESET_TIME_ON_DEVICE:
				if (_actionResult != null) {
					responseData.StatusCode = BluetoothStatus.STATE_CHANGE;
					responseData.StringMessage = "Band found";
					_actionResult (responseData);
				}
				deviceBluetooth.StopScanningForDevices();
				deviceBluetooth.WriteSettingsToDevice (DatetimeSettings, UnitSettings);
				break;
			case BluetoothProgress.SET_SETTINGS_ON_DEVICE:
				if (_actionResult != null) {
					responseData.StatusCode = BluetoothStatus.STATE_CHANGE;
					responseData.StringMessage = "Band found";
					_actionResult (responseData);
				}
				deviceBluetooth.StopScanningForDevices();
				deviceBluetooth.WriteSettingsToDevice (AlarmSettings, UnitSettings);
				break;
			case BluetoothProgress.REGISTRATION:
			case BluetoothProgress.REPLACE_DEVICE:
				if (_actionResult != null) {
					responseData.DeviceId = deviceId;
					responseData.BluetoothId = bluetoothId;
					responseData.StatusCode = BluetoothStatus.SUCCESS;
					responseData.StringMessage = "Band found";
					_actionResult (responseData);
				}
				deviceBluetooth.KeepConnectionToDevice ();
				break;
			case BluetoothProgress.READ_WEIGHT_VALUE:
				if (_actionResult != null) {
					responseData.StatusCode = BluetoothStatus.STATE_CHANGE;
					responseData.StringMessage = "Connected device";
					_actionResult (responseData);
				}
				break;
			}
		}

		/// <summary>
		/// Actions the disconnected device. This is a delegate of BLUETOOTH LE disconnect. This action will call when the bluetooth disconnected to the band.
		/// </summary>
		/// <param name="deviceId">Device code.</param>
		/// <param name="bluetoothId">Bluetooth ID.</param>
		private void ActionDisconnectedDevice (string deviceId, string bluetoothId)
		{

		}

		/// <summary>
		/// Actions the failed. This is a delegate of BLUETOOTH LE deconnect. This action will call when the bluetooth got error.
		/// </summary>
		/// <param name="message">Message.</param>
		private void ActionFailed (string message)
		{
			if (_actionResult != null) {
				BluetoothResponse responseData = new BluetoothResponse ();
				// BLUETOOTH_OFF is chosen only on an exact, case-sensitive match with this text;
				// any other message, including null, becomes FAILED.
				if (message == "Bluetooth is currently powered off, please turn on it and try again.") {
					responseData.StatusCode = BluetoothStatus.BLUETOOTH_OFF;
				} else {
					responseData.StatusCode = BluetoothStatus.FAILED;
				}
				responseData.StringMessage = message;
				_actionResult (responseData);
			}
			// Cleanup runs even when no callback is set: the task is reset to NONE, scanning
			// stops, every device is disconnected, and the callback is dropped so stray events
			// from this operation are not reported.
			deviceBluetooth.SetWorkingTask(BluetoothTask.NONE);
			deviceBluetooth.StopScanningForDevices();
			deviceBluetooth.DisconnectAllDevices();
			_actionResult = null;
		}

		/// <summary>
		/// Actions the success. This is a delegate of BLUETOOTH LE connect. When the bluetooth found the band and get device code, this action will call and return measurement data in param listData.
		/// </summary>
		/// <param name="listData">List data.</param>
		private void ActionSuccess (IList<MeasurementRecord> listData)
		{
			// Only REGISTRATION keeps the callback and reports STATE_CHANGE, so more events can
			// follow. REPLACE_DEVICE and all other progress values take the else branch: scanning
			// stops, SUCCESS is sent once and the callback is cleared.
			if (bluetoothProgress == BluetoothProgress.REGISTRATION) {
				if (_actionResult != null) {
					BluetoothResponse responseData = new BluetoothResponse ();
					responseData.StatusCode = BluetoothStatus.STATE_CHANGE;
					responseData.MeasurementData = listData;
					_actionResult (responseData);
				}
			} else {
				deviceBluetooth.StopScanningForDevices();
				if (_actionResult != null) {
					BluetoothResponse responseData = new BluetoothResponse ();
					responseData.StatusCode = BluetoothStatus.SUCCESS;
					responseData.MeasurementData = listData;
					_actionResult (responseData);	
					_actionResult = null;
				}
			}

		}

		/// <summary>
		/// Forwards each value from the device as VALUE_CHANGE on the same callback, with no change
		/// to progress or scanning.
		/// </summary>
		private void ActionValueChange(float value)
		{
			if (_actionResult != null)
			{
				BluetoothResponse responseData = new BluetoothResponse ();
				responseData.StatusCode = BluetoothStatus.VALUE_CHANGE;
				responseData.Value = value;
				_actionResult (responseData);
			}
		}

		#endregion

		#region Public Methods

		public void SyncData(Action<BluetoothResponse> actionResult, DateTime lastSyncDate)
		{
			bluetoothProgress = BluetoothProgress.SYNC_DATA;
			this._actionResult = actionResult;

			// Example: a lastSyncDate 2 h 5 min ago gives 125 / 20 = 6 whole epochs, plus 1
			// partial, plus 3, which is 10 epochs requested.
			epochNumber = BluetoothHelper.GetNumberOfEpochs(lastSyncDate);
			deviceBluetooth.SetDeviceTypeLookingFor(DeviceType.BAND);
			deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId);
		}

		/// <summary>
		/// The device type is always SCALE here, whatever process is passed. arraySettings, null by
		/// default, goes to the scan overload that takes settings.
		/// </summary>
		public void ReadValueFromDevice(Action<BluetoothResponse> actionResult, BluetoothProgress process, byte[] arraySettings = null)
		{
			bluetoothProgress = process;
			this._actionResult = actionResult;

			deviceBluetooth.SetDeviceTypeLookingFor(DeviceType.SCALE);
			deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId, arraySettings);
		}

		public void ReadScaleData(Action<BluetoothResponse> actionResult)
		{
			ReadValueFromDevice(actionResult, BluetoothProgress.READ_WEIGHT_VALUE);
		}

		public void ResetTimeOnDevice(byte[] dateTimeSettings, byte[] unitsSettings, Action<BluetoothResponse> actionResult)
		{
			// A null DeviceId returns at once without invoking actionResult, so the caller gets no
			// response at all.
			if (DeviceId == null)
				return;

			this._actionResult = actionResult;
			bluetoothProgress = BluetoothProgress.RESET_TIME_ON_DEVICE;
			this.DatetimeSettings = dateTimeSettings;
			this.UnitSettings = unitsSettings;
			deviceBluetooth.SetDeviceTypeLookingFor(DeviceType.BAND);
			deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId);
		}

		/// <summary>
		/// dateTimeSettings is stored in AlarmSettings because the SET_SETTINGS_ON_DEVICE path
		/// writes AlarmSettings. UnitSettings is set to null, so that path passes null as the unit
		/// settings.
		/// </summary>
		public void SetSettingOnScale(byte[] dateTimeSettings, Action<BluetoothResponse> actionResult = null)
		{
			if (DeviceId == null)
				return;

			this._actionResult = actionResult;
			bluetoothProgress = BluetoothProgress.SET_SETTINGS_ON_DEVICE;
			this.AlarmSettings = dateTimeSettings;
			this.UnitSettings = null;
			deviceBluetooth.SetDeviceTypeLookingFor(DeviceType.SCALE);
			deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId);
		}

		/// <summary>
		/// Unlike SetSettingOnScale, there is no DeviceId check and the device type comes from the
		/// caller.
		/// </summary>
		public void SetSettingOnDevice(byte[] alarmSettings, byte[] unitsSettings, Action<BluetoothResponse> actionResult,  DeviceType deviceType)
		{
			this._actionResult = actionResult;
			bluetoothProgress = BluetoothProgress.SET_SETTINGS_ON_DEVICE;
			this.AlarmSettings = alarmSettings;
			this.UnitSettings = unitsSettings;
			deviceBluetooth.SetDeviceTypeLookingFor(deviceType);
			deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId);
		}

		public void SearchAndKeepConnection(List<string> excludeDeviceIds, Action<BluetoothResponse> actionResult, DeviceType deviceType = DeviceType.ALL)
		{
			this._actionResult = actionResult;
			// A non-empty exclude list selects REPLACE_DEVICE; a null or empty list selects
			// REGISTRATION. The list is passed to SetIgnoreList in both cases, null included.
			if (excludeDeviceIds != null && excludeDeviceIds.Count > 0) {
				bluetoothProgress = BluetoothProgress.REPLACE_DEVICE;
			} else {
				bluetoothProgress = BluetoothProgress.REGISTRATION;
			}
			deviceBluetooth.SetIgnoreList(excludeDeviceIds);
			deviceBluetooth.SetDeviceTypeLookingFor(deviceType);
			deviceBluetooth.ScanningForDevicesWithoutIdentifier(deviceType);
		}

		/// <summary>
		/// Restarts the scan after a connection that REGISTRATION or REPLACE_DEVICE kept open, with
		/// the same progress and callback.
		/// </summary>
		public void ResumeSearchAndKeepConnection()
		{
			deviceBluetooth.ContinueScanningForDevice();
		}

		public void StopSearchAndKeepConnection()
		{
			// While a settings write is running, the call returns with nothing stopped, so the
			// write is not cut off by a disconnect. The callback is not cleared here.
			if (deviceBluetooth.GetWorkingTask() == BluetoothTask.WRITE_DATA_TO_DEVICE) {
				return;
			}
			deviceBluetooth.SetWorkingTask(BluetoothTask.NONE);
			deviceBluetooth.StopScanningForDevices();
			deviceBluetooth.DisconnectAllDevices();
		}

		public void StopScanForDevice()
		{
			deviceBluetooth.StopScanningForDevices();
		}

		public void StopKeepConnectionAndResetTime(byte[] dateTimeSettings, byte[] unitsSettings)
		{
			// The callback is cleared first, so the write below reports nothing to the caller. The
			// stored settings properties and the progress are left as they were.
			this._actionResult = null;
			deviceBluetooth.StopScanningForDevices();
			deviceBluetooth.WriteSettingsToDevice(dateTimeSettings, unitsSettings);
		}

		#endregion
	}
}
