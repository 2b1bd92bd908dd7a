/*
 * Runs a Bluetooth LE scan for a band through PivotalTrackerIdentifier and keeps all its state in
 * static fields shared by every method. SetListener must run first: it binds the activity, resets
 * the state and loads the device codes to skip. After that, handelPivotalTracker starts a
 * 20-second System.Timers watchdog, and ScanningDevice searches for a new band while
 * ScanningForCurrentDevice looks for the user's own band. FoundDevice takes a found band's address
 * and system id and branches on which of the two modes the current callback is in. The timer fires
 * off the UI thread, so toasts, dialogs and the HUD are posted through RunOnUiThread.
 */
using System;
using Android.OS;
using Android.App;
using Android.Content;
using System.Timers;
using Android.Widget;
using GalriVel;
using System.Collections.Generic;
using System.Linq;
using Com.Obbetec.Android.Ble;

namespace DalveTia
{
	public static class SyncBandHelper
	{
		/// <summary>
		/// Implemented by the activity given to SetListener. SetValuesForBand is called once the
		/// current band is saved and a MAC address is stored, and ScaningTimedOut is called when
		/// the watchdog gives up.
		/// </summary>
		public interface IOnScanBandListener
		{
			void SetValuesForBand (string alternativeAddress, string systemId);

			void ScaningTimedOut ();
		}

		/// <summary>
		/// Counted in timer ticks, so a single 20-second tick already counts as a timeout. With the
		/// two retries in OnTimedEventReplaceBand, ticks one and two show "Band not found" and tick
		/// three gives up, about 60 seconds in all.
		/// </summary>
		const int timeOut = 1;
		public static Timer timerScanBand;
		public static int pivotalTrackerTimeCount = 0;
		public static PivotalTrackerIdentifier pivotalTrackerIdentifier;
		public static IOnScanBandListener callback;
		public static TrackerIdentifierCallbackMain identCallback;
		public static Activity mActivity;
		public static bool isPivotalTrackerConnected = false;
		public static int retryCount = 0;
		/// <summary>
		/// Device codes that search mode skips. It is seeded from the pedometer devices in the
		/// database, grows when the user answers NO, and is cleared on Yes or Cancel.
		/// </summary>
		public static List<string> listOfWrongDevices = new List<string>();
		/// <summary>
		/// Set when a band is found and passed to ReplaceBandActivity. NO and Cancel set this and
		/// bluetoothAddressString to string.Empty rather than null.
		/// </summary>
		public static string deviceCodeString = null;
		public static string bluetoothAddressString = null;

		/// <summary>
		/// The cast throws if the activity does not implement IOnScanBandListener. This resets the
		/// counters and the identifier, but it does not stop a timer that is already running.
		/// </summary>
		public static void SetListener (Activity activity)
		{
			callback = (IOnScanBandListener)activity;
			mActivity = activity;
			pivotalTrackerTimeCount = 0;
			isPivotalTrackerConnected = false;
			retryCount = 0;
			pivotalTrackerIdentifier = null;
			identCallback = null;

			listOfWrongDevices = new List<string> ();

			var listOfDevice = DatabaseHelper.GetPedometerDevices ();
			foreach (DbDevice device in listOfDevice) {
				listOfWrongDevices.Add (device.DeviceCode);
			}
			deviceCodeString = null;
			bluetoothAddressString = null;
		}

		/// <summary>
		/// Disposes any previous timer first so that only one watchdog ticks. It then clears the
		/// connected flag, so a later tick can time out again.
		/// </summary>
		public static void handelPivotalTracker ()
		{
			if (timerScanBand != null) {
				timerScanBand.Dispose ();
				timerScanBand = null;
			}

			// Restart timer
			pivotalTrackerTimeCount = 0;
			isPivotalTrackerConnected = false;
			timerScanBand = new Timer ();
			timerScanBand.Interval = 20000;
			timerScanBand.Elapsed += OnTimedEventReplaceBand;
			timerScanBand.Enabled = true;
			retryCount = 0;
		}

