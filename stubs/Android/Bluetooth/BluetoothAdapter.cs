// Stand-in for Android.Bluetooth.BluetoothAdapter (Xamarin.Android): the phone's Bluetooth radio. It scans the
// simulated devices in range (BluetoothAdapter.Host.cs), and Enable/Disable switch it with the ActionStateChanged
// broadcast; switching off ends every scan and link.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Android.Bluetooth
{
	public sealed partial class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
		public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
		public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

		private const int ScanInterval = 50;
		private const int SwitchDelay = 30;

		private static readonly BluetoothAdapter defaultAdapter = new BluetoothAdapter();

		private readonly object sync = new object();
		private readonly Dictionary<ILeScanCallback, Timer> scans = new Dictionary<ILeScanCallback, Timer>();
		private readonly List<BluetoothGatt> links = new List<BluetoothGatt>();
		private State state = State.On;

		public interface ILeScanCallback : IJavaObject
		{
			void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
		}

		public static BluetoothAdapter DefaultAdapter {
			get { return defaultAdapter; }
		}

		public State State {
			get { return state; }
		}

		public bool IsEnabled {
			get { return state == State.On; }
		}

		public bool Enable()
		{
			return Switch(State.TurningOn, State.On);
		}

		public bool Disable()
		{
			return Switch(State.TurningOff, State.Off);
		}

		private bool Switch(State passing, State final)
		{
			lock (sync) {
				if (state == final || state == passing) {
					return true;
				}
				state = passing;
			}
			Broadcast(passing);
			if (final == State.Off) {
				StopAll();
			}
			Task.Delay(SwitchDelay).ContinueWith(_ => {
				lock (sync) {
					state = final;
				}
				Broadcast(final);
			});
			return true;
		}

		private static void Broadcast(State state)
		{
			Intent intent = new Intent(ActionStateChanged);
			intent.PutExtra(ExtraState, (int)state);
			Application.Context.SendBroadcast(intent);
		}

		/// <summary>Ends every scan, and every link with a lost-link status.</summary>
		private void StopAll()
		{
			List<BluetoothGatt> lost;
			lock (sync) {
				foreach (Timer timer in scans.Values) {
					timer.Dispose();
				}
				scans.Clear();
				lost = new List<BluetoothGatt>(links);
			}
			foreach (BluetoothGatt gatt in lost) {
				gatt.Drop(GattStatus.Failure);
			}
		}

		/// <summary>
		/// Reports every device in range to the callback every ScanInterval ms until StopLeScan, from a pool thread.
		/// </summary>
		public bool StartLeScan(ILeScanCallback callback)
		{
			lock (sync) {
				if (!IsEnabled || scans.ContainsKey(callback)) {
					return false;
				}
				scans[callback] = new Timer(_ => {
					foreach (SimulatedDevice device in DevicesInRange()) {
						callback.OnLeScan(device.Device, device.Rssi, device.ScanRecord());
					}
				}, null, ScanInterval, ScanInterval);
			}
			return true;
		}

		public void StopLeScan(ILeScanCallback callback)
		{
			lock (sync) {
				Timer timer;
				if (scans.TryGetValue(callback, out timer)) {
					timer.Dispose();
					scans.Remove(callback);
				}
			}
		}

		public BluetoothDevice GetRemoteDevice(string address)
		{
			SimulatedDevice device = Reach(address);
			return device != null ? device.Device : new BluetoothDevice(null, address);
		}

		/// <summary>The device with this address if the radio is on and the device in range, else null.</summary>
		internal SimulatedDevice Reach(string address)
		{
			if (!IsEnabled) {
				return null;
			}
			return DevicesInRange().Find(d => d.Address == address);
		}

		internal void Track(BluetoothGatt gatt, bool open)
		{
			lock (sync) {
				links.Remove(gatt);
				if (open) {
					links.Add(gatt);
				}
			}
		}
	}
}
