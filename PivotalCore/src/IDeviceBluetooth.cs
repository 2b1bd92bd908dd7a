/*
 * The platform contract that BandBluetoothManager drives. The six Set*Delegate members take the
 * handlers that the implementation calls on discovery, connection, disconnection, failure, success
 * and value changes. The other members are commands and task state the manager uses to scan,
 * connect, read and write.
 */
using System.Collections.Generic;
using System;

namespace Pivotal.Core
{
	public interface IDeviceBluetooth
	{
		void SetDiscoveredDelegate(Action<string> _actionDiscoveredDevice);

		void SetConnectedDeviceDelegate (Action<string, string, BluetoothConstant.DeviceType> actionConnectedDevice);

		void SetDisconnectedDeviceDelegate(Action<string, string> actionDisconnectedDevice);

		void SetFailedDelegate(Action<string> actionFailed);

		void SetSuccessDelegate(Action<IList<MeasurementRecord>> actionSuccess);

		void SetValueChangeDelegate(Action<float> actionValueChange);

		void DisconnectAllDevices();

		void ScanningForDevicesWithDeviceIdentifier(string deviceIndentifier);

		/// <summary>
		/// The overload with settings is used by ReadValueFromDevice, and its setting argument may
		/// be null.
		/// </summary>
		void ScanningForDevicesWithDeviceIdentifier (string deviceIndentifier, byte[] setting);

		void ScanningForDevicesWithoutIdentifier(BluetoothConstant.DeviceType deviceType);

		void StopScanningForDevices();

		void SetWorkingTask(BluetoothConstant.BluetoothTask task);

		BluetoothConstant.BluetoothTask GetWorkingTask();
		 
		/// <summary>
		/// epochNum comes from GetNumberOfEpochs and is at most 216.
		/// </summary>
		void ReadMeasurement(int epochNum);

		void WriteSettingsToDevice (byte[] settings, byte[] unitSettings);

		/// <summary>
		/// May receive null or an empty list from SearchAndKeepConnection.
		/// </summary>
		void SetIgnoreList(IList<string> ignoreList);

		void ContinueScanningForDevice();

		void KeepConnectionToDevice();

		void SetDeviceTypeLookingFor(BluetoothConstant.DeviceType deviceType);

		void ReadWeightValue();

		void StartTimerToHandelTimedOut(int timeout);
	}
}