		public static void OnTimedEventReplaceBand (System.Object sender, ElapsedEventArgs e)
		{
			pivotalTrackerTimeCount++;

			// Set by FoundDevice once a band is accepted. The next tick then stops the watchdog
			// instead of counting a timeout.
			if (isPivotalTrackerConnected == true) {
				retryCount = 0;
				timerScanBand.Dispose ();
				timerScanBand = null;
				pivotalTrackerTimeCount = 0;
			} else {
				if (pivotalTrackerTimeCount >= timeOut) {
					System.Console.WriteLine ("timed out ");
					// Timeouts only count while an identifier exists. Without one, the timer keeps
					// ticking and the count keeps growing.
					if (pivotalTrackerIdentifier != null) {
						System.Console.WriteLine (" close pivotalTrackerIdentifier");
						// Example: at retryCount 0 or 1 the count is reset and scanning goes on
						// with a warning. At 2 the counter resets, the UI thread stops the timer
						// and reports the timeout, and this thread tears the identifier down.
						if (retryCount < 2) {
							retryCount++;
							pivotalTrackerTimeCount = 0;
							mActivity.RunOnUiThread (() => {
								Toast.MakeText (mActivity, "Band not found! Please make sure that Band is on by pressing the button.", ToastLength.Long).Show ();
								AndroidHUD.AndHUD.Shared.Show (mActivity, "Scanning for device");
							});
						} else {
							retryCount = 0;
							mActivity.RunOnUiThread (() => {
								if (timerScanBand != null) {
									timerScanBand.Dispose ();
									timerScanBand = null;
								} 
								Android.Widget.Toast.MakeText (mActivity, "No band found. Please try again.", Android.Widget.ToastLength.Long).Show ();

								if (callback != null)
									callback.ScaningTimedOut ();
								AndroidHUD.AndHUD.Shared.Dismiss ();
							});
							// Runs on the timer thread while the UI lambda above is only queued,
							// so the identifier can already be null when the listener's
							// ScaningTimedOut runs.
							try {
								pivotalTrackerIdentifier.StopScanning ();
								pivotalTrackerIdentifier.Disconnect ();
								pivotalTrackerIdentifier.Close ();
								pivotalTrackerIdentifier = null;
							} catch (Exception ex) {
								System.Console.WriteLine (ex.ToString ());
							}
						}
					}
				}
			}
			System.Console.WriteLine ("OnTimedEvent " + pivotalTrackerTimeCount);
		}

		public static void ScanningDevice ()
		{
			try {
				// A new search-mode identifier is built when none exists or the existing one was
				// made for the current device. Otherwise the same search identifier just restarts
				// scanning.
				if ((pivotalTrackerIdentifier == null) || ((identCallback.isSearchForOtherBands == false))) {
					identCallback = new TrackerIdentifierCallbackMain (mActivity);
					identCallback.isSearchForOtherBands = true;
					pivotalTrackerIdentifier = new PivotalTrackerIdentifier (mActivity, identCallback);

					if (pivotalTrackerIdentifier.Initialize ()) {
						// Only search mode turns auto-disconnect off; ScanningForCurrentDevice
						// leaves it as Initialize set it.
						pivotalTrackerIdentifier.SetAutoDisconnect (false);

						AndroidHUD.AndHUD.Shared.Show (mActivity, "Scanning for device");

						mActivity.RunOnUiThread (() => {
							pivotalTrackerIdentifier.StartScanning ();
						});
					} else {
						mActivity.RunOnUiThread (() => {
							Toast.MakeText (mActivity, "Unexpected error! Please try again.", ToastLength.Long).Show ();
						});
					}
				} else {
					mActivity.RunOnUiThread (() => {
						if (pivotalTrackerIdentifier != null)
							pivotalTrackerIdentifier.StartScanning ();
					});
				}
			} catch (Exception) {  
				mActivity.RunOnUiThread (() => {
					Toast.MakeText (mActivity, "Unexpected error! Please make sure your bluetood is turning on and try again.", ToastLength.Long).Show ();
				});
			} 
		}

