/*
 * Screen for replacing the user's band. The device code and Bluetooth address come prefilled from
 * intent extras and can also come from a BLE scan. Scanning runs through a
 * PivotalTrackerIdentifier, and a one-second timer gives up after three 20-second windows.
 * Discovered bands reach FoundDevice, which asks the user to confirm each one and skips any
 * already rejected. Confirming runs on a background task: it validates the fields, calls the
 * replace-band service, rewrites the user's device list and local database and clears life-tracker
 * data. Results come back on the UI thread as dialogs that close the screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Collections.Generic;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;

using GalriVel;

using Android.Gms.Analytics;
using Com.Obbetec.Android.Ble;
using DalveTia.Activities;

namespace DalveTia
{
    [Activity(Label = "ReplaceBandActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ReplaceBandActivity : BaseActivity
    {
        EditText emailField;
        EditText deviceCodeField;
        EditText bluetoothAddressField;
        Button scanButton;
        Button confirmReplaceButton;
        /// <summary>
        /// Created lazily by ScanningDevice and set to null by OnPause and by the rejection path. A
        /// null value means the next scan builds and initialises a new one.
        /// </summary>
        PivotalTrackerIdentifier pivotalTrackerIdentifier;
        /// <summary>
        /// Seconds elapsed in the current scan window; the timer ticks once per second and compares
        /// this to timeOut.
        /// </summary>
        private int pivotalTrackerTimeCount;
        /// <summary>
        /// Set by FoundDevice; the next timer tick then stops the timer instead of counting toward
        /// the timeout.
        /// </summary>
        private bool isPivotalTrackerConnected = false;
        /// <summary>
        /// Counted in timer ticks, so with the one-second interval one scan window lasts about 20
        /// seconds.
        /// </summary>
        private const int timeOut = 20;
        private System.Timers.Timer timer;
        /// <summary>
        /// System ids the user answered "NO" to; FoundDevice skips these and rescans, and both
        /// other dialog answers clear the list.
        /// </summary>
        List<String> listOfWrongDevices = new List<String>();
        /// <summary>
        /// Number of expired scan windows already retried; at 2, the next timeout gives up.
        /// </summary>
        int retryCount = 0;
        int requestType = 0;
        private const int REQUEST_ENABLE_BT = 2;
        private ProgressDialog progressDialog;

        public ReplaceBandActivity()
        {
        }

        /// <summary>
        /// The scan button is hidden at the end of setup, so the code and address normally come
        /// from the intent extras "deviceCodeString" and "bluetoothAddressString", with empty text
        /// when an extra is missing.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.BandSyncLayout);
            AndroidHUD.AndHUD.Shared.Dismiss();
            ActionBar.SetCustomView(Resource.Layout.BackActionBar);
            ActionBar.SetDisplayOptions(Android.App.ActionBarDisplayOptions.ShowCustom, Android.App.ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            var titleTextView = FindViewById<TextView>(Resource.Id.actionbar_title);
            titleTextView.Text="Replace Band";

            deviceCodeField = FindViewById<EditText>(Resource.Id.editTxtDeviceCode);
            bluetoothAddressField = FindViewById<EditText>(Resource.Id.editTxtBluetoothAddress);
            emailField = FindViewById<EditText>(Resource.Id.editTxtEmail);

            scanButton = FindViewById<Button>(Resource.Id.buttonScanForBands);
            scanButton.Click += OnScanButtonClick;

            confirmReplaceButton = FindViewById<Button>(Resource.Id.btnConfirmReplace);
            confirmReplaceButton.Click += OnConfirmReplaceButtonClick;

            DBUser currentUser = DatabaseHelper.GetCurrentUser();
            // Only the email falls back to empty here, so the null-coalescing guards against a
            // missing email and not a missing user.
            emailField.Text = currentUser.Email??string.Empty;
            deviceCodeField.Text = this.Intent.GetStringExtra("deviceCodeString")??string.Empty ;
            bluetoothAddressField.Text= this.Intent.GetStringExtra("bluetoothAddressString")??string.Empty;

            scanButton.Visibility = ViewStates.Gone;

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            GoogleAnalyticsHelper.SendAppView (this);
        }

        /// <summary>
        /// Tears down any active scan so that no Bluetooth work continues off screen; resuming
        /// needs a new ScanningDevice call to create a fresh identifier.
        /// </summary>
        protected override void OnPause ()
        {
            base.OnPause ();
            if (pivotalTrackerIdentifier != null) {
                pivotalTrackerIdentifier.StopScanning ();
                pivotalTrackerIdentifier.Close ();
                pivotalTrackerIdentifier = null;

                //UI
                AndroidHUD.AndHUD.Shared.Dismiss();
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

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.blank_menu, menu);
            return true;
        }

        /// <summary>
        /// Starts a new scan window and disposes any earlier timer first, so only one timer ever
        /// feeds OnTimedEvent. All counters are reset here.
        /// </summary>
        void handelPivotalTracker(){
            if (timer != null) {
                timer.Dispose();
                timer = null;
            }
            pivotalTrackerTimeCount = 0;
            isPivotalTrackerConnected = false;
            timer = new System.Timers.Timer();
            timer.Interval = (double)(1 * 1000);
            timer.Elapsed += OnTimedEvent;
            timer.Enabled = true;
            retryCount = 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread (System.Timers.Timer raises Elapsed there), so any UI work
        /// goes through RunOnUiThread. Trace: at tick 20 with retryCount 0, it retries, sets the
        /// count to 1 and restarts counting. The same happens at the next 20 with the count going
        /// to 2. At the third 20 it stops the timer and shuts the identifier down, so there are
        /// about 60 seconds in all.
        /// </summary>
        private void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            pivotalTrackerTimeCount++;
            if (isPivotalTrackerConnected) {
                retryCount = 0;
                timer.Dispose();
                timer = null;
                pivotalTrackerTimeCount = 0;
            } else if (pivotalTrackerTimeCount >= timeOut) {
                System.Console.WriteLine("timed out ");
                //UI
                AndroidHUD.AndHUD.Shared.Dismiss();

                if (pivotalTrackerIdentifier != null) {
                    System.Console.WriteLine(" close pivotalTrackerIdentifier");
                    // A retry only resets the count and shows the message and scanning HUD again;
                    // it does not call StartScanning again.
                    if (retryCount < 2) {
                        retryCount++;
                        pivotalTrackerTimeCount = 0;
                        RunOnUiThread (() => {
                            Android.Widget.Toast.MakeText (this, "No band found! Please check if your band is turned ON by pushing on the button in the band.", ToastLength.Long).Show ();

                            AndroidHUD.AndHUD.Shared.Show(this, UserDefaultsHelper.SCANNING_FOR_DEVICE,-1, AndroidHUD.MaskType.Clear);
                        });
                    } else {
                        retryCount=0;
                        timer.Dispose();
                        timer = null;
                        // Teardown errors are only logged so that the "try again" toast is still
                        // shown.
                        try
                        {
                            pivotalTrackerIdentifier.StopScanning();
                            pivotalTrackerIdentifier.Disconnect();
                            pivotalTrackerIdentifier.Close();
                        }catch(Exception ee){
                            System.Console.WriteLine(ee.ToString());
                        }
                        RunOnUiThread (() => {
                            Android.Widget.Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
                        });
                    }
                } else {
                    // No identifier remains (for example after OnPause), so the timer is simply
                    // stopped without a message.
                    retryCount = 0;
                    if (timer != null) {
                        timer.Dispose();
                        timer = null;
                    }
                    pivotalTrackerTimeCount = 0;
                }

            }
            System.Console.WriteLine ("OnTimedEvent "+ pivotalTrackerTimeCount.ToString());
        }

        /// <summary>
        /// When Bluetooth is off, this only asks the system to enable it, with request code
        /// REQUEST_ENABLE_BT; scanning does not start from this click in that case.
        /// </summary>
        private void OnScanButtonClick(object sender, EventArgs e)
        {
            var mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            // Device doesn't support Bluetooth
            if (mBluetoothAdapter == null) {
                Android.Widget.Toast.MakeText (this, "Bluetooth is not available", ToastLength.Long).Show ();
            
                return;
            }
            if (!mBluetoothAdapter.IsEnabled) {
                var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            } else {
                ScanningDevice();
            }
        }

        /// <summary>
        /// Two paths: with no identifier, it creates one with a callback bound to this activity,
        /// and scans only if Initialize succeeds. An existing identifier is reused, and only the
        /// timer and HUD are restarted. Any exception ends in a generic Bluetooth toast.
        /// </summary>
        void ScanningDevice()
        {
            try
            {
                // New version
                if (pivotalTrackerIdentifier == null)
                {
                    var callback = new TrackerIdentifierCallbackMain(this);
                    this.pivotalTrackerIdentifier = new PivotalTrackerIdentifier(this, callback, null);
                    if (pivotalTrackerIdentifier.Initialize())
                    {
                            // The timeout window starts before scanning begins, so a hang inside
                            // StartScanning still times out.
                            handelPivotalTracker();
                            // Keeps the band connected after discovery; each dialog branch in
                            // FoundDevice then disconnects it explicitly.
                            pivotalTrackerIdentifier.SetAutoDisconnect(false);

                        //UI
                        AndroidHUD.AndHUD.Shared.Show(this, UserDefaultsHelper.SCANNING_FOR_DEVICE,-1, AndroidHUD.MaskType.Clear);

                        RunOnUiThread(() =>
                        {
                            pivotalTrackerIdentifier.StartScanning();
                        });
                    }
                    else
                    {
                        // Not Initialize BluetoothAdapter
                        RunOnUiThread(() =>
                        {
                            Android.Widget.Toast.MakeText(this, "Unexpected error! Please try again.", ToastLength.Long).Show();
                        });
                    }
                }
                else
                {
                    handelPivotalTracker();

                    //UI
                    AndroidHUD.AndHUD.Shared.Show(this, UserDefaultsHelper.SCANNING_FOR_DEVICE,-1, AndroidHUD.MaskType.Clear);

                    RunOnUiThread(() =>
                    {
                        pivotalTrackerIdentifier.StartScanning();
                    });
                }

            }catch(Exception){

                RunOnUiThread(() =>
                    {
                        Android.Widget.Toast.MakeText(this, "Unexpected error! Please make sure your bluetood is turning on and try again.", ToastLength.Long).Show();
                    });
            }
           
        }

        /// <summary>
        /// Callback entry for a discovered band. A system id already in listOfWrongDevices sends
        /// the code down the else branch, which closes the identifier and starts a new scan. A new
        /// id stops the timer and the scan. If both arguments are null, it reports a failed
        /// connection; otherwise it shows the confirmation dialog.
        /// </summary>
        public void FoundDevice (string alternativeAddress, string systemId)
        {
            if (!listOfWrongDevices.Contains (systemId)) {
                isPivotalTrackerConnected=true;
                if (timer != null) {
                    timer.Dispose ();
                }

                if (pivotalTrackerIdentifier != null) {
                    try
                    {
                        pivotalTrackerIdentifier.StopScanning ();
                    }catch(Exception ee){
                        System.Console.WriteLine(ee.ToString());
                    }
                }

                // Both values null means the identifier did not get the band's details, so there
                // is nothing to fill in.
                if (alternativeAddress == null && systemId==null) {
                    RunOnUiThread (() => {
                        
                        //UI
                        AndroidHUD.AndHUD.Shared.Dismiss();

                        Android.Widget.Toast.MakeText (this, UserDefaultsHelper.COULD_NOT_CONNECT_TO_DEVICE, ToastLength.Long).Show ();
                    });
                    return;
                }


                RunOnUiThread (() => {
                    
                    //UI
                    AndroidHUD.AndHUD.Shared.Dismiss();

                    deviceCodeField.Text = systemId;
                    bluetoothAddressField.Text = alternativeAddress;

                    AlertDialog.Builder ad = new AlertDialog.Builder (this);
                    ad.SetTitle ("Replace band");
                    ad.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                    ad.SetMessage ("Please checking your new band if it has bluetooth connection. Does it have bluetooth connection?");
                    // The labels don't follow the button roles: "Yes" sits on the negative button,
                    // "NO" on the neutral one and "Cancel" on the positive one. Only "Yes" keeps
                    // the filled-in code and address.
                    ad.SetNegativeButton ("Yes", delegate {
                        deviceCodeField.Text = systemId;
                        bluetoothAddressField.Text = alternativeAddress;
                        if (pivotalTrackerIdentifier != null) {
                            pivotalTrackerIdentifier.Disconnect ();
                            pivotalTrackerIdentifier.Close();
                        }
                        listOfWrongDevices.Clear();
                    });
                    // Clears the fields, remembers this band as wrong and rescans with a brand-new
                    // identifier. The identifier is set to null so that ScanningDevice takes its
                    // creation path.
                    ad.SetNeutralButton ("NO", delegate {
                        deviceCodeField.Text = String.Empty;
                        bluetoothAddressField.Text = String.Empty;
                        if (pivotalTrackerIdentifier != null) {
                            pivotalTrackerIdentifier.Disconnect ();
                            pivotalTrackerIdentifier.Close();
                            pivotalTrackerIdentifier = null;
                        }
                        listOfWrongDevices.Add(systemId);
                        ScanningDevice();

                    });
                    ad.SetPositiveButton ("Cancel", delegate {
                        deviceCodeField.Text = String.Empty;
                        bluetoothAddressField.Text = String.Empty;
                        if (pivotalTrackerIdentifier != null) {
                            pivotalTrackerIdentifier.Disconnect ();
                            pivotalTrackerIdentifier.Close();
                        }
                        listOfWrongDevices.Clear();
                    });
                    ad.Show ();
                });
            } else {
                if (timer != null) {
                    timer.Dispose ();
                }

                if (pivotalTrackerIdentifier != null) {
                    try
                    {
                        pivotalTrackerIdentifier.StopScanning ();
                        pivotalTrackerIdentifier.Disconnect ();
                        pivotalTrackerIdentifier.Close();
                        // Setting this to null makes the following ScanningDevice call build a new
                        // identifier instead of reusing the closed one.
                        pivotalTrackerIdentifier = null;
                        ScanningDevice();
                    }catch(Exception ee){
                        System.Console.WriteLine(ee.ToString());
                    }
                }
            }

        }

        /// <summary>
        /// Every menu item, including the home-as-up arrow, just closes the screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            this.Finish();
            return true;
        }

        #region button event
        /// <summary>
        /// Never returns false: a bad entry throws, and the confirm handler's catch shows the
        /// exception message in a dialog. Only the device code and email are checked; the Bluetooth
        /// address may be empty.
        /// </summary>
        bool IsValidEntry()
        {
            if (deviceCodeField.Text == string.Empty)
            {
                throw new Exception("Device code and Bluetooth address should not empty. Please try again.");
            }
            if (emailField.Text == string.Empty)
            {
                throw new Exception("Please enter email!");
            }
 
            return true;
        }

        /// <summary>
        /// Checks the network on the UI thread first; the service call and database work then run
        /// on a background task, with every UI change posted back through RunOnUiThread.
        /// </summary>
        void OnConfirmReplaceButtonClick(object sender, EventArgs e)
        {
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread (() => {

                    AlertDialog.Builder ad = new AlertDialog.Builder (this);
                    ad.SetTitle ("No Internet connection");
                    ad.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                    ad.SetMessage ("Please turn on your connection and try again");

                    ad.SetPositiveButton ("OK", delegate {
                    });
                    ad.Show ();
                });
                return;
            }

            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (IsValidEntry ()) {

                            RunOnUiThread (() => {
                                progressDialog = new ProgressDialog(this);
                                progressDialog.SetProgressStyle (ProgressDialogStyle.Spinner);
                                progressDialog.SetCanceledOnTouchOutside(false);
                                progressDialog.SetMessage("Processing...");
                                progressDialog.SetCancelable(false);
                                progressDialog.Show();
                            });


                            // Sends only the session id and device code; the Bluetooth address is
                            // kept locally, as below.
                            bool isSuccess = GalriVel.ServiceHandler.Instance.ReplaceMyBand (GlobalBundle.session.SessionId, deviceCodeField.Text);
                            if (!isSuccess) {                                
                                RunOnUiThread (() => {
                                AlertDialog.Builder ad = new AlertDialog.Builder (this);
                                    ad.SetTitle ("Band Replacement");
                                    ad.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                                    ad.SetMessage ("Unexpected error! Please try again.");

                                    ad.SetPositiveButton ("OK", delegate {
                                        this.Finish();
                                    });

                                    ad.Show ();


                                    RunOnUiThread (() => {
                                        if (progressDialog != null) {
                                            progressDialog.Dismiss();
                                            progressDialog=null;
                                        }
                                    });

                                });


                            } else {
                                
                                // DeviceId 0 marks a device not yet known to the server; the new
                                // band is active.
                                var newDevice = new Device
                                {
                                    DeviceId = 0,
                                    DeviceCode = deviceCodeField.Text,
                                    bluetoothAddress = bluetoothAddressField.Text,
                                    DeviceTypeId = (int)DBEnums.DeviceType.Band, // BOLT
                                    IsActive = true
                                };

                                // Keeps only scales, so every other entry, including any earlier band, is
                                // replaced by the new one.
                                var listOfDevices = GlobalBundle.localUser.Devices.Where (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale).ToList ();

                                if (listOfDevices == null) {
                                    listOfDevices = new List<Device> ();
                                }
                                listOfDevices.Add (newDevice);
                                // The same list is put on localUser and, when present, on the
                                // login result's user, so both views of the user agree.
                                GlobalBundle.localUser.Devices = listOfDevices;
                                if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null) {
                                    GlobalBundle.loginReturn.User.Devices = listOfDevices;
                                }

                                DbDevice updatedDevice = Converter.ToDBContract (newDevice);
                                // Stores the band's Bluetooth address under its device code as the
                                // key.
                                UserDefaultsHelper.SetStringForKey (updatedDevice.DeviceCode, bluetoothAddressField.Text);
                                DatabaseHelper.InsertOrUpdateDevice (updatedDevice);

                                GlobalBundle.isFirstSync = false;

                                // Deletes all stored life-tracker records and settings, so data
                                // from the previous band can't mix with data from the new one.
                                DatabaseHelper.DeleteAllLifeTracker();
                                DatabaseHelper.DeleteAllLifeTrackerSettings();
                                // The network is checked again because the earlier check happened
                                // before the service call; offline, the profile refresh is
                                // skipped.
                                if (HelperMethods.IsNetworkConnectionOn(this, false))
                                {
                                    GetProfileData ();
                                }

                                RunOnUiThread (() => {
                                    AlertDialog.Builder ad = new AlertDialog.Builder (this);
                                    ad.SetTitle ("Band Replacement");
                                    ad.SetMessage ("Your Band is replaced successful!\n Wake-up alarm/Activity reminder should be reset after replacing band.");

                                    ad.SetPositiveButton ("OK", delegate {
                                        this.Finish();
                                    });

                                    ad.Show ();
                                });

                            }

                            // Runs after either outcome. In the failure branch the dialog has
                            // already been dismissed, and the null check makes this second
                            // dismissal harmless.
                            RunOnUiThread (() => {
                                if (progressDialog != null) {
                                    progressDialog.Dismiss();
                                    progressDialog=null;
                                }
                            });

                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached for validation errors and any service or database exception. The
                        // dialog shows the exception text, and unlike the other outcomes the
                        // screen stays open.
                        RunOnUiThread(() =>
                            {
                                AlertDialog.Builder ad = new AlertDialog.Builder(this);
                                ad.SetTitle("Unable to send data");
                                ad.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                ad.SetMessage(ex.Message);

                                ad.SetPositiveButton("OK", delegate
                                {
                                });
                                //UI
                                AndroidHUD.AndHUD.Shared.Dismiss();
                                if (progressDialog != null) {
                                    progressDialog.Dismiss();
                                    progressDialog=null;
                                }

                                ad.Show();
                                return;
                            });
                    }
                });
        }

        /// <summary>
        /// Runs on the calling background thread. A null result leaves GlobalBundle.localUser and
        /// the database unchanged.
        /// </summary>
        public void GetProfileData()
        {
            // A user with no id is requested with an empty id string.
            var globalProId = GlobalBundle.localUser.UserId.HasValue ? GlobalBundle.localUser.UserId.ToString() : string.Empty;
            var user =
                GalriVel.ServiceHandler.Instance.GetProfileData(GlobalBundle.session.SessionId, globalProId);
            if (user != null)
            {
                GlobalBundle.localUser = user;
                DBUser dbUser = Converter.ToDBContract(user);
                DatabaseHelper.InsertOrUpdateUser(dbUser);
            }

        }
        #endregion

    }
}
