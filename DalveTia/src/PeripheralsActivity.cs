/*
 * Runs the band-pairing step of registration. It makes sure Bluetooth is on, starts a background
 * search through the shared BluetoothHelper manager, and asks the user to confirm each newly found
 * band in a dialog. Yes stores the band's ids on the manager, resets its time with the saved
 * settings and units, records the band in GlobalBundle.newUser and opens CreateProfileActivity
 * with the address. No resumes the search after a second, and Cancel stops it. Empty results and
 * timeouts count restarts in UserDefaultsHelper. When the limit is reached, Bluetooth is switched
 * off, and the nested receiver switches it back on when the adapter reports Off.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Gms.Analytics;
using DalveTia.Activities;
using Android.Bluetooth;
using System.Threading.Tasks;
using GalriVel;
using Android.Net;
using AndroidHUD;

namespace DalveTia
{
	[Activity (Label = "PeripheralsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class PeripheralsActivity : BaseActivity
	{
		/// <summary>
		/// Request code for the system prompt that asks the user to enable Bluetooth.
		/// </summary>
		const int RequestEnableBt = 2;
		/// <summary>
		/// System id of the band last offered in the dialog. FoundDevice skips ids equal to it, so
		/// repeated reports of one band open only one dialog, and clearing it lets the same band be
		/// offered again.
		/// </summary>
		string _deviceCode;
		Handler _mHandler;
		/// <summary>
		/// Once true, OnResume stops restarting the scan.
		/// </summary>
		bool _isFoundDevice;
		int _restartBluetoothCount;
		/// <summary>
		/// Marks that this activity turned Bluetooth off itself, so the receiver re-enables it only
		/// in that case and not after the user turns it off.
		/// </summary>
		bool _isAutoTurnOffBluetooth = false;

		BluetoothStatusChange _bluetoothStatusChangeReceiver;
		private string _address;
		private bool _canUseBluetooth = true;

		/// <summary>
		/// Works as a restart rather than a plain disable. If the adapter is on, it is turned off
		/// and flagged, and the Off broadcast then turns it back on. If it is already off, it is
		/// simply enabled.
		/// </summary>
		public void DisableBluetooth()
		{
			if (BluetoothAdapter.DefaultAdapter.IsEnabled) 
			{
				try {
					BluetoothAdapter.DefaultAdapter.Disable();
					_canUseBluetooth = false;
					_isAutoTurnOffBluetooth = true;

				} catch (Exception ex) {
					Console.WriteLine (ex.ToString ());
				}				
			} else {
				try {
					BluetoothAdapter.DefaultAdapter.Enable();
				} catch (Exception ex) {
					Console.WriteLine (ex.ToString ());
				}
			}
		}

		public void EnableBluetooth()
		{
			try {
				if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
				{
					BluetoothAdapter.DefaultAdapter.Enable();
				}
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Peripherals);

			ActionBar.SetCustomView(Resource.Layout.CustomBarLayout);
			ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			var peripheralText = FindViewById<TextView>(Resource.Id.peripheralHeaderTextView);
			peripheralText.Text = "Looking for Band";
			var dontHaveDeviceTextView = FindViewById<TextView>(Resource.Id.donthavedeviceTextView);
			dontHaveDeviceTextView.Click += OnDontHaveDeviceClick;

			// The receiver is given this activity so its broadcast handler can read and clear the
			// auto-off flag and call EnableBluetooth.
			_bluetoothStatusChangeReceiver = new BluetoothStatusChange () { Activity = this };
			InitBluetoothBroadcastReceiver ();

			GoogleAnalyticsHelper.SendAppView (this);
		}

		private void InitBluetoothBroadcastReceiver()
		{
			IntentFilter filter = new IntentFilter();
			filter.AddAction(BluetoothAdapter.ActionStateChanged);
			this.RegisterReceiver(_bluetoothStatusChangeReceiver, filter);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.Main, menu);
			return true;
		}

		protected override void OnStart()
		{
			base.OnStart();
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop()
		{
			base.OnStop();
			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		/// <summary>
		/// Any exception from unregistering, such as a receiver that is no longer registered, is
		/// written to the console and not rethrown.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			try{
				if (_bluetoothStatusChangeReceiver != null){
					this.UnregisterReceiver(_bluetoothStatusChangeReceiver);
				}

			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}
		}

		protected override void OnPause()
		{
			base.OnPause ();
			AndHUD.Shared.Dismiss ();
		}

		/// <summary>
		/// Stops any search still running before deciding to scan again. The scan restarts only
		/// while no band has been accepted.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();

			if (BluetoothHelper.GlobalBandBluetoothManager != null) {
				try{
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
				}catch(Exception ex){
					Console.WriteLine(ex.ToString());					
				}
			}

			if (_isFoundDevice == false) {
				RunOnUiThread (InitializeComponents);
			}
		}

		/// <summary>
		/// Three cases: with no adapter the activity ends, with Bluetooth off the system enable
		/// prompt is shown, and otherwise the scan starts at once.
		/// </summary>
		private void InitializeComponents()
		{
			var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			if (bluetoothAdapter == null) 
			{
				// Device does not support Bluetooth
				Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
				Finish();
			} else
			{
				if (!bluetoothAdapter.IsEnabled) {
					var enableBtIntent =new Intent (BluetoothAdapter.ActionRequestEnable);
					StartActivityForResult (enableBtIntent, RequestEnableBt);
				} else {
					ScanningProcess();
				}
			}
		}

		/// <summary>
		/// The search runs on a worker thread, so its callback also runs off the UI thread, and the
		/// UI work in the callbacks is posted through RunOnUiThread.
		/// </summary>
		private void ScanningProcess()
		{
			AndHUD.Shared.Show (this, "Scanning for device");
			Task.Factory.StartNew(() => {
				BluetoothHelper.GlobalBandBluetoothManager.SearchAndKeepConnection(
					new List<string> (), SearchAndKeepConectionResult, Pivotal.Core.BluetoothConstant.DeviceType.PivotalExtraBand);	
			});
		}

		/// <summary>
		/// Only Found and Timeout are acted on; any other status is ignored. Found passes
		/// BluetoothId as the address and DeviceId as the system id.
		/// </summary>
		private void SearchAndKeepConectionResult(Pivotal.Core.BluetoothResponse response)
		{
			if (response.StatusCode.Equals (Pivotal.Core.BluetoothConstant.BluetoothStatus.Found)) {
				FoundDevice (response.BluetoothId, response.DeviceId);

			} else if (response.StatusCode.Equals (Pivotal.Core.BluetoothConstant.BluetoothStatus.Timeout)) {
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
				});
			}
		}

		public void SystemIdFoundEvent(string alternativeAddress, string systemId)
		{
			
		}

		public void FoundDevice(string alternativeAddress, string systemId)
		{
			// An empty system id counts as a failed search, the same as a timeout.
			if (string.IsNullOrEmpty (systemId)) {
				RunOnUiThread (() => {

					Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
					AndHUD.Shared.Dismiss ();

					if (BluetoothHelper.GlobalBandBluetoothManager != null) {
						BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
						_deviceCode = string.Empty;
					}
				});

				// The restart count is stored across launches. If the limit were 3, three failures
				// would store 1, 2 and 3, and the fourth would reset the count to 0 and restart
				// Bluetooth.
				_restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();
				if (_restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT) {
					_restartBluetoothCount++;
					UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (_restartBluetoothCount);
				} else {
					_restartBluetoothCount = 0;
					UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (_restartBluetoothCount);			
					DisableBluetooth ();
				}			
			} else {

				// While the search keeps reporting the band already shown, no second dialog opens.
				if (systemId != _deviceCode) {
					_deviceCode = systemId;

					RunOnUiThread (() => {
						_isFoundDevice = true;
						AndHUD.Shared.Dismiss ();
						_address = alternativeAddress;

						var alert = new AlertDialog.Builder (this);
						alert.SetTitle ("Band Verification");
						alert.SetIcon (Android.Resource.Drawable.IcMenuInfoDetails);
						alert.SetMessage ("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
						// The Yes action sits on the negative button. Its work runs on a worker
						// thread, and if setting up the band throws, the search is stopped instead
						// of moving on to the profile screen.
						alert.SetNegativeButton ("Yes", (ss, ee) => {
							_deviceCode = systemId;
							_address = alternativeAddress;
							if (BluetoothHelper.GlobalBandBluetoothManager != null) {
								Task.Factory.StartNew (() => {
									try {
										BluetoothHelper.GlobalBandBluetoothManager.BluetoothId = _address;
										BluetoothHelper.GlobalBandBluetoothManager.DeviceId = _deviceCode;
										BluetoothHelper.GlobalBandBluetoothManager.StopKeepConnectionAndResetTime (
											UserDefaultsHelper.GetSettingsArray (false), UserDefaultsHelper.GetUnitsArray (this));
										HandlingAfterCorrectBandDeviceFound ();

									} catch (Exception ex) {
										Console.WriteLine (ex.ToString ());
										BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
									}
								});
							}
						});
						// After one second, ContinueFindBand clears _deviceCode so the rejected
						// band can be offered again, then resumes the search. _isFoundDevice stays
						// true from when the dialog opened.
						alert.SetNeutralButton ("NO", (ss, ee) => {							
							_mHandler = new Handler ();
							_mHandler.PostDelayed (ContinueFindBand, 1000);

							AndHUD.Shared.Show (this, "Scanning for device");
						});

						// Cancel clears the chosen band and stops the search but leaves this
						// screen open.
						alert.SetPositiveButton ("Cancel", (ss, ee) => {
							_deviceCode = string.Empty;
							_address = string.Empty;
							if (BluetoothHelper.GlobalBandBluetoothManager != null) {
								BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
							}
						});

						alert.Show ();
					});
				}
			}
		}

		private void ContinueFindBand(){

			_deviceCode = string.Empty;
			BluetoothHelper.GlobalBandBluetoothManager.ResumeSearchAndKeepConnection ();
		}

		/// <summary>
		/// Called from the worker thread in the Yes action. It resets the restart count to 0
		/// because pairing succeeded, then opens the profile screen with the band address as the
		/// extra.
		/// </summary>
		private void HandlingAfterCorrectBandDeviceFound()
		{
			var device = new Device () {
				DeviceId = 0,				
				DeviceCode = _deviceCode,
				DeviceTypeId = (int)DBEnums.DeviceType.Band
			};

			GlobalBundle.newUser = new User () {
				Devices = new List<Device> { device }
			};
			UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (0);			

			Intent intent = new Intent (this, typeof(CreateProfileActivity));
			intent.PutExtra ("_address", _address);
			this.StartActivity (intent);	
		}

		/// <summary>
		/// Both write callbacks mark the band as found, so OnResume will not scan again, and then
		/// stop the search.
		/// </summary>
		public void WriteFailed()
		{
			_isFoundDevice = true; 

			if (BluetoothHelper.GlobalBandBluetoothManager != null) {
				try{
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
				}catch(Exception ex){
					Console.WriteLine(ex.ToString());					
				}
			}
		}

		public void WriteDoneAction()
		{
			_isFoundDevice = true;

			if (BluetoothHelper.GlobalBandBluetoothManager != null) {
				try{
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
				}catch(Exception ex){
					Console.WriteLine(ex.ToString());					
				}
			}
		}

		/// <summary>
		/// Repeats the restart counting of FoundDevice's empty-id branch, but on the UI thread and
		/// inside a try block.
		/// </summary>
		public void ScanBandTimedOut()
		{
			RunOnUiThread (() => {

				Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();				
				AndHUD.Shared.Dismiss ();

				try{

					if (BluetoothHelper.GlobalBandBluetoothManager != null) {
						BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
					}

					_restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();
					if (_restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT) {
						_restartBluetoothCount++;
						UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (_restartBluetoothCount);
					} else {
						_restartBluetoothCount = 0;
						UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (_restartBluetoothCount);			
						DisableBluetooth ();
					}		

				}catch(Exception ex){
					Console.WriteLine(ex.ToString());
				}				
			});
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			Finish ();
			return true;
		}

		private void OnDontHaveDeviceClick(object sender, EventArgs e)
		{
			// With no network, an alert is shown and the page is not opened.
			if (!HelperMethods.IsNetworkConnectionOn (this, false))
			{
				RunOnUiThread(() => 
					{
						var alert = new AlertDialog.Builder(this);
						alert.SetTitle("No Internet connection");
						alert.SetIcon(Android.Resource.Drawable.IcMenuInfoDetails);
						alert.SetMessage("Please check your connection and try again");
						alert.SetPositiveButton("OK", (ss, ee) =>
							{
								return;
							});
						alert.Show();
					});
				return;
			}

			try {			
				var uri = Android.Net.Uri.Parse("http://www.obbetec.com");
				var intent = new Intent(Intent.ActionView, uri);
				StartActivity(intent);

			} catch (Exception ex) {
				RunOnUiThread(() => 
					{
						var alert = new AlertDialog.Builder(this);
						alert.SetTitle("Can not open url");
						alert.SetIcon(Android.Resource.Drawable.IcMenuInfoDetails);
						alert.SetMessage("Can not open url http://www.obbetec.com");
						alert.SetPositiveButton("OK", (ss, ee) =>
							{
								return;
							});
						alert.Show();
					});
				Console.WriteLine (ex.ToString ());
			}
		}

		/// <summary>
		/// Writes each byte as two lowercase hex digits, so {0x0A, 0xFF} gives "0aff". A null array
		/// returns null, and an empty array returns "".
		/// </summary>
		public static string ByteArrayToString(byte[] ba)
		{
			if (ba != null) {
				StringBuilder hex = new StringBuilder (ba.Length * 2);
				foreach (byte b in ba)
					hex.AppendFormat ("{0:x2}", b);
				return hex.ToString ();
			}

			return null;
		}

		/// <summary>
		/// Besides the registration in OnCreate, the attribute lets the system create this receiver
		/// itself. Such an instance has no Activity set.
		/// </summary>
		[BroadcastReceiver(Enabled = true), IntentFilter(new string[] { Intent.ActionBootCompleted })]
		public class BluetoothStatusChange : BroadcastReceiver
		{
			public PeripheralsActivity Activity;

			public BluetoothStatusChange()
			{
			}

			public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
			{
				if (intent.Action == BluetoothAdapter.ActionStateChanged)
				{
					// If the extra is missing, -1 is cast to State, which matches neither On nor
					// Off, so nothing happens.
					var btState = intent.GetIntExtra (BluetoothAdapter.ExtraState, -1);
					var state = (State)btState;
					if (state == State.On) {
						if(Activity != null){
							Activity._canUseBluetooth = true;
						}						
					} 
					else if (state == State.Off) {
						// Re-enables Bluetooth only after an off switch made by DisableBluetooth,
						// and clears the flag so a later off switch by the user is left alone.
						if(Activity._isAutoTurnOffBluetooth)
						{
							Activity.EnableBluetooth();
							Activity ._isAutoTurnOffBluetooth = false;
						}
					}
				}
			}
		}
	}
}