		/// <summary>
		/// Returns true when a scan was started or restarted. It returns false when Initialize
		/// fails or anything throws, and only the Initialize failure shows a toast.
		/// </summary>
		public static bool ScanningForCurrentDevice ()
		{
			try {
				// The new callback's isSearchForOtherBands is not set to true here, which is what
				// marks it as current-device mode for FoundDevice and ScanningDevice.
				if ((pivotalTrackerIdentifier == null) || ((identCallback.isSearchForOtherBands == true))) {
					identCallback = new TrackerIdentifierCallbackMain (mActivity);
					pivotalTrackerIdentifier = new PivotalTrackerIdentifier (mActivity, identCallback);

					if (pivotalTrackerIdentifier.Initialize ()) {
						AndroidHUD.AndHUD.Shared.Show (mActivity, "Scanning for device");

						mActivity.RunOnUiThread (() => {
							pivotalTrackerIdentifier.StartScanning ();
						});
						return true;
					} else {
						mActivity.RunOnUiThread (() => {
							Toast.MakeText (mActivity, "Unexpected error! Please try again.", ToastLength.Long).Show ();
						});
					}
				} else {
					mActivity.RunOnUiThread (() => {
						if (pivotalTrackerIdentifier != null)
							pivotalTrackerIdentifier.StartScanning ();
					});
					return true;
				}
				return false;
			} catch (Exception) {  
				return false;
			} 
		}

