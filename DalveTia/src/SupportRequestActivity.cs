/*
 * Collects a support request (device code, Bluetooth address, email, subject and message) and
 * sends it through the service handler. The device code is prefilled from the first stored
 * pedometer device, or filled along with the address by a Bluetooth scan. The scan button starts a
 * PivotalTrackerIdentifier and a one-second timer, and FoundDevice sets a connected flag that the
 * timer reads to stop itself. Each scan attempt gets 20 ticks, with two retries before giving up.
 * Sending runs on a background task that validates the fields, calls the service and shows any
 * error in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Obbetec.Android.Ble;
using AndroidHUD;
using DalveTia.Activities;
using Android.Util;
using Android.Provider;
using Android.Gms.Analytics;

namespace DalveTia
{
	[Activity(Label = "SupportRequestActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class SupportRequestActivity : BaseActivity
	{
		private EditText emailField;
		private EditText requestField;
		private EditText deviceCodeField;
		private EditText bluetoothAddressField;
		private Spinner requestSubjectSpinner;
		private Button scanButton;
		private PivotalTrackerIdentifier pivotalTrackerIdentifier;
		/// <summary>
		/// Seconds elapsed in the current scan attempt; OnTimedEvent increments it and resets it on
		/// each retry.
		/// </summary>
		private int pivotalTrackerTimeCount;
		/// <summary>
		/// Set by FoundDevice and read on the timer thread to end the timer.
		/// </summary>
		private bool isPivotalTrackerConnected;
		/// <summary>
		/// Ticks of 1000 ms after which a scan attempt times out, so 20 seconds.
		/// </summary>
		private const int timeOut = 20;
		private System.Timers.Timer timer;
		private int retryCount;
		/// <summary>
		/// Subject code sent with the request; it stays 0 until the spinner picks a subject listed
		/// in the dictionary.
		/// </summary>
		private int requestType;
		private const int REQUEST_ENABLE_BT = 2;
		/// <summary>
		/// Maps spinner subject text to a request type code; a subject that is not listed leaves
		/// requestType unchanged.
		/// </summary>
		private Dictionary<string, int> REQUEST_SUPPORT_DICT = new Dictionary<string, int> () {
			{ "Other",4},
			{ "Forgot registered email",5}
		};

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.SupportRequest);
			AndHUD.Shared.Dismiss();
			ActionBar.SetCustomView(Resource.Layout.AbsCustomBar);
			ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			FindViewById<TextView>(Resource.Id.AbsFragmentName).Text = "Support Request";
			deviceCodeField = (EditText)FindViewById(Resource.Id.supoortDeviceCode);
			bluetoothAddressField = (EditText)FindViewById(Resource.Id.supoortBluetoothAddress);
			emailField = (EditText)FindViewById(Resource.Id.supoortEmail);
			requestField = (EditText)FindViewById(Resource.Id.supoortMessage);
			scanButton = (Button)FindViewById(Resource.Id.scanForDeviceCodeSupportReq);
			requestSubjectSpinner = (Spinner)FindViewById(Resource.Id.supoortSubject);
			scanButton.Click += OnScanButtonClick;
			requestSubjectSpinner.ItemSelected += spinner_ItemSelected;
			var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.request_subjects_array, Android.Resource.Layout.SimpleSpinnerItem);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			requestSubjectSpinner.Adapter = adapter;
			requestSubjectSpinner.SetSelection(0, true);

			// Prefills the device code from the first stored pedometer device, if there is one;
			// the Bluetooth address stays empty until a scan fills it.
			List<DbDevice> devices = DatabaseHelper.GetPedometerDevices();
			if (null != devices && devices.Count > 0)
			{
				//fetching band Info from db
				DbDevice device = devices.FirstOrDefault();
				if (device != null)
				{
					deviceCodeField.Text = device.DeviceCode;
				}
			}
			Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
			GoogleAnalyticsHelper.SendAppView (this);
		}

		void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{

			// Keys on the selected item's text, so "Forgot registered email" sets requestType to 5
			// and any other unlisted text keeps the previous value.
			if (REQUEST_SUPPORT_DICT.ContainsKey (((Spinner)sender).SelectedItem.ToString ())) {
				requestType = REQUEST_SUPPORT_DICT [((Spinner)sender).SelectedItem.ToString ()];
			}
		}

		#region Activity

		protected override void OnPause()
		{
			base.OnPause();
			// Stops and releases any scan in progress when the screen leaves the foreground, and
			// hides the scanning overlay.
			if (pivotalTrackerIdentifier != null)
			{
				pivotalTrackerIdentifier.StopScanning();
				pivotalTrackerIdentifier.Close();
				pivotalTrackerIdentifier = null;
				AndHUD.Shared.Dismiss();
			}
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		#endregion

		#region Create and Event management for menu

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.calendar_menu, menu);
			return true;
		}

		#endregion


		#region handle pivotal tracker
		private void handelPivotalTracker()
		{
			// Disposes any earlier timer and resets the count, the connected flag and the retries
			// so that each scan starts from zero.
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
			pivotalTrackerTimeCount = 0;
			isPivotalTrackerConnected = false;
			timer = new System.Timers.Timer();

			timer.Interval = 1000;

			timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
			timer.Enabled = true;
			retryCount = 0;
		}

		/// <summary>
		/// Runs on a timer thread once a second, which is why toasts and the overlay go through
		/// RunOnUiThread.
		/// </summary>
		private void OnTimedEvent(object sender, System.Timers.ElapsedEventArgs e)
		{
			pivotalTrackerTimeCount++;
			// Once FoundDevice has set the flag, the next tick disposes the timer and clears the
			// counters.
			if (isPivotalTrackerConnected)
			{
				retryCount = 0;
				timer.Dispose();
				timer = null;
				pivotalTrackerTimeCount = 0;
			}
			else
			{
				if (pivotalTrackerTimeCount >= timeOut)
				{
					Console.WriteLine("timed out ");
					AndHUD.Shared.Dismiss();

					if (pivotalTrackerIdentifier != null)
					{

						Console.WriteLine(" close pivotalTrackerIdentifier");

						// Trace: the timeouts at 20 and 40 seconds raise retryCount to 1 and then
						// 2, reset the count and show the hint again while scanning continues; the
						// one at 60 seconds stops and closes the identifier and reports failure.
						if (retryCount < 2)
						{
							retryCount++;
							pivotalTrackerTimeCount = 0;
							RunOnUiThread(() =>
								{
									Toast.MakeText(this, "No band found! Please check if your band is turned ON by pushing on the button in the band.", ToastLength.Long).Show();
									AndHUD.Shared.Show(this, "Scanning for device", -1, MaskType.Clear);
								});
						}
						else
						{
							retryCount = 0;
							timer.Dispose();
							timer = null;
							try
							{
								pivotalTrackerIdentifier.StopScanning();
								pivotalTrackerIdentifier.Close();
								pivotalTrackerIdentifier = null;
							}
							catch (Exception e1)
							{
								Console.WriteLine(e1.ToString());
							}
							RunOnUiThread(() =>
								{
									Toast.MakeText(this, "No band found. Please try again.", ToastLength.Long).Show();
								});
						}
					}


				}
			}

			Console.WriteLine("OnTimedEvent " + pivotalTrackerTimeCount.ToString());
		}
		#endregion

		void OnScanButtonClick(object sender, EventArgs e)
		{
			BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			if (bluetoothAdapter == null)
			{
				Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
			}
			else
			{
				// When Bluetooth is off, this branch only asks the user to enable it and starts no
				// scan, so the user must tap again.
				if (!bluetoothAdapter.IsEnabled)
				{
					Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);

					StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
				}
				else
				{
					TrackerIdentifierCallbackMain trackerIdentifierCallbackMain = new TrackerIdentifierCallbackMain(this);
					try
					{
						pivotalTrackerIdentifier = new PivotalTrackerIdentifier(this, trackerIdentifierCallbackMain, null);
						// The timer, overlay and scan start only if Initialize returns true; a
						// false result or any exception shows an error toast instead.
						if (pivotalTrackerIdentifier.Initialize() == true)
						{
							handelPivotalTracker();
							AndHUD.Shared.Show(this, "Scanning for device", -1, MaskType.Clear);
							RunOnUiThread(() =>
								{
									pivotalTrackerIdentifier.StartScanning();
								});

						}
						else
						{
							RunOnUiThread(() =>
								{
									Toast.MakeText(this, "Unexpected error! Please try again.", ToastLength.Long).Show();
								});
						}
					}
					catch (Exception)
					{
						RunOnUiThread(() =>
							{
								Toast.MakeText(this, "Unexpected error! Please make sure your bluetood is turning on and try again.", ToastLength.Long).Show();
							});
					}
				}
			}
		}

		public void FoundDevice(string alternativeAddress, string systemId)
		{
			// The flag is set before anything else so that the next timer tick stops the timer
			// even if closing the identifier throws.
			isPivotalTrackerConnected = true;
			if (pivotalTrackerIdentifier != null)
			{
				try
				{
					pivotalTrackerIdentifier.StopScanning();
					pivotalTrackerIdentifier.Close();
					pivotalTrackerIdentifier = null;
				}
				catch (Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			}

			// Both values null means no device was read; if only one is null, the fields are still
			// filled, one of them with null.
			if (alternativeAddress == null && systemId == null)
			{
				RunOnUiThread(() =>
					{
						AndHUD.Shared.Dismiss();
						Toast.MakeText(this, UserDefaultsHelper.COULD_NOT_CONNECT_TO_DEVICE, ToastLength.Long).Show();
					});
			}
			else
			{
				RunOnUiThread(() =>
					{
						deviceCodeField.Text = systemId;
						bluetoothAddressField.Text = alternativeAddress;
						AndHUD.Shared.Dismiss();
					});
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The done item sends the request; any other item, including the up button, closes the
			// screen.
			if (item.ItemId == Resource.Id.actionbar_done)
			{
				SaveButtonClickEvent();
			}
			else
			{
				Finish();
			}

			return true;
		}
		//check if the user has entered valid email and device code
		private bool IsValidEntry()
		{
			// Signals failure by throwing a message meant for the user rather than by returning
			// false. Checks run in order (device code, empty email, email format), and only the
			// first failure is shown. The format check uses trimmed text, but the emptiness check
			// does not.
			if (deviceCodeField.Text == string.Empty)
			{
				throw new Exception("Please enter Device code and Bluetooth address by tapping on 'Scan for device code' button!");
			}
			if (emailField.Text == string.Empty)
			{
				throw new Exception("Please enter your e-mail address!");
			}
			if (!UserDefaultsHelper.IsEmailAddress(emailField.Text.Trim()))
			{
				throw new Exception("Please enter a valid e-mail address!");
			}
			return true;
		}

		private void SaveButtonClickEvent()
		{
			// Runs on a background task so that the service call does not block the UI thread.
			Task.Factory.StartNew(() =>
				{
					try
					{
						if (IsValidEntry())
						{
							AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
							// Only the message text goes through HelperMethods.encode, and the
							// other fields go as entered. A false result is turned into an
							// exception so that validation and service failures share one catch.
							bool retVal = GalriVel.ServiceHandler.Instance.SupportRequest(deviceCodeField.Text, bluetoothAddressField.Text, emailField.Text, requestType, HelperMethods.encode(requestField.Text));
							if (!retVal)
							{
								throw new Exception("Service error, please try again.");
							}
							AndHUD.Shared.Dismiss();
							RunOnUiThread(() =>
								{
									Toast.MakeText(this, "Your request has been sent!", ToastLength.Long).Show();
								});
							Finish();
						}
					}
					catch (Exception e)
					{
						// Any failure shows its exception message in an alert and dismisses the
						// overlay; the activity stays open so the user can correct the entry and
						// retry.
						RunOnUiThread(() =>
							{
								AlertDialog.Builder alert = new AlertDialog.Builder(this);
								alert.SetTitle("Unable to send data");
								alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
								alert.SetMessage(e.Message);
								alert.SetPositiveButton("OK", (ss, ee) =>
									{
									});
								AndHUD.Shared.Dismiss();
								alert.Show();
							});

					}
				});
		}
	}
}
