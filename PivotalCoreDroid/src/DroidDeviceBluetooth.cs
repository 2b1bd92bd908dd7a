/*
 * Drives Android Bluetooth LE scanning, connection and GATT exchanges for band and scale devices,
 * and reports results through caller-supplied delegates. One working task (Fishing, ConfirmDevice,
 * DownloadData, ReadWeight or WriteSetting) is set by the public entry points and decides how each
 * GATT callback reacts. Scan results lead to ConnectToDevice, and the connection starts service
 * discovery. DroidDeviceBluetooth_ServiceDiscovered then reads an identity characteristic, enables
 * notifications or writes settings, and the characteristic-update and write-complete handlers
 * carry the flow on. Shared fields such as currentGatt, currentConnectGatt, isDoneTask and
 * epochCounter tie these callbacks together, and one System.Timers.Timer ends a stage that does
 * not finish within 20 seconds by disconnecting and calling the failure delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Java.Lang;
using Java.Util;
using Pivotal.Core.Droid;
namespace Pivotal.Core.Droid
{
	/// <summary>
	/// Implements ILeScanCallback itself, so the instance is passed to StartLeScan and StopLeScan
	/// and receives results in OnLeScan; the Java.Lang.Object base is what allows it to be handed
	/// to those Java APIs.
	/// </summary>
	public class DroidDeviceBluetooth : Java.Lang.Object, IDeviceBluetooth, BluetoothAdapter.ILeScanCallback
	{
		/// <summary>
		/// Timeout in milliseconds (20 seconds), used for scanning, connecting and reading alike.
		/// </summary>
		private const int TimeToFindBand = 20000;

		/// <summary>
		/// Set by StoreData once a band record starts later than the previous one; after that,
		/// records with an already stored start are merged rather than appended. ReadMeasurement
		/// resets it.
		/// </summary>
		private bool isMeasurementNotOder = false;
		/// <summary>
		/// True while a settings write started during service discovery has not completed;
		/// notifications are enabled only after the write callback clears it, so one GATT operation
		/// is in flight at a time.
		/// </summary>
		private bool isNotifyPending = false;
		/// <summary>
		/// Name of the device whose services were last discovered; the write-complete handler uses
		/// it to pick the notification UUIDs.
		/// </summary>
		private string deviceName;
		/// <summary>
		/// When true, HandleWriteDone skips the success delegate; WriteSettingsToDevice resets it
		/// to false.
		/// </summary>
		private bool skipHandleWriteDone = false;
		/// <summary>
		/// The single timeout timer; StartTimerToHandelTimedOut replaces it and StopTimer disposes
		/// it and sets it to null.
		/// </summary>
		private System.Timers.Timer timerHandelTimedOut = null;
		/// <summary>
		/// Keeps OnFindBandTimedOutEvent from running its body twice, because Elapsed is raised on
		/// thread-pool threads and can overlap.
		/// </summary>
		private bool isTimedOut = false;

		private readonly BluetoothAdapter _adapter;

		public bool IsFound { get; set; }

		public bool IsScanning { get; set; }

		public bool IsConfirming { get; set; }

		private BluetoothManager _manager;
		private readonly GattCallback _gattCallback;

		/// <summary>
		/// Addresses already offered in the current scan round, so OnLeScan tries each device once;
		/// it is kept between rounds while IsScanningForDevice is true.
		/// </summary>
		IList<BluetoothDevice> _discoveredDevices = new List<BluetoothDevice>();
		IList<BluetoothDevice> _connectedDevices = new List<BluetoothDevice>();

		public IList<BluetoothDevice> DiscoveredDevices { get { return _discoveredDevices; } }

		/// <summary>
		/// Becomes true once the current read has delivered success or failure; it stops later
		/// notifications and the disconnect handler from reporting again. The connect handler and
		/// StartScanningForDevices reset it.
		/// </summary>
		private bool isDoneTask = false;

		/// <summary>
		/// Index of the last 20-minute epoch to request from a band; ReadMeasurement clamps it to
		/// 1..215, and values below 1 become 3.
		/// </summary>
		public int EpochNumber { get; set; }

		public bool IsConnectingDevice { get; set; }

		public bool IsScanningForDevice { get; set; }

		/// <summary>
		/// Written before notifications are enabled in the download and weight flows, and as the
		/// second write in the WriteSetting flow.
		/// </summary>
		public byte[] settings { get; set; }

		/// <summary>
		/// Written first in the WriteSetting flow; the write-complete handler sets it to null,
		/// which switches the next stage to writing settings.
		/// </summary>
		public byte[] unitSettings { get; set; }

		/// <summary>
		/// Device codes or addresses that the scan flows pass over, starting a new scan instead;
		/// SetIgnoreList never leaves it null.
		/// </summary>
		private IList<string> ignoredDeviceList = new List<string>();



		/// <summary>
		/// Filters scan results by name in isValidDeviceType.
		/// </summary>
		BluetoothConstant.DeviceType scanningDeviceType;
		private BluetoothDevice currentDevice;
		/// <summary>
		/// GATT from the latest connection callback; service discovery, notification setup and
		/// DisconnectAllDevices work on it.
		/// </summary>
		private BluetoothGatt currentGatt = null;
		/// <summary>
		/// Set once a device has been identified or read from; while it is null and currentDevice
		/// is known, the entry points reconnect instead of reusing the connection.
		/// </summary>
		private BluetoothGatt currentConnectGatt = null;
		private string currentDeviceId;
		/// <summary>
		/// Records built during the current download or weight read and handed to actionSuccess.
		/// </summary>
		protected List<MeasurementRecord> listRawMeasurement;
		protected Action<string> actionFailed;
		protected Action<List<MeasurementRecord>> actionSuccess;
		protected Action<float> actionValueChange;
		protected Action<string> actionDiscoveredDevice;
		protected Action<string, string, BluetoothConstant.DeviceType> actionConnectedDevice;
		protected Action<string, string> actionDisconnectedDevice;
        /// <summary>
        /// Device ID is type Guid in .Net environment. In Java environment -> api use string type
        /// </summary>
        public string DeviceId;
		/// <summary>
		/// Address of the target device, compared with the Address of scan results and of connected
		/// GATTs.
		/// </summary>
		public string BluetoothId;

		/// <summary>
		/// Index of the next epoch requested from the band; it counts up from 0 as each response
		/// arrives.
		/// </summary>
		private int epochCounter;
		private byte[][] epochDataMatrix;
		/// <summary>
		/// GATT kept for the delayed settings write in ContinueSaveSettings.
		/// </summary>
		private BluetoothGatt myGatt;


		/// <summary>
		/// Each event starts with an empty delegate, so raising it needs no null check.
		/// </summary>
		public event EventHandler<ServiceDiscoveredEventArgs> ServiceDiscovered = delegate { };
		public event EventHandler<CharacteristicEventArgs> CharacteristicChanged = delegate { };
		public event EventHandler<CharacteristicEventArgs> WroteCharacteristicValue = delegate { };
		public event EventHandler<CharacteristicEventArgs> ReadCharacteristic = delegate { };
		public event EventHandler<WroteDescriptorEventArgs> WroteDescriptor = delegate { };



		/// <summary>
		/// Current flow; every callback branches on it through GetWorkingTask.
		/// </summary>
		private BluetoothConstant.BluetoothTask task;

		/// <summary>
		/// Gets the adapter from the system BluetoothManager and wires GattCallback events to this
		/// instance; the discovery event is re-raised publicly and also handled by
		/// DroidDeviceBluetooth_ServiceDiscovered.
		/// </summary>
		public DroidDeviceBluetooth()
		{
			Context cont = Application.Context;

			_manager = (BluetoothManager)cont.GetSystemService(Context.BluetoothService);
			_adapter = _manager.Adapter;

			_gattCallback = new GattCallback(this);

			// On connection, records the GATT and marks the device connected, then starts service
			// discovery, whose result arrives through ServicesDiscovered.
			_gattCallback.DeviceConnected += (sender, e) =>
			{
				isDoneTask = false;
				this._connectedDevices.Add(e.Device);
				this.currentGatt = e.Gatt;
				this.isConnectedDevice = true;
				this.currentGatt.DiscoverServices();
			};
			// On disconnect, clears both GATT references so the next entry point reconnects; in
			// download and weight flows it reports failure unless the task had already finished.
			_gattCallback.DeviceDisconnected += (sender, e) =>
			{
				if (this._connectedDevices.Contains(currentDevice))
				{
					this._connectedDevices.Remove(currentDevice);
				}
				try
				{
					this.isConnectedDevice = false;
					currentGatt = null;
					currentConnectGatt = null;
				}
				catch (System.Exception exception)
				{
					System.Console.WriteLine("Disconnect" + exception.Message);
				}
				switch (GetWorkingTask())
				{
					case BluetoothConstant.BluetoothTask.DownloadData:
					case BluetoothConstant.BluetoothTask.ReadWeight:
						if (!isDoneTask && actionFailed != null)
						{
							actionFailed("Read data failed");
						}
						break;
				}
			};
			_gattCallback.ServicesDiscovered += (sender, e) => { ServiceDiscovered(sender, e); };
			_gattCallback.WroteCharacteristicValue += (sender, e) =>
			{
				DroidDeviceBluetooth_WroteCharacteristicValue(sender, e);
			};
			InitCharacteristicValueUpdatedEvent();
			// After the notification descriptor is written, a band is sent the request for epoch
			// epochCounter, which starts the request-and-response loop in GetBandMesurementValue;
			// other devices get no request here.
			_gattCallback.WroteDescriptor += (sender, e) =>
			{
				System.Console.WriteLine("WroteDescriptor complete");
                if (!isDoneTask && BluetoothHelper.IsBand(e.Gatt.Device.Name))
                {
                    WriteCharacteristic(e.Gatt, BLEGlobal.GetMesurementServiceUuid(e.Gatt.Device.Name),
									BLEGlobal.GetMesurementCharacteristicUuid(e.Gatt.Device.Name),
									BluetoothHelper.RequestBLE20MinData(epochCounter));
				}

			};
			ServiceDiscovered += DroidDeviceBluetooth_ServiceDiscovered;
		}



		/// <summary>
		/// Scales are identified by their upper-cased MAC address; other devices by the helper's
		/// string form of the bytes read from the identity characteristic.
		/// </summary>
		private string GetDeviceCode(byte[] sysId, string macAddress, BluetoothConstant.DeviceType deviceType)
		{
			string _deviceCode = string.Empty;
			if (deviceType == BluetoothConstant.DeviceType.Scale)
			{
				//scale uses mac address
				_deviceCode = macAddress.ToUpper();
			}
			else
			{
				_deviceCode = BluetoothHelper.ByteArrayToStringAndroid(sysId);
			}
			return _deviceCode;
		}

		/// <summary>
		/// One handler for every characteristic read and notification; the task decides whether the
		/// value is an identity to check or a measurement to parse.
		/// </summary>
		private void InitCharacteristicValueUpdatedEvent()
		{
			_gattCallback.CharacteristicValueUpdated += (sender, e) =>
				{
                    var deviceType = BluetoothHelper.GetDeviceType(e.Gatt.Device.Name);

					//Band = sysId
					//Scale = MacAddress
					string bluetoothId = e.Gatt.Device.Address;

					var arrValue = e.Characteristic.GetValue();
					string deviceID = string.Empty;
					if (arrValue != null && arrValue.Length>0)
					{
						deviceID = GetDeviceCode(arrValue, e.Gatt.Device.Address, deviceType);
					}
					// Stores the address under the device code, which is the key, so
					// ScanningForDevicesWithDeviceIdentifier can later look up which address to
					// scan for.
					SetStringForKey(bluetoothId, deviceID);
					currentConnectGatt = e.Gatt;
					switch (GetWorkingTask())
					{
						case BluetoothConstant.BluetoothTask.Fishing:

							// An ignored code starts a new scan with IsScanningForDevice set, so
							// the discovered list is kept and the same device is not offered
							// again.
							if (ignoredDeviceList != null && ignoredDeviceList.Count > 0 && ignoredDeviceList.Contains(deviceID))
							{
								IsScanningForDevice = true;
								StartScanningForDevices();
							}
							else
							{
								IsFound = true;
								actionConnectedDevice(deviceID, bluetoothId, deviceType);
								StopTimer("InitCharacteristicValueUpdatedEvent");
								currentDeviceId = deviceID;
							}
							break;
						case BluetoothConstant.BluetoothTask.ConfirmDevice:
							// && binds tighter than ||, so this matches either when no BluetoothId
							// is set and the code equals DeviceId, or when the address equals
							// BluetoothId.
							if (string.IsNullOrEmpty(BluetoothId) && deviceID == DeviceId || bluetoothId == BluetoothId)
							{
								IsFound = true;
								StopTimer("InitCharacteristicValueUpdatedEvent");
								actionDiscoveredDevice(DeviceId);
							}
							else
							{
                                IsScanningForDevice = true;
                                StartScanningForDevices();
							}
							break;
						case BluetoothConstant.BluetoothTask.DownloadData:
						case BluetoothConstant.BluetoothTask.ReadWeight:
							// Band notifications are ignored after the task is done; the scale
							// handler checks isDoneTask itself.
							switch (deviceType)
							{
								case BluetoothConstant.DeviceType.Band:
									if (!isDoneTask) GetBandMesurementValue(e, deviceType);
									break;
								case BluetoothConstant.DeviceType.Scale:
									GetScaleMesurementValue(e, deviceType);
									break;
							}
							break;
					}
				};
		}
		/// <summary>
		/// Handles two frame shapes. A 17-byte frame with 0x82 in byte 1 is final: weight is bytes
		/// 11-12 big-endian in hundredths (0x1D, 0x4C gives 7500, so 75.00), impedance is bytes
		/// 13-14, fat is bytes 15-16 divided by 100, and the date comes from bytes 3-6. Other
		/// frames are live readings.
		/// </summary>
		private void GetScaleMesurementValue(CharacteristicEventArgs characteristicEventArgs, BluetoothConstant.DeviceType deviceType)
		{
			var arrValue = characteristicEventArgs.Characteristic.GetValue();
			// A final frame arriving after the task is done falls to the else branch, and since
			// its length is not 8 nothing is reported.
			if (arrValue.Length == 17 && arrValue[1] == 0x82 && !isDoneTask) {


				// Byte 1 is already known to be 0x82 here, so frameType is always 130.
				uint frameType = uint.Parse(arrValue[1].ToString());
				int weight = 0;
				weight = (arrValue[11] << 8) + arrValue[12];
				if (frameType == 0x82)//130
				{
					// Set before disconnecting so the disconnect callback does not also report
					// failure.
					isDoneTask = true;
					StopTimer("GetScaleMesurementValue success");
					listRawMeasurement = new List<MeasurementRecord>();
					var rawRecord = new MeasurementRecord();
					rawRecord.ScaleValue = weight / 100f;
					DateTime readDate = BluetoothHelper.GetDateFromBand((int)arrValue[3], (int)arrValue[4], (int)arrValue[5], (int)arrValue[6]);
					rawRecord.end = readDate;
					rawRecord.fat = ((arrValue[15] << 8) + arrValue[16]) / 100f;
					rawRecord.ElectricImpedance = (arrValue[13] << 8) + arrValue[14];

					DisconnectAllDevices();
					if (actionSuccess != null)
					{
						listRawMeasurement.Add(rawRecord);
						actionSuccess(listRawMeasurement);
					}
				}
				else
				{
					float measurementFloat = weight / 100f;
					if (measurementFloat > 0 && measurementFloat < 200 && actionValueChange != null)
					{
						actionValueChange(measurementFloat);
					}
				}
			}
			else
			{
				// Live-weight frames are 8 bytes with bytes 6-7 big-endian in hundredths; zero
				// readings, values of 200 and above, and frames of any other length are dropped.
				float measurementFloat = 0;
				float measurement = 0;
				if (arrValue.Length == 8)
				{
					measurement = (arrValue [6] << 8) + arrValue [7];
					measurementFloat = measurement / 100f;
				}
				if (measurementFloat > 0 && measurementFloat < 200 && actionValueChange != null) {
					actionValueChange (measurementFloat);
				}
			}
		}

		/// <summary>
		/// Each notification carries one 20-minute epoch. The record is stored, then either the
		/// next epoch is requested or the collected list is delivered and the device disconnected.
		/// </summary>
		private void GetBandMesurementValue(CharacteristicEventArgs characteristicEventArgs ,
												BluetoothConstant.DeviceType deviceType)
		{
			var arrValue = characteristicEventArgs.Characteristic.GetValue();
			// The first response tells the caller the band is connected, using the identifiers set
			// by the scan entry points.
			if (this.epochCounter == 0)
			{
				System.Console.WriteLine("******************* ******************* ******************");
				System.Console.WriteLine("****************** actionConnectedDevice *****************");
				System.Console.WriteLine("******************* ******************* ******************");
				if (actionConnectedDevice != null)
				{
					actionConnectedDevice(this.DeviceId, this.BluetoothId, deviceType);
				}
			}
			System.Console.WriteLine("-------------Read data end " + this.epochCounter + " limit: " + this.EpochNumber);
			try
			{
				byte[] response20MinData = arrValue;
				int step, calory, sleep, battery;
				// Little-endian counts: int.Parse of the byte's text gives the byte value, so
				// bytes 0x10, 0x01 give 16 + 1 * 256 = 272 steps.
				step = int.Parse(response20MinData[2].ToString()) + int.Parse(response20MinData[3].ToString()) * 256;
				calory = int.Parse(response20MinData[4].ToString()) + int.Parse(response20MinData[5].ToString()) * 256;
				sleep = int.Parse(response20MinData[6].ToString());
				battery = int.Parse(response20MinData[7].ToString());

				int year, month, day, minute;
				year = arrValue [8];
				month = int.Parse (arrValue [9].ToString());
				day = int.Parse (arrValue [10].ToString());
				minute = int.Parse (arrValue [11].ToString());
				DateTime dt = BluetoothHelper.GetDateFromBand (year, month, day, minute);
				DateTime startTime = BluetoothHelper.GetStartTime (dt);
				DateTime endTime = BluetoothHelper.GetEndTime (dt);
				// The loop ends when the counter reaches EpochNumber; with EpochNumber 3,
				// responses for counters 0, 1, 2 and 3 are processed, four in all.
				bool isEnd = epochCounter >= EpochNumber ? true : false;

				StoreData(step, calory, sleep, battery, startTime, endTime, isEnd);

				if (!isEnd)
				{
					epochCounter += 1;
					// Follow-up requests use the fixed service and communication UUIDs, not the
					// ones derived from the device name.
					WriteCharacteristic(characteristicEventArgs.Gatt,
						BLEGlobal.UUID_SERVICE,
						BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION,
						BluetoothHelper.RequestBLE20MinData(epochCounter));
				}
				else
				{
					System.Console.WriteLine("-------------Read data end ");
					if (!isDoneTask)
					{
						isDoneTask = true;
						// Marks the final stored record so consumers can tell where the download
						// ended.
						if (listRawMeasurement.Count > 0)
						{
							MeasurementRecord last = listRawMeasurement[listRawMeasurement.Count - 1];
							last.isEnd = true;
						}
						DisconnectAllDevices();
						if (actionSuccess != null)
						{
							// Drops the second record when it has the same start time as the
							// first.
							if (listRawMeasurement.Count > 1)
							{
								MeasurementRecord first = listRawMeasurement[0];
								MeasurementRecord second = listRawMeasurement[1];
								if (first.start == second.start)
								{
									listRawMeasurement.RemoveAt(1);
								}
							}
							actionSuccess(listRawMeasurement);
						}
					}
				}
			}
			catch (System.Exception)
			{
				// Any parse error, such as a response shorter than 12 bytes, disconnects and
				// reports failure once.
				DisconnectAllDevices();
				if (actionFailed != null && !isDoneTask)
				{
					isDoneTask = true;
					actionFailed("Read data failed");
				}
			}
		}
		/// <summary>
		/// Turns on local notification for the characteristic and writes the enable value to its
		/// descriptor; completion of that write raises WroteDescriptor. Nothing happens when the
		/// GATT, service or characteristic is missing.
		/// </summary>
		private void SetCharactoristicNotifyAndWriteDescriptor(UUID uuid_service, UUID uuid_characteristic, UUID uuid_descriptor)
		{
			var mBluetoothGattService = this.getBluetoothGattService(this.currentGatt, uuid_service);
			var characteristic = this.getBluetoothGattCharacteristic(mBluetoothGattService, uuid_characteristic);
			if (this.currentGatt!= null && characteristic != null)
			{
				this.currentGatt.SetCharacteristicNotification(characteristic, true);
				foreach (var item in characteristic.Descriptors)
				{
					System.Console.WriteLine("Descriptor" + item.Uuid);
				}
				var descriptor = characteristic.GetDescriptor(uuid_descriptor);
				if (descriptor != null)
				{
					descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
					currentGatt.WriteDescriptor(descriptor);
				}
			}
		}

		/// <summary>
		/// Works on currentGatt, with service, characteristic and descriptor UUIDs chosen from the
		/// device name.
		/// </summary>
		public void SetNotifyTrue(string _deviceName)
		{
			var serviceUuid = BLEGlobal.GetMesurementServiceUuid(_deviceName);
			var characteristicUuid = BLEGlobal.GetMesurementCharacteristicUuid(_deviceName);
			var descriptorUuid = BLEGlobal.GetDescriptiorUuid(_deviceName);
			SetCharactoristicNotifyAndWriteDescriptor(serviceUuid, characteristicUuid,
				descriptorUuid);
		}




		/// <summary>
		/// Raised after discovery and also called directly by the entry points with
		/// currentConnectGatt to reuse an existing connection; a null GATT ends it at once.
		/// </summary>
		private void DroidDeviceBluetooth_ServiceDiscovered(object sender, ServiceDiscoveredEventArgs e)
		{
			
			if (e.Gatt == null)
			{
				return;
			}
			System.Console.WriteLine("ServiceDiscovered STart task");
			deviceName = e.Gatt.Device.Name;
			switch (GetWorkingTask())
			{
				
				case BluetoothConstant.BluetoothTask.ReadWeight:
				case BluetoothConstant.BluetoothTask.DownloadData:
					//Write setting if need
					isNotifyPending = false;
					if (this.settings != null)
					{
						BluetoothGattService service = e.Gatt.GetService(BLEGlobal.GetServiceSettingUuid(deviceName));
						BluetoothGattCharacteristic chaSetting = service.GetCharacteristic(BLEGlobal.GetCharacteristicSettingUuid(deviceName));
						chaSetting.SetValue(this.settings);
						isNotifyPending = e.Gatt.WriteCharacteristic(chaSetting);
					}

					// Downloads stop the connect timer here; a weight read keeps it running, so if
					// no final frame arrives the timeout reports the stand-on-scale message.
					if (GetWorkingTask() != BluetoothConstant.BluetoothTask.ReadWeight)
					{
						StopTimer("DroidDeviceBluetooth_ServiceDiscovered");
					}
					else if (this.actionConnectedDevice != null)
					{
						actionConnectedDevice(this.DeviceId, this.BluetoothId, BluetoothConstant.DeviceType.Scale);
					}
					

					BluetoothGattService ser = e.Gatt.GetService(BLEGlobal.GetMesurementServiceUuid(deviceName));
					if (ser != null)
					{
						BluetoothGattCharacteristic cha = ser.GetCharacteristic(BLEGlobal.GetMesurementCharacteristicUuid(deviceName));
						if (cha != null && !isNotifyPending)
						{
							SetNotifyTrue(deviceName);
						}
					}

					break;

				// A scale is identified by its MAC address at once; a band needs its
				// device-information characteristic read, and the answer arrives in the
				// CharacteristicValueUpdated handler.
				case BluetoothConstant.BluetoothTask.Fishing:
				case BluetoothConstant.BluetoothTask.ConfirmDevice:
					System.Console.WriteLine("DroidDeviceBluetooth_ServiceDiscovered:" + GetWorkingTask());
					var deviceType = BluetoothHelper.GetDeviceType(deviceName);
					if (deviceType == BluetoothConstant.DeviceType.Scale)
					{
						currentConnectGatt = e.Gatt;
						currentDeviceId = e.Gatt.Device.Address;
						StopTimer("DroidDeviceBluetooth_ServiceDiscovered 1");

						if (GetWorkingTask() == BluetoothConstant.BluetoothTask.ConfirmDevice)
						{
							actionDiscoveredDevice(currentDeviceId);
						}
						else
						{
							actionConnectedDevice(currentDeviceId, currentDeviceId, deviceType);
						}
						return;
					}
					else
					{
						BluetoothGattService serviceBand = e.Gatt.GetService(BLEGlobal.GetDeviceIinformationServiceUuid(deviceName));
						if (serviceBand != null)
						{
							System.Console.WriteLine("DroidDeviceBluetooth_ServiceDiscovered: infoService" + serviceBand);
							BluetoothGattCharacteristic chaSetting = serviceBand.GetCharacteristic(BLEGlobal.GetDeviceIinformationCharacteristicUuid(deviceName));
							if(chaSetting !=null){
							

							e.Gatt.ReadCharacteristic(chaSetting);
							}
						}
					}
					break;
				// Writes unitSettings first when present, otherwise settings; the write-complete
				// handler continues the sequence. A missing setting characteristic reports failure
				// with an empty message.
				case BluetoothConstant.BluetoothTask.WriteSetting:
					System.Console.WriteLine("DroidDeviceBluetooth_ServiceDiscovered:" + GetWorkingTask());
					BluetoothGattService bandService = e.Gatt.GetService(BLEGlobal.GetServiceSettingUuid(deviceName));
					if (bandService != null)
					{
						BluetoothGattCharacteristic chaSetting = bandService.GetCharacteristic(BLEGlobal.GetCharacteristicSettingUuid(deviceName));	
						if (chaSetting == null)
						{
							actionFailed(string.Empty);
							return;
						}
						settingsCharacteristic = chaSetting;

						if (unitSettings != null)
						{
							this.WriteCharacteristic(e.Gatt, BLEGlobal.GetServiceSettingUuid(deviceName),
								BLEGlobal.GetCharacteristicSettingUuid(deviceName), this.unitSettings);
						}
						else
						{
							this.WriteCharacteristic(e.Gatt, BLEGlobal.GetServiceSettingUuid(deviceName),
								BLEGlobal.GetCharacteristicSettingUuid(deviceName), this.settings);
						}
					}
					break;

			}
		}
		private bool isWriteUnitSetting = true;


        /// <summary>
        /// Second stage of a two-part settings write: sends settings on the fixed communication
        /// UUIDs to the GATT saved when the unit-settings write completed.
        /// </summary>
        private void ContinueSaveSettings()
		{
			this.WriteCharacteristic(this.myGatt,
				BLEGlobal.UUID_SERVICE,
				BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION,
				this.settings);
        }

		/// <summary>
		/// After a unit-settings write, clears unitSettings and schedules the settings write 3
		/// seconds later on the main looper, so the next completion takes the else branch. In read
		/// flows a pending notification setup is started; otherwise the thread waits 1.5 seconds
		/// and then finishes the write task.
		/// </summary>
		private void DroidDeviceBluetooth_WroteCharacteristicValue(object sender, CharacteristicEventArgs e)
		{
			System.Console.WriteLine("wrote done " + isWriteUnitSetting);

			if (unitSettings != null)
			{
				isWriteUnitSetting = false;
				this.unitSettings = null;
				if (e != null && e.Gatt != null)
				{
					myGatt = e.Gatt;
					new Handler(Looper.MainLooper).PostDelayed(ContinueSaveSettings, 3000);
				}
			}
			else
			{
				switch (GetWorkingTask())
				{
					case BluetoothConstant.BluetoothTask.ReadWeight:
					case BluetoothConstant.BluetoothTask.DownloadData:
						if (isNotifyPending)
						{
							isNotifyPending = false;
							SetNotifyTrue(deviceName);
						}
						break;
					default:
						//Temp: The scale waiting to confirm measurement after wrote settings
						Java.Lang.Thread.Sleep(1500);
						HandleWriteDone();
						break;
				}
			}
		}

		/// <summary>
		/// Reports success with a null list; in a weight read the connection is kept so measurement
		/// can continue.
		/// </summary>
		private void HandleWriteDone()
		{
			StopScanningForDevices();
            if (GetWorkingTask()!= BluetoothConstant.BluetoothTask.ReadWeight)
			    DisconnectAllDevices();
			if ((actionSuccess != null) && !this.skipHandleWriteDone)
			{
				actionSuccess(null);
			}
			StopTimer("HandleWriteDone");
		}
		/// <summary>
		/// Returns null for a null GATT or a missing service, so callers can chain lookups without
		/// checks.
		/// </summary>
		private BluetoothGattService getBluetoothGattService(BluetoothGatt mBluetoothGatt, UUID UUID_SERVICE)
		{
			if (mBluetoothGatt != null)
			{
				var mBluetoothGattService = mBluetoothGatt.GetService(UUID_SERVICE);
				if (mBluetoothGattService != null)
				{
					return (mBluetoothGattService);
				}
			}
			return (null);
		}
		private BluetoothGattCharacteristic getBluetoothGattCharacteristic(BluetoothGattService mBluetoothGattService, UUID UUID_CHARACTERISTIC)
		{
			if (mBluetoothGattService != null)
			{
				return (mBluetoothGattService.GetCharacteristic(UUID_CHARACTERISTIC));
			}
			return (null);
		}


		#region Leaning core functions
		/// <summary>
		/// The value comes first and the key second; a null in either means nothing is written. The
		/// data goes to a private shared-preferences file.
		/// </summary>
		private void SetStringForKey(string value, string key)
		{
			if (key == null || value == null)
			{
				return;
			}
			ISharedPreferences sharedPref = Application.Context.GetSharedPreferences("ObbeTec", FileCreationMode.Private);

			ISharedPreferencesEditor editor = sharedPref.Edit();
			editor.PutString(key, value);
			editor.Commit();
		}

		/// <summary>
		/// An empty key or a missing entry both give an empty string.
		/// </summary>
		private string GetStringForKey(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}
			ISharedPreferences sharedPref = Application.Context.GetSharedPreferences("ObbeTec", FileCreationMode.Private);
			return sharedPref.GetString(key, string.Empty);
		}
		private BluetoothGattCharacteristic settingsCharacteristic;
		/// <summary>
		/// True between the connect callback and disconnect; DisconnectAllDevices calls Disconnect
		/// only when true, and the timeout disconnects while it is true.
		/// </summary>
		private bool isConnectedDevice = false;
		/// <summary>
		/// Writes without response, and only in the WriteSetting, DownloadData and ReadWeight
		/// tasks; other tasks ignore the call. gatt must not be null, because GetService is called
		/// on it first.
		/// </summary>
		private void WriteCharacteristic(BluetoothGatt gatt, UUID uuidService, UUID uuidCharacter, byte[] value)
		{
			var mBluetoothGattService = gatt.GetService(uuidService);
			BluetoothGattCharacteristic mBluetoothGattCharacteristic = null;

			if (mBluetoothGattService != null)
			{
				mBluetoothGattCharacteristic = mBluetoothGattService.GetCharacteristic(uuidCharacter);
			}
			switch (GetWorkingTask())
			{
				case BluetoothConstant.BluetoothTask.WriteSetting:
					if (mBluetoothGattCharacteristic == null)
					{
						return;
					}
					mBluetoothGattCharacteristic.SetValue(value);
					mBluetoothGattCharacteristic.WriteType = GattWriteType.NoResponse; //without response
					gatt.WriteCharacteristic(mBluetoothGattCharacteristic);
					break;
				case BluetoothConstant.BluetoothTask.DownloadData:
				case BluetoothConstant.BluetoothTask.ReadWeight:
					if (gatt != null && mBluetoothGattCharacteristic != null)
					{
						var mBluetoothGattService1 = this.getBluetoothGattService(gatt, uuidService);
						var mBluetoothGattCharacteristic1 = this.getBluetoothGattCharacteristic(mBluetoothGattService1, uuidCharacter);

						if (mBluetoothGattCharacteristic != null)
						{
							mBluetoothGattCharacteristic1.SetValue(value);
							mBluetoothGattCharacteristic1.WriteType = GattWriteType.NoResponse; //without response
							gatt.WriteCharacteristic(mBluetoothGattCharacteristic1);
						}

					}
					break;
			}
		}
		#endregion

		/// <summary>
		/// The timer starts before anything else, so the read fails with the weight message after
		/// 20 seconds unless a final frame arrives first.
		/// </summary>
		public void ReadWeightValue()
		{
			StartTimerToHandelTimedOut(TimeToFindBand);
			SetWorkingTask(BluetoothConstant.BluetoothTask.ReadWeight);
			if (listRawMeasurement != null)
			{
				listRawMeasurement.Clear();
			}
			else
			{
				listRawMeasurement = new List<MeasurementRecord>();
			}
			if (currentDevice != null && currentConnectGatt == null)
			{
				System.Console.WriteLine("Start connect to write settings ");
				this.ConnectToDevice(currentDevice);
			}
			else
			{
				System.Console.WriteLine("Start write settings to dv 1");
				this.DroidDeviceBluetooth_ServiceDiscovered(this, new ServiceDiscoveredEventArgs() { Gatt = currentConnectGatt });
			}
		}
		/// <summary>
		/// Clamps the epoch count before allocating: 0 becomes 3, 300 becomes 215, and 96 stays 96.
		/// When an identified connection exists, the discovery handler runs on it at once and no
		/// timeout is started here.
		/// </summary>
		public void ReadMeasurement(int epochNum)
		{
			isMeasurementNotOder = false;
			StopTimer("ReadMeasurement");
			if (listRawMeasurement != null)
			{
				listRawMeasurement.Clear();
			}
			else
			{
				listRawMeasurement = new List<MeasurementRecord>();
			}
			epochCounter = 0;
            SetWorkingTask(BluetoothConstant.BluetoothTask.DownloadData);
			EpochNumber = epochNum;
			if (EpochNumber < 1)
			{
				EpochNumber = 3;
			}
			else if (EpochNumber > 215)
			{
				EpochNumber = 215;
			}
			this.epochDataMatrix = new byte[EpochNumber][];
			if (currentDevice != null && currentConnectGatt == null)
			{
				System.Console.WriteLine("Start connect to write settings ");
				StartTimerToHandelTimedOut(TimeToFindBand);
				this.ConnectToDevice(currentDevice);

			}
			else
			{
				System.Console.WriteLine("Start write settings to dv 1");
				this.DroidDeviceBluetooth_ServiceDiscovered(this, new ServiceDiscoveredEventArgs() { Gatt = currentConnectGatt });
			}
		}

		public void KeepConnectionToDevice(){}

		/// <summary>
		/// Confirms a device by address; clearing DeviceId means only the address comparison can
		/// match.
		/// </summary>
		public void ScanningForDevicesWithBluetoothIdentifier(string bluetoothIndentifier)
		{
			SetWorkingTask(BluetoothConstant.BluetoothTask.ConfirmDevice);
			IsScanningForDevice = false;
			BluetoothId = bluetoothIndentifier;
			DeviceId = string.Empty;
			StartScanningForDevices();
		}

		/// <summary>
		/// If the same device is already connected and identified, discovery is reported at once
		/// without scanning. Otherwise the stored address for the code is the scan target; for
		/// scales the code is itself the address.
		/// </summary>
		public void ScanningForDevicesWithDeviceIdentifier(string deviceIndentifier, byte[] setting)
		{
			this.settings = setting;
			if (currentConnectGatt != null && !string.IsNullOrEmpty(this.currentDeviceId) && deviceIndentifier == this.currentDeviceId)
			{
				System.Console.WriteLine("device is connected - continue to read data" + this.BluetoothId);
				actionDiscoveredDevice(this.currentDeviceId);
				return;
			}
			SetWorkingTask (BluetoothConstant.BluetoothTask.ConfirmDevice);
			IsScanningForDevice = false;
			DeviceId = deviceIndentifier;
			BluetoothId = GetStringForKey(DeviceId);
			if (scanningDeviceType == BluetoothConstant.DeviceType.Scale)
			{
				BluetoothId = deviceIndentifier;
			}
			StartScanningForDevices();
		}

		public void ScanningForDevicesWithDeviceIdentifier(string deviceIndentifier)
		{
			ScanningForDevicesWithDeviceIdentifier (deviceIndentifier, null);
		}

		/// <summary>
		/// Fishing accepts the first device of the given type that is not ignored;
		/// IsScanningForDevice false clears the discovered list.
		/// </summary>
		public void ScanningForDevicesWithoutIdentifier(BluetoothConstant.DeviceType deviceType)
		{
			IsScanningForDevice = false;
			this.scanningDeviceType = deviceType;
			SetWorkingTask(BluetoothConstant.BluetoothTask.Fishing);
			StartScanningForDevices();
		}

		/// <summary>
		/// Keeps the discovered list, so devices already offered are skipped in the new round.
		/// </summary>
		public void ContinueScanningForDevice()
		{
			IsScanningForDevice = true;
			StartTimerToHandelTimedOut(TimeToFindBand);
			SetWorkingTask(BluetoothConstant.BluetoothTask.Fishing);
			StartScanningForDevices();
		}

		/// <summary>
		/// IsScanning is cleared at once so OnLeScan ignores late results, while the adapter call
		/// is posted to the main looper.
		/// </summary>
		public void StopScanningForDevices()
		{
			Console.WriteLine("Adapter: Stopping the scan for devices: " + IsScanning);

			if (!IsScanning)
				return;

			IsScanning = false;

			new Handler (Looper.MainLooper).Post (() => { _adapter.StopLeScan (this); });

			Console.WriteLine("Stop the scan for devices.");
			
		}

		/// <summary>
		/// Resets the found and done flags, disconnects any current GATT, starts the LE scan on the
		/// main looper and restarts the 20-second timeout.
		/// </summary>
		public async void StartScanningForDevices()
		{
			StopScanningForDevices ();
			IsFound = false;
			isDoneTask = false;

			StopTimer("StartScanningForDevices");
			if (this._discoveredDevices == null) { this._discoveredDevices = new List<BluetoothDevice>(); }
			if (!this.IsScanningForDevice) { this._discoveredDevices.Clear(); }

			DisconnectAllDevices ();


			new Handler (Looper.MainLooper).Post (() => { _adapter.StartLeScan (this); });
			IsScanning = true;

			//run timeout 
			StartTimerToHandelTimedOut(TimeToFindBand);

		}
		/// <summary>
		/// Replaces any running timer; Elapsed is raised on a thread-pool thread, and the handler
		/// stops the timer after its first run.
		/// </summary>
		public void StartTimerToHandelTimedOut(int timeout){
			isTimedOut = false;
			IsFound = false;
			if(timerHandelTimedOut !=null ){
				timerHandelTimedOut.Stop ();
				timerHandelTimedOut.Dispose ();
				timerHandelTimedOut = null;
			}
			timerHandelTimedOut = new System.Timers.Timer();
			timerHandelTimedOut.Interval = timeout;
			timerHandelTimedOut.Elapsed += OnFindBandTimedOutEvent;
			timerHandelTimedOut.Enabled = true;
			timerHandelTimedOut.Start();
			System.Console.WriteLine("Start timeout");
		}
		private void StopTimer(string from){
			System.Console.WriteLine("Stop timeout" + from);
			if (timerHandelTimedOut != null)
			{
				timerHandelTimedOut.Stop ();
				timerHandelTimedOut.Dispose ();
				timerHandelTimedOut = null;
			}
		}

		/// <summary>
		/// When nothing was found or a device is still connected, disconnects and reports failure;
		/// otherwise it only stops the timer. Failure callbacks from here run on the timer's
		/// thread.
		/// </summary>
		private void OnFindBandTimedOutEvent(object sender, ElapsedEventArgs e)
		{
			if (isTimedOut) { return;}
			isTimedOut = true;
			this._connectedDevices.Clear ();
			if (!IsFound || isConnectedDevice)
			{
				DisconnectAllDevices();
				ScanTimeoutElapsed();
				isTimedOut = true;
			}
			StopTimer ("OnFindBandTimedOutEvent");
		}

		/// <summary>
		/// The weight flow gets a message asking the user to stand on the scale; all other flows
		/// get the band message.
		/// </summary>
		private void ScanTimeoutElapsed()
		{
			StopScanningForDevices();


			string errorMessage = "Band not found";
			if (GetWorkingTask() == BluetoothConstant.BluetoothTask.ReadWeight)
			{
				errorMessage = "Weight not recorded, please stand on Scale";
			}

			if (actionFailed != null) actionFailed(errorMessage);
		}

		/// <summary>
		/// Any device type other than Scale, Band or All accepts no names.
		/// </summary>
		private bool isValidDeviceType(string name){
			bool rs = false;
			switch (scanningDeviceType)
			{
				case BluetoothConstant.DeviceType.Scale:
					rs = BluetoothHelper.IsScale(name);
					break;
				case BluetoothConstant.DeviceType.Band:
					rs = BluetoothHelper.IsBand(name);
					break;
				case BluetoothConstant.DeviceType.All:
					rs = BluetoothHelper.IsScale(name) || BluetoothHelper.IsBand(name);
					break;
			}
			return rs;
		}
		readonly object scanDeviceLock = new object();
		/// <summary>
		/// Handles one candidate per scan round: the first new device with a valid name stops the
		/// scan and is recorded. A match on BluetoothId connects unless it is an ignored scale; a
		/// non-match in ConfirmDevice rescans; otherwise Fishing and ConfirmDevice connect so the
		/// identity can be read.
		/// </summary>
		public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
		{
				Console.WriteLine("LeScanCallback1: Address " + device.Address + " Name:" + device.Name + "bltId:" + this.BluetoothId);
			if(!IsScanning){return;}

			// Serializes concurrent scan callbacks, so two devices cannot both pass the
			// not-yet-discovered check.
			lock (scanDeviceLock)
			{
				if (device.Name != null && isValidDeviceType(device.Name) && !DeviceExistsInDiscoveredList(device))
				{
					StopScanningForDevices();
					Console.WriteLine("start check dv!");
					_discoveredDevices.Add(device);


					if (!string.IsNullOrEmpty(BluetoothId) && BluetoothId == device.Address )
					{
						if (BluetoothHelper.IsScale(device.Name) && ignoredDeviceList.Count > 0 && ignoredDeviceList.Contains(device.Address))
						{
							this.IsScanningForDevice = true;
							StartScanningForDevices();
						}
						else
						{
							currentDevice = device;
							ConnectToDevice(device);
						}
					}
					else if (!string.IsNullOrEmpty(BluetoothId) && GetWorkingTask() ==BluetoothConstant.BluetoothTask.ConfirmDevice)
					{
						this.IsScanningForDevice = true;
						StartScanningForDevices();
					}
					else if( GetWorkingTask() == BluetoothConstant.BluetoothTask.Fishing || GetWorkingTask() ==BluetoothConstant.BluetoothTask.ConfirmDevice )
					{
						ConnectToDevice(device);
					}
				}
			}
		}

		private bool DeviceExistsInDiscoveredList(BluetoothDevice device)
		{
			return _discoveredDevices.Any(d => device.Address == d.Address);
		}

		/// <summary>
		/// start connect to device -> implement connect delegate to control connect response
		/// </summary>
		/// <param name="device">Device.</param>
		public void ConnectToDevice(BluetoothDevice device)
		{
			// Restarts the timeout for the connection stage and calls ConnectGatt on the main
			// looper without auto-connect; the callbacks come through _gattCallback.
			StopTimer("ConnectToDevice");
			if (device != null)
			{
				StartTimerToHandelTimedOut(TimeToFindBand);
				currentDevice = device;

				new Handler(Looper.MainLooper).Post(() =>
				{
					currentGatt = device.ConnectGatt(Application.Context, false, _gattCallback);
					if (this.currentGatt != null)
					{
						this.currentGatt.Connect();
					}
				});
			};
		}

		public void SetDiscoveredDelegate(Action<string> _actionDiscoveredDevice)
		{
			actionDiscoveredDevice = _actionDiscoveredDevice;
		}

		public void SetConnectedDeviceDelegate(System.Action<string, string, BluetoothConstant.DeviceType> actionConnectedDevice)
		{
            this.actionConnectedDevice = actionConnectedDevice;
		}

		public void SetDisconnectedDeviceDelegate(Action<string, string> actionDisconnectedDevice)
		{
            this.actionDisconnectedDevice = actionDisconnectedDevice;
		}

		public void SetFailedDelegate(Action<string> actionFailed)
		{
            this.actionFailed = actionFailed;
		}

		/// <summary>
		/// Action is contravariant, so an Action taking IList is stored in the field typed for
		/// List.
		/// </summary>
		public void SetSuccessDelegate(Action<IList<MeasurementRecord>> actionSuccess)
		{
            this.actionSuccess = actionSuccess;
		}

		public void Reset()
		{
			_connectedDevices.Clear();
			_discoveredDevices.Clear();
		}


		/// <summary>
		/// Disconnects and closes both GATTs, logging any exception; the references stay set until
		/// the disconnect callback clears them. The connected list is kept while
		/// IsScanningForDevice is true.
		/// </summary>
		public void DisconnectAllDevices()
		{
			this.currentDeviceId = string.Empty;
			if (this.currentGatt != null)
			{
				try
				{
					if (isConnectedDevice)
					{
						this.currentGatt.Disconnect();
					}
					this.currentGatt.Close();
					
				}
				catch (System.Exception e)
				{
					System.Console.Write("Disconnect ex:" + e.StackTrace + e.Message + e.InnerException);
				}
			}
			if(this.currentConnectGatt!=null){
				try{
				currentConnectGatt.Disconnect ();
				currentConnectGatt.Close();
				}
				catch (System.Exception e)
				{
					System.Console.Write("Disconnect ex1:" + e.StackTrace + e.Message + e.InnerException);
				}
			}
			isConnectedDevice = false;
			if (this._connectedDevices == null) { this._connectedDevices = new List<BluetoothDevice>(); }
			if (!this.IsScanningForDevice) { this._connectedDevices.Clear(); }
		}

		public void SetWorkingTask(BluetoothConstant.BluetoothTask task)
		{
			this.task = task;
		}

		public BluetoothConstant.BluetoothTask GetWorkingTask()
		{
			return this.task;
		}

		/// <summary>
		/// A null list becomes an empty one, so later Count and Contains calls need no null check.
		/// </summary>
		public void SetIgnoreList(IList<string> ignoreList)
		{
			ignoredDeviceList = ignoreList;
			if (ignoredDeviceList == null)
			{
				ignoredDeviceList = new List<string>();
			}
		}

		public void WriteSettingsToDevice(byte[] settings)
		{
		}

		/// <summary>
		/// Chooses WriteSetting and reconnects when no identified connection exists; otherwise the
		/// discovery handler writes at once on currentConnectGatt.
		/// </summary>
		public void WriteSettingsToDevice(byte[] settings, byte[] unitSettings)
		{
			skipHandleWriteDone = false;
			SetWorkingTask(BluetoothConstant.BluetoothTask.WriteSetting);
			this.settings = settings;
			this.unitSettings = unitSettings;
			if (unitSettings != null)
			{
				isWriteUnitSetting = true;
			}
			if (currentDevice != null && currentConnectGatt == null)
			{
				this.ConnectToDevice(currentDevice);

			}
			else
			{
				this.DroidDeviceBluetooth_ServiceDiscovered(this, new ServiceDiscoveredEventArgs() { Gatt = currentConnectGatt });
			}
		}

		/// <summary>
		/// Adds one band epoch, subject to several rules: a start later than the previous record on
		/// a different day is dropped, epochs before 2001 are dropped, and a second response
		/// repeating the first start is skipped. Once ordering has broken, a start already stored
		/// is merged rather than appended.
		/// </summary>
		private void StoreData(int step, int calories, int sleep, int battery, DateTime startTime, DateTime endTime, bool isEnd)
		{
			if (listRawMeasurement == null)
			{
				listRawMeasurement = new List<MeasurementRecord>();
			}
			else if (listRawMeasurement.Count > 0)
			{
				MeasurementRecord last = listRawMeasurement[listRawMeasurement.Count - 1];
				if (last.start < startTime)
				{
					isMeasurementNotOder = true;
					// For example, a previous start of 10:00 followed by 10:20 on the same day
					// sets the flag and continues, while 10:20 on the next day is dropped.
					if (last.start.Day != startTime.Day)
					{
						return;
					}
				}
			}

			if (startTime.Year < 2001) { return; }
			// epochCounter is still the index of the response being stored, so 1 means the second
			// response.
			if (epochCounter == 1)
			{
				if (listRawMeasurement.Count > 0)
				{
					var fMea = listRawMeasurement[0];
					if (fMea.start == startTime)
					{
						return;
					}
				}
			}
			else if (isMeasurementNotOder)
			{
				// Merging adds steps and calories but replaces the sleep value with the newer one.
				foreach (MeasurementRecord entity in listRawMeasurement)
				{
					if (entity.start == startTime)
					{
						entity.steps += step;
						entity.calories += calories;
						entity.sleeps = sleep;
						return;
					}

				}
			}



			MeasurementRecord model = new MeasurementRecord
			{
				steps = step,
				calories = calories,
				sleeps = sleep,
				battery = battery,
				start = startTime,
				end = endTime,
				isEnd = isEnd
			};
			listRawMeasurement.Add(model);
		}

		/// <summary>
		/// Sets the name filter for OnLeScan and the scale shortcut in
		/// ScanningForDevicesWithDeviceIdentifier.
		/// </summary>
		public void SetDeviceTypeLookingFor(BluetoothConstant.DeviceType deviceType)
		{
			scanningDeviceType = deviceType;
		}


		public void SetValueChangeDelegate(Action<float> actionValueChange)
		{
			this.actionValueChange = actionValueChange;
		}
	}
}