		public static void FoundDevice (string alternativeAddress, string systemId)
		{
			// Search mode: offer a band that is not already excluded and let the user confirm it.
			if (identCallback.isSearchForOtherBands == true) {
				if (!listOfWrongDevices.Contains (systemId)) {

					if (pivotalTrackerIdentifier != null) {
						try {
							pivotalTrackerIdentifier.StopScanning ();
						} catch (Exception ex) {
							Console.WriteLine (ex.ToString ());
						}
					}

					// In search mode a failure needs both values null; current-device mode below
					// treats either null as a failure.
					if ((alternativeAddress == null) && (systemId == null)) {
						mActivity.RunOnUiThread (() => {
							Toast.MakeText (mActivity, UserDefaultsHelper.COULD_NOT_CONNECT_TO_DEVICE, ToastLength.Long).Show ();
						});
						ScanningDevice ();
						return;
					}

					// Marks success so the timer stops; the field is disposed but not set to null
					// here.
					isPivotalTrackerConnected = true;

					if (timerScanBand != null) {
						timerScanBand.Dispose ();
					}

					mActivity.RunOnUiThread (() => {
						AndroidHUD.AndHUD.Shared.Dismiss ();
						deviceCodeString = systemId;
						bluetoothAddressString = alternativeAddress;

						//Handle Yes button click
						EventHandler<Android.Content.DialogClickEventArgs> handler = (object ss, Android.Content.DialogClickEventArgs ee) => {
							deviceCodeString = systemId;
							bluetoothAddressString = alternativeAddress;

							if (pivotalTrackerIdentifier != null) {
								pivotalTrackerIdentifier.Disconnect ();
								pivotalTrackerIdentifier.Close ();
								pivotalTrackerIdentifier = null;
							}
							listOfWrongDevices.Clear ();
							moveToReplaceBandActivity ();
						};

						//Handle NO button click
						EventHandler<DialogClickEventArgs> handlerNO = (object ss, DialogClickEventArgs ee) => {
							deviceCodeString = string.Empty;
							bluetoothAddressString = string.Empty;
							if (pivotalTrackerIdentifier != null) {
								pivotalTrackerIdentifier.Disconnect ();
								pivotalTrackerIdentifier.Close ();
								pivotalTrackerIdentifier = null;
							}
							listOfWrongDevices.Add (systemId);
							handelPivotalTracker ();
							ScanningDevice ();
						};

						//Handle Cancel button click
						EventHandler<DialogClickEventArgs> handlerCancel = (object ss, DialogClickEventArgs ee) => {
							deviceCodeString = string.Empty;
							bluetoothAddressString = string.Empty;
							if (pivotalTrackerIdentifier != null) {
								pivotalTrackerIdentifier.Disconnect ();
								pivotalTrackerIdentifier.Close ();
								pivotalTrackerIdentifier = null;
							}
							listOfWrongDevices.Clear ();
						};

						var builderVerify = new AlertDialog.Builder (mActivity);
						builderVerify.SetTitle ("Band Verification");
						builderVerify.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						builderVerify.SetMessage ("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
						// The button roles are mixed: Yes is the negative button, NO the neutral
						// one and Cancel the positive one.
						builderVerify.SetNegativeButton ("Yes", handler);
						builderVerify.SetNeutralButton ("NO", handlerNO);
						builderVerify.SetPositiveButton ("Cancel", handlerCancel);
						builderVerify.Show ();
					});
				} else {
					// An excluded band is dropped and a fresh search-mode scan is started.
					if (pivotalTrackerIdentifier != null) {
						try {
							pivotalTrackerIdentifier.StopScanning ();
							pivotalTrackerIdentifier.Disconnect ();
							pivotalTrackerIdentifier.Close ();
							pivotalTrackerIdentifier = null;
							ScanningDevice ();
						} catch (Exception ex) {
							Console.WriteLine (ex.ToString ());
						}
					}
				}
				return;
			} else {
				if (pivotalTrackerIdentifier != null) {
					try {
						pivotalTrackerIdentifier.StopScanning ();
						pivotalTrackerIdentifier.Disconnect ();
						pivotalTrackerIdentifier.Close ();
						pivotalTrackerIdentifier = null;
					} catch (Exception ex) {
						Console.WriteLine (ex.ToString ());
					}
				}

				// Current-device mode: the identifier is always released before the result is
				// checked.
				if ((alternativeAddress == null) || (systemId == null)) {
					mActivity.RunOnUiThread (() => {
						Toast.MakeText (mActivity, UserDefaultsHelper.COULD_NOT_CONNECT_TO_DEVICE, ToastLength.Long).Show ();
					});
					ScanningForCurrentDevice ();
					return;
				}

				//Save MAC address
				if (GlobalBundle.localUser.Devices != null && GlobalBundle.localUser.Devices.Count > 0) {
					// Check whether the user already has this band
					GalriVel.Device item = GlobalBundle.localUser.Devices.FirstOrDefault (si => si.DeviceCode == systemId);
					// When the user already has devices, a band whose code matches none of them is
					// ignored and scanning continues. When the user has none, any band is
					// accepted.
					if (item == null) {
						ScanningForCurrentDevice ();
						return;
					}
				}
				isPivotalTrackerConnected = true;
				if (timerScanBand != null) {
					timerScanBand.Dispose ();
				}


				GalriVel.Device bluetooth = null;
				List<GalriVel.Device> listOfDevices = GlobalBundle.localUser.Devices;
				if (listOfDevices != null && listOfDevices.Count > 0) {
					// The last device of type Band is updated in place; if there is none, a
					// new device with DeviceId 0 is created.
					bluetooth = listOfDevices.LastOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
					if (bluetooth != null) {
						bluetooth.DeviceCode = systemId;
						bluetooth.bluetoothAddress = alternativeAddress;
					}
				} 

				if (bluetooth == null) {
					bluetooth = new GalriVel.Device ();
					bluetooth.DeviceId = 0;
					bluetooth.DeviceCode = systemId;
					bluetooth.bluetoothAddress = alternativeAddress;
				}

				// The local user's device list is replaced by a one-element list holding only this
				// band, so any other devices drop from it.
				List<GalriVel.Device> listDevices = new List<GalriVel.Device> ();
				listDevices.Add (bluetooth);
				GlobalBundle.localUser.Devices = listDevices;

				DatabaseHelper.InsertOrUpdateDevice (Converter.ToDBContract (bluetooth), alternativeAddress);

				// The listener is told only when the database now returns a non-empty MAC address.
				var macAddress = DatabaseHelper.GetDeviceMacAddress ();
				if (macAddress != null && macAddress.Length > 0) {
					if (callback != null)
						callback.SetValuesForBand (alternativeAddress, systemId);
				}
			}
		}

		/// <summary>
		/// Reads the static fields that the Yes handler set just before calling this.
		/// </summary>
		public static void moveToReplaceBandActivity ()
		{
			var intent = new Intent (mActivity, typeof(ReplaceBandActivity));
			intent.PutExtra ("deviceCodeString", deviceCodeString);
			intent.PutExtra ("bluetoothAddressString", bluetoothAddressString);
			mActivity.StartActivity (intent);
		}
	}
}
