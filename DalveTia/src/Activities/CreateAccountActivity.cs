/*
 * Runs a portrait-only Android screen where the user adds a Bluetooth scale or band during account
 * creation, then saves the confirmed devices and opens profile creation. A button tap starts a
 * search on a background task through the shared band Bluetooth manager, whose callbacks reach
 * ScanningResult and then FoundScaleDevice or FoundBandDevice, which ask the user to confirm in a
 * dialog. A Yes answer records a Device in listDevice; for a scale it also reads a weight into
 * GlobalBundle.localUser, and for a band it writes settings and units to it. UI changes go through
 * mHandler as ScaleStatus or BandStatus messages that HandleMessage turns into panel visibility.
 * deviceCode drops repeated reports, the isFound and isScanning flags steer Next and failure
 * handling, and a persisted retry counter powers Bluetooth off after repeated failures, which
 * BluetoothStatusChange then turns back on.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using Java.Util;
using Pivotal.Core;
using GalriVel;
using AndroidHUD;
using Android.Gms.Analytics;
using Android.Bluetooth;
using Enum = System.Enum;
using Exception = System.Exception;

namespace DalveTia.Activities
{
    /// <summary>
    /// Implements Handler.ICallback so the Handler built in OnCreate hands every message to
    /// HandleMessage on the main thread.
    /// </summary>
    [Activity(Label = "CreateAccountActivity", Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CreateAccountActivity : BaseActivity, Handler.ICallback
    {
        #region instance fields

        /// <summary>
        /// Message payload naming which scale panels to show; HandlerMessageForScaleStates makes
        /// each panel visible when its flag is true and invisible otherwise, so any flag left false
        /// hides its panel. It derives from Java.Lang.Object because it travels as Message.Obj.
        /// </summary>
        private class ScaleStatus : Java.Lang.Object
        {
            public bool ShowStandOnScaleState;
            public bool ShowSyncingScaleState;
            public bool ShowScaleNotAddState;
            public bool ShowScaleAddedState;
            public bool ShowRelativeLayoutOfScale;
        }

        /// <summary>
        /// Band message payload; only three of its flags are mapped to views by
        /// HandlerMessageForBandStates, so a status that sets only ShowRelativeLayoutOfBand hides
        /// every band panel.
        /// </summary>
        private class BandStatus : Java.Lang.Object
        {
            public bool ShowPressButtonOnBand;
            public bool ShowBandNotAddState;
            public bool ShowBandAddedState;
            public bool ShowRelativeLayoutOfBand;
        }

        /// <summary>
        /// The attributes register it for boot completion, but OnReceive acts only on adapter state
        /// changes, which reach it through the runtime registration in
        /// InitBluetoothBroadcastReceiver.
        /// </summary>
        [BroadcastReceiver(Enabled = true)]
        [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
        public class BluetoothStatusChange : BroadcastReceiver
        {
            // Set by OnCreate to the owning activity; the receiver writes that activity's private
            // Bluetooth flags directly.
            public CreateAccountActivity Activity;

            public override void OnReceive(Context context, Intent intent)
            {
                // Any other action, including boot completion, is ignored.
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    // -1 is the fallback when the extra is missing; it matches neither On nor Off,
                    // so such an intent changes nothing.
                    int extraState = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                    Android.Bluetooth.State adapterState = (Android.Bluetooth.State)extraState;

                    if (adapterState == Android.Bluetooth.State.On) // Bluetooth is turned on
                    {
                        if (Activity != null)
                        {
                            Activity.canUseBluetooth = true;
                        }
                    }
                    else if (adapterState == Android.Bluetooth.State.Off) // Bluetooth is turned off
                    {
                        // condition to check the Bluetooth was restarted.
                        if (Activity.isAutoTurnOffBluetooth)
                        {
                            // The off state came from DisableBluetooth's automatic restart, so the
                            // adapter is switched back on and the flag is cleared, which leaves a
                            // later off by the user alone.
                            Activity.EnableBluetooth();
                            Activity.isAutoTurnOffBluetooth = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// What codes for mHandler; HandleMessage switches on them and casts Obj to match, so each
        /// must stay distinct and paired with its payload type.
        /// </summary>
        private const int MSG_UPDATE_STATUS_SCALE = 1000;
        private const int MSG_UPDATE_STATUS_BAND = 1001;
        private const int MSG_CANCEL_ALERT_DIALOG = 1002;
        private const int REQUEST_ENABLE_BT = 2;//Constant required for activity when requesting to enable BT
        /// <summary>
        /// Set by DisableBluetooth when it powers the adapter off; the receiver reads it to power
        /// the adapter back on once Off is reported.
        /// </summary>
        private bool isAutoTurnOffBluetooth;
        /// <summary>
        /// Cleared by DisableBluetooth and set again by the receiver when the adapter reports On.
        /// </summary>
        private bool canUseBluetooth = true;

        /// <summary>
        /// Set when the user taps Yes in a verification dialog; either one lets Next proceed, and
        /// while isFoundBand is true ScanningResult passes no further band results on.
        /// </summary>
        private bool isFoundBand;
        private bool isFoundScale;
        /// <summary>
        /// Set by the add-button handlers; on a Failure result ScanningResult checks the scale flag
        /// first, so only one failure UI appears.
        /// </summary>
        private bool isScanningScale;
        private bool isScanningBand;

        /// <summary>
        /// Local copy of the persisted count of failed scans, read and written through
        /// UserDefaultsHelper.
        /// </summary>
        private int restartBluetoothCount;
        /// <summary>
        /// Id of the device last offered in a verification dialog; a later report with the same id
        /// returns early, so one device never stacks dialogs. Starting a scan or resetting values
        /// clears it.
        /// </summary>
        private string deviceCode;
        /// <summary>
        /// Sent to CreateProfileActivity as the address extra and cleared by ResetDeviceValue.
        /// </summary>
        private string address;
        /// <summary>
        /// Devices confirmed on this screen, at most one per type, because each Yes handler drops
        /// any entry of its type before adding. HandlingAfterDeviceFound saves every entry and puts
        /// the list on the new user.
        /// </summary>
        private List<Device> listDevice;
        /// <summary>
        /// Captured once at construction; it is null on hardware without Bluetooth, which
        /// InitializeBluetoothComponents reports before finishing the activity.
        /// </summary>
        private readonly BluetoothAdapter adapt = BluetoothAdapter.DefaultAdapter;
        private BluetoothStatusChange bluetoothStatusChangeReceiver;
        /// <summary>
        /// Created in OnCreate on the main thread, so messages posted from background callbacks are
        /// handled on the UI thread.
        /// </summary>
        private Handler mHandler;

        private ImageButton addScaleButton;
        private ImageView nextButton;
        private ImageView backButton;
        private RelativeLayout stateStandOnScale;
        private RelativeLayout stateSyncingScale;
        private RelativeLayout stateScaleNotAdded;
        private RelativeLayout stateScaleAdded;
        private RelativeLayout layoutOfScale;
        private RelativeLayout stateBandNotAdd;
        private RelativeLayout stateBandAdded;
        private RelativeLayout statePressButtonOnBand;
        /// <summary>
        /// Most recently shown dialog; CancelAlertDialog cancels it when the Ok button is tapped or
        /// the activity pauses or stops.
        /// </summary>
        private AlertDialog alertDialog;

        #endregion

        #region Constructor

        public CreateAccountActivity()
        {
            listDevice = new List<Device>();
        }

        #endregion

        #region Public method 

        /// <summary>
        /// Disable bluetooth on phone.
        /// </summary>
        public void DisableBluetooth()
        {
            // Toggles the adapter: when on, it is switched off and marked as an automatic shutdown
            // so BluetoothStatusChange powers it back on once Off is reported; when already off,
            // it is switched on.
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Disable();
                    // The flags are set only after Disable returns without throwing, so a failed
                    // call leaves the receiver's restart step untouched.
                    canUseBluetooth = false;
                    isAutoTurnOffBluetooth = true;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }
            else
            {
                try // enable bluetooth
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Enable bluetooth on phone.
        /// </summary>
        public void EnableBluetooth()
        {
            try
            {
                // The check keeps Enable from being called on an adapter that is already on;
                // exceptions are logged and swallowed.
                if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        #endregion

        #region Activity life cycle

        /// <summary>
        /// Binds views and click handlers, then registers the adapter state receiver; OnResume runs
        /// afterwards and sends its first status messages through the Handler made here.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Must exist before any status message is sent, since every UI update is posted
            // through it.
            mHandler = new Handler(this);

            SetContentView(Resource.Layout.HardwareCreateActivity);

            nextButton = FindViewById<ImageView>(Resource.Id.imgNext);
            addScaleButton = FindViewById<ImageButton>(Resource.Id.btnAdd);

            stateStandOnScale = FindViewById<RelativeLayout>(Resource.Id.stateStandOnScale);
            stateSyncingScale = FindViewById<RelativeLayout>(Resource.Id.stateSyncingScale);
            stateScaleNotAdded = FindViewById<RelativeLayout>(Resource.Id.stateScaleNotAdded);
            stateScaleAdded = FindViewById<RelativeLayout>(Resource.Id.stateScaleAdded);

            stateBandAdded = FindViewById<RelativeLayout>(Resource.Id.stateBandAdded);
            stateBandNotAdd = FindViewById<RelativeLayout>(Resource.Id.stateBandNotAdded);

            layoutOfScale = FindViewById<RelativeLayout>(Resource.Id.layoutOfScale);
            backButton = FindViewById<ImageView>(Resource.Id.imgBack);

            backButton.Click += OnBackButtonClick;

            statePressButtonOnBand = FindViewById<RelativeLayout>(Resource.Id.statePressButtonOnBand);

            nextButton.Click += OnNextButtonClick;
            addScaleButton.Click += OnAddScaleButtonClicked;

            // The back reference lets the receiver change this activity's Bluetooth flags and call
            // EnableBluetooth.
            bluetoothStatusChangeReceiver = new BluetoothStatusChange { Activity = this };

            InitBluetoothBroadcastReceiver();

            GoogleAnalyticsHelper.SendAppView(this);
        }

        /// <summary>
        /// Init bluetooth broadcast receiver.
        /// </summary>
        private void InitBluetoothBroadcastReceiver()
        {
            var filter = new IntentFilter();
            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            // Stays registered for the life of the activity and is unregistered in OnDestroy.
            RegisterReceiver(bluetoothStatusChangeReceiver, filter);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.CreateAccountActivityMenu, menu);

            return true;
        }

        /// <summary>
        /// Every menu item simply closes the screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Finish();
            return true;
        }

        protected override void OnStart()
        {
            base.OnStart();

            //Get a Tracker (should auto-report)
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
          
            base.OnStop();

            // Posted instead of called directly, so the dialog is cancelled on the main looper
            // after this lifecycle callback returns.
            mHandler.SendEmptyMessage(MSG_CANCEL_ALERT_DIALOG);
            HandlingSystemEvent();

            //Stop the analytics tracking
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        /// <summary>
        /// Unregistering is guarded because Android throws when a receiver is not registered; such
        /// a failure is only logged.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            try
            {
                if (bluetoothStatusChangeReceiver != null)
                {
                    UnregisterReceiver(bluetoothStatusChangeReceiver);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Pausing drops any open dialog, stops the search and clears deviceCode, so a device seen
        /// before the pause is offered again on the next scan.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            mHandler.SendEmptyMessage(MSG_CANCEL_ALERT_DIALOG);
            HandlingSystemEvent();
            ResetDeviceValue();
        }

        /// <summary>
        /// After the base call, the layout, search, scan flags and device values are all reset.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();

            ResetUiDefault();
            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
            ResetValueOfScanning();
            ResetDeviceValue();
        }

        /// <summary>
        /// Every resume shows the default layout, so a panel left showing a scan state is hidden
        /// when the user returns.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            ResetUiDefault();
        }

        #endregion

        #region Private method

        /// <summary>
        /// Shared stop path: dismisses the progress overlay and ends the search while keeping any
        /// existing connection; exceptions from the manager are logged only.
        /// </summary>
        private void HandlingSystemEvent()
        {
            AndHUD.Shared.Dismiss();

            if (BluetoothHelper.GlobalBandBluetoothManager != null)
            {
                try
                {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }
   
        }

        /// <summary>
        /// Reached when an add button is tapped without a usable adapter. With no adapter it shows
        /// a toast and finishes; with a disabled adapter it asks the system to enable it under
        /// REQUEST_ENABLE_BT. It starts no scan itself.
        /// </summary>
        private void InitializeBluetoothComponents()
        {
            if (adapt == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                Finish();
                return;
            }

            if (!adapt.IsEnabled)
            {
                var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
        }

        /// <summary>
        /// Start scan. Here have two type of devices for scan (BAND and SCALE).
        /// In this method. init task, start scaning.
        /// </summary>
        /// <param name="deviceType">Device type.</param>
        private void ScanDevices(Pivotal.Core.BluetoothConstant.DeviceType deviceType)
        {
            // Runs the search on a thread-pool task with an empty id list and ScanningResult as
            // the callback; the result handlers do not assume the UI thread and send UI work
            // through RunOnUiThread or mHandler.
            Task.Factory.StartNew(() =>
                BluetoothHelper.GlobalBandBluetoothManager.SearchAndKeepConnection(new List<string>(), ScanningResult, deviceType)
                );
        }

        /// <summary>
        /// Reports a timeout, stops the search and advances the persisted retry counter. If the
        /// maximum were 3, stored counts 0, 1 and 2 become 1, 2 and 3, and the next timeout,
        /// reading 3, stores 0 and calls DisableBluetooth, so the receiver restarts the adapter.
        /// </summary>
        public void ScanBandTimedOut()
        {
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, "Scan time out. Please try again.", ToastLength.Long).Show();
                AndHUD.Shared.Dismiss();
                try
                {
                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                    }

                    // Read from storage each time, so the count builds up across screen instances
                    // and not just within this one.
                    restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();

                    if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                    {
                        restartBluetoothCount++;

                        UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
                    }
                    else
                    {
                        restartBluetoothCount = 0;
                        UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
                        DisableBluetooth();
                    }

                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            });
        }

        /// <summary>
        /// Dispatches each search result by status. Success sends band results on only until a band
        /// is confirmed, while scale results always reach FoundScaleDevice, which drops repeats of
        /// one id itself. Failure shows the failure UI for whichever scan is active and stops the
        /// search; NotFound is ignored.
        /// </summary>
        private void ScanningResult(BluetoothResponse response)
        {
            switch (response.StatusCode)
            {
            case Pivotal.Core.BluetoothConstant.BluetoothStatus.Success:

                if (response.DeviceType.Equals(Pivotal.Core.BluetoothConstant.DeviceType.BAND))
                {
                    if (!isFoundBand)
                    {
                        FoundBandDevice(response.BluetoothId, response.DeviceId);
                    }
                }

                if (response.DeviceType.Equals(Pivotal.Core.BluetoothConstant.DeviceType.SCALE))
                {
                    FoundScaleDevice(response.DeviceId);
                }

                break;

            case Pivotal.Core.BluetoothConstant.BluetoothStatus.Failure:

                // Both branches clear their scanning and found flags, so the next tap on an add
                // button starts from a clean state.
                AndHUD.Shared.Dismiss();
                if (isScanningScale)
                {
                    isFoundScale = false;
                    isScanningScale = false;
                    RunOnUiThread(() =>
                            {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Scale not found");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage("Stand on scale to make sure the Scale is on.");
                                builder.SetNegativeButton("Ok", (ss, ee) =>
                                    {
                                        CancelAlertDialog();
                                    });
                                alertDialog = builder.Show();

                                // The default scale status sets only the layout flag, so every
                                // other scale panel is hidden.
                                var scaleStatus = new ScaleStatus { ShowRelativeLayoutOfScale = true };
                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                            });
                }
                else if (isScanningBand)
                {
                    isScanningBand = false;
                    isFoundBand = false;

                    RunOnUiThread(() => {
                                    var bandStatus = new BandStatus { ShowBandNotAddState = true };
                                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                        });

                    // The band not-added panel stays for five seconds before ResetBandUiDefault
                    // hides it.
                    mHandler.PostDelayed(ResetBandUiDefault, 5000);
                }
                // Runs for every failure, whether or not a scan flag was set.
                BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();

                break;

            case Pivotal.Core.BluetoothConstant.BluetoothStatus.NotFound:

                break;

            }
        }

        /// <summary>
        /// Re-enables the add button and sends a BandStatus whose only set flag has no mapped view,
        /// so all three band panels end up hidden.
        /// </summary>
        private void ResetBandUiDefault()
        {
            RunOnUiThread(() => {
                addScaleButton.Enabled = true;
                var bandStatus = new BandStatus { ShowRelativeLayoutOfBand = true };
                mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                });
        }

        /// <summary>
        /// An empty id counts as a failed find: it restores the default scale layout, stops
        /// searching and advances the persisted retry counter just as ScanBandTimedOut does. A new
        /// non-empty id opens a verification dialog where Yes records the scale and reads its
        /// weight, No resumes searching after one second, and Cancel resets layout and flags.
        /// </summary>
        private void FoundScaleDevice(string systemId)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                RunOnUiThread(() =>
                {
                    var scaleStatus = new ScaleStatus { ShowRelativeLayoutOfScale = true };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();

                    Toast.MakeText(this, "No scale found. Please try again.", ToastLength.Long).Show();
                    AndHUD.Shared.Dismiss();
                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        deviceCode = string.Empty;
                    }
                });


                // The counter update runs on the calling thread while the UI block above may only
                // be queued, so the count can be stored, or Bluetooth powered off, before the
                // toast shows.
                restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();

                if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                {
                    restartBluetoothCount++;

                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
                }
                else
                {
                    restartBluetoothCount = 0;
                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
                    DisableBluetooth();
                }
            }
            else
            {
                // Same id as the device already offered: its dialog is showing or was answered. If
                // the search reports id X twice, the first call stores X and shows the dialog, and
                // the second returns here.
                if (systemId == deviceCode)
                {
                    return;
                }

                // Stored before the dialog is posted, so duplicates that arrive in the meantime
                // are dropped too.
                deviceCode = systemId;
                RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss();
                        // The search stops while the user answers; No resumes it through
                        // ContinueFindDevice.
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();

                        var builder = new AlertDialog.Builder(this);
                        builder.SetTitle("Scale Verification");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Do you see the bluetooth icon on your scale?");
                        builder.SetNegativeButton("Yes", (ss, ee) =>
                            {
                                isFoundScale = true;

                                var scaleStatus = new ScaleStatus { ShowSyncingScaleState = true };
                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();

                                if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                {
                                    // The weight read starts on its own task before the list is
                                    // updated, and its result arrives later in
                                    // ReadScaleDataCallback.
                                    ReadDataFromScale(systemId);
                                    try
                                    {
                                        // An earlier scale entry is dropped before the new one is
                                        // added, so listDevice keeps at most one scale.
                                        if (listDevice.Any(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale))
                                        {
                                            listDevice = listDevice.Where(i => i.DeviceTypeId != (int)DBEnums.DeviceType.Scale).ToList();
                                            listDevice.Add(new Device { DeviceId = 0, DeviceCode = deviceCode, DeviceTypeId = (int)DBEnums.DeviceType.Scale });
                                        }
                                        else
                                        {
                                            listDevice.Add(new Device { DeviceId = 0, DeviceCode = deviceCode, DeviceTypeId = (int)DBEnums.DeviceType.Scale });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // On an exception the scale is treated as not added: the
                                        // search stops, the not-added panel shows for five
                                        // seconds, and the confirmation is withdrawn.
                                        System.Console.WriteLine(ex.ToString());

                                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                        ShowMessageScaleNotAdded();
                                        isFoundScale = false;
                                        ResetDeviceValue();
                                    }
                                }

                            });

                        // No leaves deviceCode set, so the same scale reported again is ignored
                        // and only a different id brings up a new dialog.
                        builder.SetNeutralButton("No", (ss, ee) =>
                           {
                               // Scan again
                               mHandler.PostDelayed(ContinueFindDevice, 1000);
                           });

                        // Cancel restores the default scale layout and clears the device values
                        // and every scan flag, including a band confirmed earlier, so Next asks
                        // for devices again.
                        builder.SetPositiveButton("Cancel", (ss, ee) =>
                            {
                                // User cancelled the dialog
                                if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                {
                                    RunOnUiThread(() =>
                                                 {
                                                     var scaleStatus = new ScaleStatus { ShowRelativeLayoutOfScale = true };
                                                     mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                                                 });

                                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                }
                                ResetDeviceValue();
                                ResetValueOfScanning();
                            });

                        alertDialog = builder.Show();
                    });
            }
        }

        /// <summary>
        /// Read data from scale.
        /// </summary>
        /// <param name="scaleId">Scale bluetooth id.</param>
        private void ReadDataFromScale(string scaleId)
        {
            // Waits one second on a background task, then sets the scale id on the shared manager
            // and starts a read that reports to ReadScaleDataCallback; the sleep blocks only that
            // task's thread.
            Task.Factory.StartNew(() =>
                          {                                                                                                
                              Thread.Sleep(1000);
                              BluetoothHelper.GlobalBandBluetoothManager.DeviceId = scaleId;
                              BluetoothHelper.GlobalBandBluetoothManager.ReadScaleData(ReadScaleDataCallback);
                          });
        }

        /// <summary>
        /// Shows only the added panel, which stays until another scale status arrives.
        /// </summary>
        private void ShowMessageScaleAdded()
        {
            RunOnUiThread(() =>
                                    {
                                        var scaleStatus = new ScaleStatus { ShowScaleAddedState = true };
                                        mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                                    });
        }

        /// <summary>
        /// Shows the not-added panel, then brings back the default scale layout after five seconds
        /// through ShowDefaultUIFindScale.
        /// </summary>
        private void ShowMessageScaleNotAdded()
        {
            RunOnUiThread(() =>
                                    {
                                        var scaleStatus = new ScaleStatus { ShowScaleNotAddState = true };
                                        mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                                    });

            mHandler.PostDelayed(ShowDefaultUIFindScale, 5000);
        }

        private void ShowDefaultUIFindScale()
        {
            RunOnUiThread(() => {
                                    var scaleStatus = new ScaleStatus { ShowRelativeLayoutOfScale = true };
                                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                });
        }

        /// <summary>
        /// Handles the weight read on the UI thread. Success stores the first measurement on the
        /// shared local user in metric and imperial form and marks the weight as read
        /// automatically; a result without measurements still counts as added. Failure also shows
        /// the scale as added, but sets the imperial weight to 0 and leaves the metric weight as it
        /// was. Both branches stop the search and clear the scale scanning flag and device values.
        /// </summary>
        private void ReadScaleDataCallback(BluetoothResponse response)
        {
            RunOnUiThread(() =>
                {
                    switch (response.StatusCode)
                    {
                    case Pivotal.Core.BluetoothConstant.BluetoothStatus.Success:

                        var record = response.MeasurementData.FirstOrDefault();
                        if (record != null)
                        {
                            if (GlobalBundle.localUser == null)
                            {
                                // A local user is created when needed so the weight can be held
                                // before any profile exists.
                                GlobalBundle.localUser = new User();
                            }
                            GlobalBundle.localUser.WeightMetric = (decimal)record.ScaleValue;
                            // Both units come from one reading; the imperial value is converted by
                            // MeasurementsHelper from the metric one.
                            GlobalBundle.localUser.WeightImperial = (decimal)MeasurementsHelper.GetImperialWeightNumber(record.ScaleValue);

                            // Set only on this path; the Failure branch leaves it unchanged.
                            GlobalBundle.IsGetWeightAuto = true;
                        }

                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        ResetDeviceValue();
                        isScanningScale = false;

                        ShowMessageScaleAdded();

                        break;
                    case Pivotal.Core.BluetoothConstant.BluetoothStatus.Failure:

                        ShowMessageScaleAdded();

                        if (GlobalBundle.localUser == null)
                        {
                            GlobalBundle.localUser = new User();
                        }
                        GlobalBundle.localUser.WeightImperial = new decimal(0);
                        isScanningScale = false;
                        ResetDeviceValue();
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();

                        break;

                    case Pivotal.Core.BluetoothConstant.BluetoothStatus.NotFound:

                        break;
                    }
                });
        }

        /// <summary>
        /// Founded band device.
        /// </summary>
        /// <param name="systemId">Bluetooth id of device.</param>
        public void FoundBandDevice(string alternativeAddress, string systemId)
        {
            // Follows FoundScaleDevice: an empty id advances the persisted retry counter and may
            // power Bluetooth off, a repeated id is dropped through deviceCode, and a new id opens
            // a verification dialog. Unlike the scale path, the search keeps running while the
            // dialog is open, and Yes writes settings and units to the band instead of reading
            // data. alternativeAddress carries the BluetoothId from the scan result.
            if (string.IsNullOrEmpty(systemId))
            {
                RunOnUiThread(() =>
                {
                    BandStatus bandStatus = new BandStatus { ShowRelativeLayoutOfBand = true };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();

                    Toast.MakeText(this, "No band found. Please try again.", ToastLength.Long).Show();
                    AndHUD.Shared.Dismiss();
                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        deviceCode = string.Empty;
                    }
                });

                // Same counter rules as in ScanBandTimedOut: increment below the maximum,
                // otherwise store 0 and call DisableBluetooth.
                restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();

                if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                {
                    restartBluetoothCount++;

                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
                }
                else
                {
                    restartBluetoothCount = 0;
                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
                    DisableBluetooth();
                }
            }
            else
            {
                // Repeated reports of the band already offered are dropped.
                if (systemId == deviceCode)
                {
                    return;
                }

                deviceCode = systemId;
                RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss();

                        var builder = new AlertDialog.Builder(this);
                        builder.SetTitle("Band Verification");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
                        builder.SetNegativeButton("Yes", (ss, ee) => 
                            {
                                // Set first, so ScanningResult stops passing band results here;
                                // the catch below clears it again if the write throws.
                                isFoundBand = true;

                                // The add button stays disabled while the band is being configured
                                // and is re-enabled after the settings and units have been
                                // written, or after the write fails.
                                addScaleButton.Enabled = false;
                                if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                {
                                    try
                                    {
                                        if (GlobalBundle.localUser == null)
                                        {
                                            GlobalBundle.localUser = new User();
                                        }
                                        // Confirming a band resets the imperial weight to 0 on the
                                        // local user.
                                        GlobalBundle.localUser.WeightImperial = new decimal(0);
                                        // Both ids are placed on the shared manager before the
                                        // call that ends keep-connection and sends the stored
                                        // settings and unit arrays to the band.
                                        BluetoothHelper.GlobalBandBluetoothManager.BluetoothId = alternativeAddress;
                                        BluetoothHelper.GlobalBandBluetoothManager.DeviceId = systemId;
                                        BluetoothHelper.GlobalBandBluetoothManager.StopKeepConnectionAndResetTime(UserDefaultsHelper.GetSettingsArray(false), UserDefaultsHelper.GetUnitsArray(this));
                                        var bandStatus = new BandStatus { ShowBandAddedState = true };
                                        mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                                        addScaleButton.Enabled = true;

                                        // Keeps a single band entry, mirroring the scale branch.
                                        if (listDevice.Any(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band))
                                        {
                                            listDevice = listDevice.Where(i => i.DeviceTypeId != (int)DBEnums.DeviceType.Band).ToList();
                                            listDevice.Add(new Device { DeviceId = 0, DeviceCode = deviceCode, DeviceTypeId = (int)DBEnums.DeviceType.Band });
                                        }
                                        else
                                        {
                                            listDevice.Add(new Device { DeviceId = 0, DeviceCode = deviceCode, DeviceTypeId = (int)DBEnums.DeviceType.Band });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // On an exception the band confirmation is withdrawn, the
                                        // add button is re-enabled, and the band panels are
                                        // hidden.
                                        System.Console.WriteLine(ex.ToString());
                                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                        isFoundBand = false;
                                        ResetBandUiDefault();
                                        ResetDeviceValue();
                                    }
                                }

                            });

                        // As in the scale dialog, No resumes the search after one second and the
                        // same band id is ignored afterwards.
                        builder.SetNeutralButton("No", (ss, ee) =>
                           {
                               // Scan again
                               mHandler.PostDelayed(ContinueFindDevice, 1000);
                           });

                        // Cancel also clears isFoundScale through ResetValueOfScanning, so a scale
                        // confirmed earlier has to be added again before Next proceeds.
                        builder.SetPositiveButton("Cancel", (ss, ee) =>    
                            {    
                                ResetBandUiDefault();

                                if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                {                             
                                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                }
                                ResetDeviceValue();
                                ResetValueOfScanning();
                            });

                        alertDialog = builder.Show();
                    });
            }
        }

        /// <summary>
        /// Resumes the search started by ScanDevices, so results flow into ScanningResult again.
        /// </summary>
        private void ContinueFindDevice()
        {
            BluetoothHelper.GlobalBandBluetoothManager.ResumeSearchAndKeepConnection();
        }

        /// <summary>
        /// Saves each confirmed device through DatabaseHelper, replaces GlobalBundle.newUser with a
        /// user holding this list, stores 0 as the retry count and opens CreateProfileActivity.
        /// </summary>
        private void HandlingAfterDeviceFound()
        {
            foreach (var item in listDevice)
            {
                DbDevice dbDevice = Converter.ToDBContract(item);
                DatabaseHelper.InsertOrUpdateDevice(dbDevice);
            }

            GlobalBundle.newUser = new User()
                                   {
                                       Devices = listDevice
                                   };
            
            // A finished device setup clears the retry history, so the next failed scan starts
            // counting from zero.
            UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(0);
            
            var intent = new Intent(this, typeof(CreateProfileActivity));
            intent.PutExtra("address", address);
            StartActivity(intent);
        }

        /// <summary>
        /// Called when a band write finishes; it only dismisses the overlay and stops the search.
        /// </summary>
        public void WriteBandDoneAction()
        {
            HandlingSystemEvent();
        }

        /// <summary>
        /// Same effect as a successful write: overlay dismissed and search stopped.
        /// </summary>
        public void WriteBandFailed()
        {
            HandlingSystemEvent();
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// With an enabled adapter it starts a scale scan: marks scale scanning, clears deviceCode
        /// so the first result is offered even if it matches the last device, shows the
        /// stand-on-scale panel and launches the search. Otherwise it defers to
        /// InitializeBluetoothComponents and does not scan.
        /// </summary>
        private void OnAddScaleButtonClicked(object sender, EventArgs e)
        {
            if (adapt != null && adapt.IsEnabled)
            {
                isScanningScale = true;
                deviceCode = string.Empty;
                RunOnUiThread(() =>
                {
                    var scaleStatus = new ScaleStatus { ShowStandOnScaleState = true };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                });

                ScanDevices(Pivotal.Core.BluetoothConstant.DeviceType.SCALE);
            }
            else
            {
                InitializeBluetoothComponents();
            }
        }

        /// <summary>
        /// Band version of the add handler; it also disables the add button while the band scan
        /// runs.
        /// </summary>
        private void OnAddBandButtonClicked(object sender, EventArgs e)
        {
            if (adapt != null && adapt.IsEnabled)
            {
                isScanningBand = true;
                deviceCode = string.Empty;

                RunOnUiThread(() =>
                {
                    var bandStatus = new BandStatus { ShowPressButtonOnBand = true };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                });
                addScaleButton.Enabled = false;
                ScanDevices(Pivotal.Core.BluetoothConstant.DeviceType.BAND);
            }
            else
            {
                InitializeBluetoothComponents();
            }
        }

        /// <summary>
        /// At least one confirmed device is required. Saving and navigation happen first, the UI
        /// reset is posted 700 ms later, and device values and flags are cleared at once.
        /// </summary>
        private void OnNextButtonClick(object sender, EventArgs e)
        {
            if (isFoundBand || isFoundScale)
            {
                HandlingAfterDeviceFound();
                mHandler.PostDelayed(ResetUiDefault, 700);
                ResetDeviceValue();
                ResetValueOfScanning();
            }
            else
            {
                Toast.MakeText(this, "Please add devices.", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Restores the default layout for both device types: the scale message shows only
        /// layoutOfScale and the band message hides every band panel.
        /// </summary>
        private void ResetUiDefault()
        {
            RunOnUiThread(() =>
                {
                    addScaleButton.Enabled = true;
                    var scaleStatus = new ScaleStatus { ShowRelativeLayoutOfScale = true };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                    var bandStatus = new BandStatus { ShowRelativeLayoutOfBand = true };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                });
        }

        /// <summary>
        /// Each panel's visibility comes straight from its flag, so only the flagged panels show;
        /// Invisible keeps their layout space.
        /// </summary>
        private void HandlerMessageForScaleStates(ScaleStatus scaleStatus)
        {
            stateStandOnScale.Visibility = scaleStatus.ShowStandOnScaleState ? ViewStates.Visible : ViewStates.Invisible;
            stateSyncingScale.Visibility = scaleStatus.ShowSyncingScaleState ? ViewStates.Visible : ViewStates.Invisible;
            stateScaleNotAdded.Visibility = scaleStatus.ShowScaleNotAddState ? ViewStates.Visible : ViewStates.Invisible;
            stateScaleAdded.Visibility = scaleStatus.ShowScaleAddedState ? ViewStates.Visible : ViewStates.Invisible;
            layoutOfScale.Visibility = scaleStatus.ShowRelativeLayoutOfScale ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Only these three flags map to views; a status with none of them set hides every band
        /// panel.
        /// </summary>
        private void HandlerMessageForBandStates(BandStatus bandStatus)
        {
            stateBandNotAdd.Visibility = bandStatus.ShowBandNotAddState ? ViewStates.Visible : ViewStates.Invisible;
            stateBandAdded.Visibility = bandStatus.ShowBandAddedState ? ViewStates.Visible : ViewStates.Invisible;
            statePressButtonOnBand.Visibility = bandStatus.ShowPressButtonOnBand ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Clearing deviceCode means the next report of any device, the last one included, opens a
        /// dialog.
        /// </summary>
        private void ResetDeviceValue()
        {
            deviceCode = string.Empty;
            address = string.Empty;
        }

        /// <summary>
        /// Clears every scanning and confirmation flag, which also blocks Next until a device is
        /// confirmed again.
        /// </summary>
        private void ResetValueOfScanning()
        {
            isScanningBand = false;
            isScanningScale = false;
            isFoundScale = false;
            isFoundBand = false;
        }

        /// <summary>
        /// Exceptions from Cancel are logged and swallowed, and the reference is kept.
        /// </summary>
        private void CancelAlertDialog()
        {
            if (alertDialog != null)
            {
                try
                {
                    alertDialog.Cancel();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }
        }

        private void OnBackButtonClick(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Runs on the main thread for every message sent through mHandler; the Obj casts rely on
        /// each code arriving with its matching status type. Returning false lets the Handler run
        /// its own handling as well.
        /// </summary>
        public bool HandleMessage(Message msg)
        {
            switch (msg.What)
            {
            case MSG_UPDATE_STATUS_SCALE:

                var scaleStatus = (ScaleStatus)msg.Obj;

                HandlerMessageForScaleStates(scaleStatus);
                break;

            case MSG_UPDATE_STATUS_BAND:

                var bandStatus = (BandStatus)msg.Obj;

                HandlerMessageForBandStates(bandStatus);
                break;

            case MSG_CANCEL_ALERT_DIALOG:

                CancelAlertDialog();
                break;
            default:
                break;
            }

            return false;
        }

        #endregion
    }
}
