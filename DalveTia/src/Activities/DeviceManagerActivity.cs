/*
 * Lets a signed-in user pair or unpair a scale and a band over Bluetooth, register or unregister
 * each with the server, and keep the cached user device lists and the local database in step.
 * Add-button taps start a search on the shared band Bluetooth manager. ScanningResult sends each
 * result to FoundScaleDevice or FoundBandDevice, which confirm the device with a dialog and
 * register it on a background task. Background tasks change views by posting a ScaleStatus or
 * BandStatus through mHandler, and HandleMessage applies that whole visibility state on the UI
 * thread. The isScanningScale and isScaningBand flags keep the two scans apart, isWaitingAction
 * blocks leaving the screen, and deviceCode holds the device currently offered. Failed scans are
 * counted in user defaults; past a limit Bluetooth is switched off, and the nested receiver
 * switches it back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Pivotal.Core;
using GalriVel;
using System.Threading.Tasks;
using System.Threading;
using AndroidHUD;

namespace DalveTia.Activities
{
    [Activity(Label = "DeviceManagerActivity", Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class DeviceManagerActivity : BaseActivity, Handler.ICallback
    {
        /// <summary>
        /// Values of Message.What that HandleMessage dispatches on; the scale code must carry a
        /// ScaleStatus and the band code a BandStatus.
        /// </summary>
        private const int MSG_UPDATE_STATUS_SCALE = 1000;
        private const int MSG_UPDATE_STATUS_BAND = 1001;
        /// <summary>
        /// Request code passed with the system enable-Bluetooth intent from the add-button handlers
        /// and InitializeComponents.
        /// </summary>
        private const int REQUEST_ENABLE_BT = 2;
        /// <summary>
        /// Set when DisableBluetooth switches the adapter off, so BluetoothStatusChange turns it
        /// back on when the off state arrives and then clears it; together they restart Bluetooth.
        /// </summary>
        bool isAutoTurnOffBluetooth;
        /// <summary>
        /// Cleared by DisableBluetooth and set again by BluetoothStatusChange when the adapter
        /// reports State.On.
        /// </summary>
        bool canUseBluetooth = true;
        /// <summary>
        /// True from the start of a band scan until the band flow ends in success, failure or
        /// cancel. OnAddScaleButtonClicked ignores taps while it is set, and a DEVICE_TYPE_NONE
        /// failure uses it to tell which scan failed.
        /// </summary>
        private bool isScaningBand;
        /// <summary>
        /// True from the start of a scale scan until the scale flow ends. OnAddBandButtonClicked
        /// ignores taps while it is set, and a DEVICE_TYPE_NONE failure uses it to tell which scan
        /// failed.
        /// </summary>
        private bool isScanningScale;
        /// <summary>
        /// Set while a scan or a removal is pending; BackToDashboard and OnBackPressed do nothing
        /// while it is true.
        /// </summary>
        private bool isWaitingAction;
        /// <summary>
        /// Code of the device last offered in a verification dialog. FoundScaleDevice and
        /// FoundBandDevice ignore a report with the same code, and a Yes answer registers this
        /// code. ScanDevices and ResetDeviceValue clear it.
        /// </summary>
        private string deviceCode;
        private string address;
        /// <summary>
        /// Working copy of the persisted restart counter, read and written back after each failed
        /// scan.
        /// </summary>
        private int restartBluetoothCount;
        private List<Device> listDevice = new List<Device>();
        /// <summary>
        /// Registered in OnCreate and unregistered in OnDestroy; it holds a reference back to this
        /// activity so it can read and change the Bluetooth flags.
        /// </summary>
        private BluetoothStatusChange bluetoothStatusStatusChangeReceiver;
        /// <summary>
        /// Created in OnCreate on the UI thread, so it is bound to that thread's looper, and
        /// messages sent from background tasks are handled there by HandleMessage.
        /// </summary>
        private Handler mHandler;

        private ImageButton addBandButton;
        private ImageButton addScaleButton;
        private ImageButton removeScaleButton;
        private ImageButton removeBandButton;
        private RelativeLayout stateStandOnScale;
        private RelativeLayout stateSyncingScale;
        private RelativeLayout stateScaleNotAdded;
        private RelativeLayout stateScaleAdded;
        private RelativeLayout stateBandNotAdd;
        private RelativeLayout stateSyncingBand;
        private RelativeLayout statePressButtonOnBand;
        private Button backToDashboard;
        /// <summary>
        /// Device being registered; written inside a Yes-button background task and then passed to
        /// the server, the cached lists and the database.
        /// </summary>
        Device device;

        /// <summary>
        /// Switches the default adapter off when it is on and marks the switch-off as automatic, so
        /// the receiver turns it back on. When the adapter is already off, it turns it on instead.
        /// Exceptions are only logged.
        /// </summary>
        public void DisableBluetooth()
        {
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Disable();
                    // Both flags are set only after Disable returns without throwing.
                    canUseBluetooth = false;
                    isAutoTurnOffBluetooth = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
            else
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        /// <summary>
        /// Turns the adapter on only if it is off; BluetoothStatusChange calls it to finish an
        /// automatic restart.
        /// </summary>
        public void EnableBluetooth()
        {

            try
            {
                if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        #region GlobalMethods

        /// <summary>
        /// Binds the views and click handlers, replaces the back button text with an optional title
        /// extra, and registers the Bluetooth state receiver. The status panels are driven later by
        /// HandleMessage.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);
            // The handler must exist before any status message is posted, because OnResume and the
            // scan callbacks send through it.
            mHandler = new Handler(this);
            SetContentView(Resource.Layout.DeviceManagerLayout);

            // Get our button from the layout resource,
            // and attach an event to it
            addBandButton = FindViewById<ImageButton>(Resource.Id.addBandButton);
            removeBandButton = FindViewById<ImageButton>(Resource.Id.removeBandButton);
            addScaleButton = FindViewById<ImageButton>(Resource.Id.addScaleButton);
            removeScaleButton = FindViewById<ImageButton>(Resource.Id.removeScaleButton);
            stateStandOnScale = FindViewById<RelativeLayout>(Resource.Id.stateStandOnScale);
            stateSyncingScale = FindViewById<RelativeLayout>(Resource.Id.stateSyncingScale);
            stateScaleNotAdded = FindViewById<RelativeLayout>(Resource.Id.stateScaleNotAdded);
            stateScaleAdded = FindViewById<RelativeLayout>(Resource.Id.stateScaleAdded);
            stateBandNotAdd = FindViewById<RelativeLayout>(Resource.Id.stateBandNotAdd);
            stateSyncingBand = FindViewById<RelativeLayout>(Resource.Id.stateSyncingBand);
            statePressButtonOnBand = FindViewById<RelativeLayout>(Resource.Id.statePressButtonOnBand);
            backToDashboard = FindViewById<Button>(Resource.Id.backToDashboard);

            // An absent or empty title extra keeps the layout's own text.
            string message = Intent.GetStringExtra("title");
            if (!string.IsNullOrEmpty(message))
            {
                backToDashboard.Text = message;
            }

            addBandButton.Click += OnAddBandButtonClicked;
            addScaleButton.Click += OnAddScaleButtonClicked;
            removeScaleButton.Click += OnRemoveScaleButton_Click;
            removeBandButton.Click += OnRemoveBandClick;
            this.backToDashboard.Click += this.BackToDashboard;

            // The receiver needs the activity reference to read and change isAutoTurnOffBluetooth
            // and canUseBluetooth.
            bluetoothStatusStatusChangeReceiver = new BluetoothStatusChange();
            bluetoothStatusStatusChangeReceiver.Activity = this;

            this.InitBluetoothBroadcastReceiver();

            GoogleAnalyticsHelper.SendAppView(this);
        }

        /// <summary>
        /// Confirms the removal and then unregisters the band on a background task. On success it
        /// drops the band from the database and from both cached user device lists. With no
        /// network, it returns at once after queuing a dialog.
        /// </summary>
        private void OnRemoveBandClick(object sender, EventArgs e)
        {
            if (this.CheckInternetConnectionOn())
            {
                return;
            }

            this.removeScaleButton.Enabled = false;
            // Blocks leaving the screen until the dialog is answered or the removal finishes.
            this.isWaitingAction = true;
            this.RunOnUiThread(() =>
            {
                // Clears any progress overlay so it does not sit over the dialog.
                AndHUD.Shared.Dismiss();
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle("Remove Band Verification");
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetMessage("Do you want to remove Band?");
                // The confirming answer sits in the negative button slot; the neutral slot holds
                // No.
                alert.SetNegativeButton("Yes", (ss, ee) =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Only the first band in the login user's list is removed; when there is
                        // none, an empty code is passed to UnRegisterDevice.
                        var myDevice = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId == (int)Pivotal.Core.BluetoothConstant.DeviceType.DEVICE_TYPE_BAND);
                        string deviceCodeToRemove = string.Empty;
                        if (myDevice != null)
                        {
                            deviceCodeToRemove = myDevice.DeviceCode;
                        }

                        // The server call is synchronous on the background task, and its boolean
                        // result decides which branch runs back on the UI thread.
                        var removeResult = ServiceHandler.Instance.UnRegisterDevice(GlobalBundle.session.SessionId,
                                    deviceCodeToRemove);

                        RunOnUiThread(() =>
                        {
                            if (removeResult)
                            {
                                // Only the add button is shown; every other band view is hidden
                                // because unset flags are false.
                                var viewState = new BandStatus()
                                {
                                    ShowAddBandButton = true
                                };
                                mHandler.ObtainMessage(
                                    MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                                Toast.MakeText(this, "Remove Band successfully!", ToastLength.Long).Show();

                                // The local record is deleted and the device is removed from both
                                // cached user objects, so the database and both copies agree.
                                DbDevice deviceDB = Converter.ToDBContract(myDevice);
                                DatabaseHelper.DeleteDevice(deviceDB);
                                GlobalBundle.localUser.Devices.Remove(myDevice);

                                if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
                                {
                                    GlobalBundle.loginReturn.User.Devices.Remove(myDevice);
                                }
                            }
                            else
                            {
                                alert.Dispose();
                                Toast.MakeText(this, "Remove Band fail!", ToastLength.Long).Show();
                            }

                            this.removeScaleButton.Enabled = true;
                            this.isWaitingAction = false;
                        });
                    });
                });
                // No re-enables the button and clears the wait flag without contacting the server.
                alert.SetNeutralButton("No", (ss, ee) =>
                {
                    this.removeScaleButton.Enabled = true;
                    this.isWaitingAction = false;
                });
                // Not cancelable, so the dialog ends only through Yes or No, and both paths clear
                // isWaitingAction.
                alert.SetCancelable(false);

                // The dialog is not shown once the activity is finishing.
                if (!this.IsFinishing)
                {
                    alert.Show();
                }
            });
        }

        private void SaveSettingCallBack(BluetoothResponse obj)
        {

        }

        /// <summary>
        /// Returns true when there is no network connection, after queuing an information dialog;
        /// false means the caller may go on.
        /// </summary>
        private bool CheckInternetConnectionOn()
        {
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                this.RunOnUiThread(() =>
                {
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("No Internet connection");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Please check your connection and try again");
                    alert.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    alert.Show();
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves the screen only when no scan or removal is pending.
        /// </summary>
        private void BackToDashboard(object sender, EventArgs e)
        {
            if (!this.isWaitingAction)
            {
                this.Finish();
            }
        }

        /// <summary>
        /// Same flow as OnRemoveBandClick, applied to the first scale in the login user's device
        /// list; success shows only the scale add button.
        /// </summary>
        private void OnRemoveScaleButton_Click(object sender, EventArgs e)
        {

            if (this.CheckInternetConnectionOn())
            {
                return;
            }

            this.removeBandButton.Enabled = false;
            this.isWaitingAction = true;

            this.RunOnUiThread(() =>
            {
                AndHUD.Shared.Dismiss();
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle("Remove Scale Verification");
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetMessage("Are you want to remove Scale?");
                alert.SetNegativeButton("Yes", (ss, ee) =>
                {

                    Task.Factory.StartNew(() =>
                    {
                        var myDevice = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId == (int)Pivotal.Core.BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE);
                        string deviceCodeToRemove = string.Empty;
                        if (myDevice != null)
                        {
                            deviceCodeToRemove = myDevice.DeviceCode;
                        }

                        var removeResult = ServiceHandler.Instance.UnRegisterDevice(GlobalBundle.session.SessionId,
                                    deviceCodeToRemove);

                        RunOnUiThread(() =>
                        {
                            if (removeResult)
                            {
                                var viewState = new ScaleStatus()
                                {
                                    ShowAddScaleButton = true
                                };
                                mHandler.ObtainMessage(
                                    MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                                Toast.MakeText(this, "Remove scale successfully!", ToastLength.Long).Show();

                                DbDevice deviceDB = Converter.ToDBContract(myDevice);
                                DatabaseHelper.DeleteDevice(deviceDB);
                                GlobalBundle.localUser.Devices.Remove(myDevice);

                                if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
                                {
                                    GlobalBundle.loginReturn.User.Devices.Remove(myDevice);
                                }
                            }
                            else
                            {
                                alert.Dispose();
                                Toast.MakeText(this, "Remove scale fail!", ToastLength.Long).Show();
                            }

                            this.removeBandButton.Enabled = true;
                            this.isWaitingAction = false;
                        });
                    });
                });
                alert.SetNeutralButton("No", (ss, ee) =>
                {
                    this.removeBandButton.Enabled = true;
                    isWaitingAction = false;
                });
                alert.SetCancelable(false);
                if (!IsFinishing)
                {
                    alert.Show();
                }
            });
        }

        /// <summary>
        /// Registers at runtime for adapter state changes, which is how BluetoothStatusChange
        /// receives them; OnDestroy unregisters it.
        /// </summary>
        private void InitBluetoothBroadcastReceiver()
        {
            var statusChange = new IntentFilter();
            statusChange.AddAction(BluetoothAdapter.ActionStateChanged);
            RegisterReceiver(this.bluetoothStatusStatusChangeReceiver, statusChange);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.SettingsMenu, menu);
            return true;
        }

        /// <summary>
        /// Any menu item closes the screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Finish();
            return true;
        }

        /// <summary>
        /// Analytics start and stop reports follow the activity's visible lifetime.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        /// <summary>
        /// Unregistering a receiver that is not registered throws; here the exception is only
        /// logged.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            try
            {
                if (this.bluetoothStatusStatusChangeReceiver != null)
                {
                    this.UnregisterReceiver(this.bluetoothStatusStatusChangeReceiver);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Stops the background search while the screen is hidden and forgets the offered device,
        /// so a later report of the same id is treated as new.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            AndHUD.Shared.Dismiss();
            this.HandlingSystemEvent();
            this.ResetDeviceValue();
        }

        /// <summary>
        /// Ignored while a scan or removal is pending, the same as BackToDashboard.
        /// </summary>
        public override void OnBackPressed()
        {
            if (this.isWaitingAction)
            {
                return;
            }           

            base.OnBackPressed();
            this.ResetDeviceValue();
        }

        /// <summary>
        /// Stops any running search, then shows the remove button for each device type the login
        /// user already has. A type with no device gets no message, so its views keep their current
        /// visibility.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            this.HandlingSystemEvent();

            // Each message replaces the whole state of its side. For example, a user with only a
            // scale gets a single scale message with only the remove button visible, and the band
            // side is left untouched.
            if (GlobalBundle.loginReturn.User.Devices.Count > 0)
            {
                if (GlobalBundle.loginReturn.User.Devices.Any(p => p.DeviceTypeId == (int)Pivotal.Core.BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE))
                {
                    var viewState = new ScaleStatus()
                    {
                        ShowRemoveScaleButton = true
                    };
                    mHandler.ObtainMessage(
                        MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                }

                if (GlobalBundle.loginReturn.User.Devices.Any(p => p.DeviceTypeId == (int)Pivotal.Core.BluetoothConstant.DeviceType.DEVICE_TYPE_BAND))
                {
                    var viewState = new BandStatus()
                    {
                        ShowRemoveBandButton = true
                    };
                    mHandler.ObtainMessage(
                        MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                }
            }
        }

        /// <summary>
        /// Stops the search but keeps the connection, if the shared manager exists; errors are only
        /// logged.
        /// </summary>
        private void HandlingSystemEvent()
        {
            if (BluetoothHelper.GlobalBandBluetoothManager != null)
            {
                try
                {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                }
            }
        }

        /// <summary>
        /// Finishes the screen when the device has no Bluetooth adapter; otherwise asks the system
        /// to turn Bluetooth on if it is off.
        /// </summary>
        private void InitializeComponents()
        {
            // Verify the bluetooth
            BluetoothAdapter mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (mBluetoothAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                this.Finish();
                return;
            }

            if (!mBluetoothAdapter.IsEnabled)
            {
                var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                this.StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
        }

        #endregion GlobalMethods

        #region ScanBand

        /// <summary>
        /// Clears deviceCode first so a device rejected earlier can be offered again, then starts
        /// the shared manager's search with an empty list and ScanningResult as the callback.
        /// </summary>
        private void ScanDevices(BluetoothConstant.DeviceType deviceType)
        {

            this.deviceCode = string.Empty;
            BluetoothHelper.GlobalBandBluetoothManager.SearchAndKeepConnection(new List<string>(),
                this.ScanningResult, deviceType);

        }

        /// <summary>
        /// Handles a band scan timeout: it tells the user, stops the search and counts the failure
        /// toward a Bluetooth restart, all on the UI thread.
        /// </summary>
        public void ScanBandTimedOut()
        {
            this.RunOnUiThread(() =>
            {

                Toast.MakeText(this, "No band found. Please try again.", ToastLength.Long).Show();
                AndHUD.Shared.Dismiss();
                try
                {
                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                    }
                    // The counter is persisted, so failures add up across scans. With a limit of
                    // 3, the first three failures store 1, 2 and 3; the fourth finds 3, stores 0
                    // and restarts Bluetooth.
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

                        // DISABLE BLUETOOTH
                        DisableBluetooth();
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                }
            });
        }

        /// <summary>
        /// Dispatches one search result. Success goes to FoundBandDevice or FoundScaleDevice by
        /// device type. Fail resets the matching side of the screen and shows a not-found dialog.
        /// Any other status is ignored.
        /// </summary>
        private void ScanningResult(BluetoothResponse response)
        {
            switch (response.StatusCode)
            {
                case BluetoothConstant.BluetoothStatus.Success:
                    if (response.DeviceType.Equals(BluetoothConstant.DeviceType.DEVICE_TYPE_BAND))
                    {
                        this.FoundBandDevice(response.BluetoothId, response.DeviceId);
                    }
                    else if (response.DeviceType.Equals(BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE))
                    {
                        // Blocks the callback's thread for one second before the scale is offered.
                        Thread.Sleep(1000);
                        this.FoundScaleDevice(response.BluetoothId, response.DeviceId);
                    }

                    // Cleared on any success, so the screen can be left while the verification
                    // dialog is open.
                    isWaitingAction = false;

                    break;

                case BluetoothConstant.BluetoothStatus.Fail:
                    {

                        isWaitingAction = false;
                        if (response.DeviceType.Equals(BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE))
                        {
                            this.isScanningScale = false;
                            this.RunOnUiThread(() =>
                            {
                                // A scale failure returns straight to the add button.
                                var viewState = new ScaleStatus()
                                {
                                    ShowAddScaleButton = true
                                };
                                mHandler.ObtainMessage(
                                    MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();

                                // Its OK button only dismisses the progress overlay, through
                                // ClosePopupNotFoundScale.
                                var alert = new AlertDialog.Builder(this);
                                alert.SetTitle("Scale not found");
                                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                alert.SetMessage("Stand on scale to make sure the Scale is on.");
                                alert.SetNegativeButton("Ok", (ss, ee) =>
                                {
                                    this.ClosePopupNotFoundScale();
                                });
                                if (!this.IsFinishing)
                                {
                                    alert.Show();
                                }
                            });
                        }
                        else if (response.DeviceType.Equals(BluetoothConstant.DeviceType.DEVICE_TYPE_BAND))
                        {
                            this.isScaningBand = false;
                            this.RunOnUiThread(() =>
                            {
                                // A band failure shows the not-added panel first; the delayed
                                // ResetUIWhenAddBandFail below swaps it for the add button after
                                // 5000 ms.
                                var viewState = new BandStatus()
                                {
                                    ShowBandNotAddState = true
                                };
                                mHandler.ObtainMessage(
                                    MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();

                                var alert = new AlertDialog.Builder(this);
                                alert.SetTitle("Add band");
                                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                alert.SetMessage("Band not found.");
                                alert.SetNegativeButton("Ok", (ss, ee) =>
                                {
                                    this.ClosePopupNotFoundScale();
                                });
                                if (!this.IsFinishing)
                                {
                                    alert.Show();
                                }
                            });

                            this.mHandler.PostDelayed(this.ResetUIWhenAddBandFail, 5000);
                        }
                        else if (response.DeviceType.Equals(BluetoothConstant.DeviceType.DEVICE_TYPE_NONE))
                        {
                            // A failure with no device type does not say which scan failed, so the
                            // scan flags decide which side is reset and which dialog is shown.
                            // Each flag is cleared after its dialog is queued.
                            if (this.isScaningBand)
                            {
                                this.ResetUIWhenAddBandFail();
                                this.RunOnUiThread(() =>
                                {
                                    var alert = new AlertDialog.Builder(this);
                                    alert.SetTitle("Add band");
                                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    alert.SetMessage("Band not found.");
                                    alert.SetNegativeButton("Ok", (ss, ee) =>
                                    {
                                        this.ClosePopupNotFoundScale();
                                    });
                                    if (!this.IsFinishing)
                                    {
                                        alert.Show();
                                    }
                                });

                                this.isScaningBand = false;
                            }

                            if (this.isScanningScale)
                            {
                                this.ResetUIWhenAddScaleFail();
                                this.RunOnUiThread(() =>
                                {
                                    var alert = new AlertDialog.Builder(this);
                                    alert.SetTitle("Add scale");
                                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    alert.SetMessage("Scale not found.");
                                    alert.SetNegativeButton("Ok", (ss, ee) =>
                                    {
                                        this.ClosePopupNotFoundScale();
                                    });
                                    if (!this.IsFinishing)
                                    {
                                        alert.Show();
                                    }
                                });

                                this.isScanningScale = false;
                            }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Offers a found scale to the user. An empty id counts as a failed scan, and a repeat of
        /// the id already offered is ignored. Otherwise a dialog asks whether the scale shows the
        /// Bluetooth icon: Yes registers it, No resumes the search after a second, and Cancel stops
        /// the search.
        /// </summary>
        private void FoundScaleDevice(string alternativeAddress, string systemId)
        {

            if (string.IsNullOrEmpty(systemId))
            {
                this.RunOnUiThread(() =>
                {
                    
                    var viewState = new ScaleStatus()
                    {
                        ShowAddScaleButton = true
                    };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        this.deviceCode = string.Empty;
                    }

                });

                // Same persisted restart counting as ScanBandTimedOut, but run on the calling
                // thread while the view reset is queued to the UI thread.
                this.restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();
                if (this.restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                {
                    this.restartBluetoothCount++;
                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);
                }
                else
                {

                    this.restartBluetoothCount = 0;
                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);

                    // DISABLE BLUETOOTH
                    this.DisableBluetooth();
                }

                return;
            }

            // The search may report the same scale repeatedly while the dialog is up; only the
            // first report opens a dialog.
            if (systemId == this.deviceCode)
            {
                return;
            }

            // Stored before the dialog so repeats are suppressed and a Yes answer registers this
            // id.
            this.deviceCode = systemId;

            this.RunOnUiThread(() =>
            {
                AndHUD.Shared.Dismiss();
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle("Scale Verification");
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetMessage("Do you see the bluetooth icon on your scale?");
                alert.SetNegativeButton("Yes", (ss, ee) =>
                {
                    var viewState = new ScaleStatus()
                    {
                        ShowSyncingScaleState = true
                    };

                    // Shows the syncing panel alone while registration runs.
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();

                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopScanForDevice();
                    }
                    // The server call runs off the UI thread; view changes go through mHandler
                    // messages, which are handled on the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // DeviceId is sent as 0, and DeviceCode is the value of the deviceCode
                            // field at the moment the task runs.
                            device = new Device()
                            {
                                DeviceId = 0,
                                DeviceCode = deviceCode,
                                DeviceTypeId = (int)BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE
                            };

                            var registerResult = ServiceHandler.Instance.RegisterDevice(GlobalBundle.session.SessionId, device);

                            if (registerResult)
                            {
                                // The added panel shows for two seconds, then the remove button
                                // alone.
                                viewState = new ScaleStatus()
                                {
                                    ShowScaleAddedState = true
                                };

                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                                Thread.Sleep(2000);

                                viewState = new ScaleStatus()
                                {
                                    ShowRemoveScaleButton = true
                                };

                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();

                                isScanningScale = false;

                                // Any scale already in the list is replaced: Where builds a new
                                // list without scales, the new list is assigned back, and the new
                                // device is added, so the list ends with exactly one scale.
                                if (GlobalBundle.localUser != null && GlobalBundle.localUser.Devices != null)
                                {
                                    if (GlobalBundle.localUser.Devices.Any(i => i.DeviceTypeId == (int)BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE))
                                    {
                                        GlobalBundle.localUser.Devices = GlobalBundle.localUser.Devices.Where(i => i.DeviceTypeId != (int)BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE).ToList();
                                        GlobalBundle.localUser.Devices.Add(device);
                                    }
                                    else
                                    {
                                        GlobalBundle.localUser.Devices.Add(device);
                                    }
                                }

                                // The login user's list gets the same replacement; OnResume and
                                // the remove handlers read that list.
                                if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
                                {
                                    if (GlobalBundle.loginReturn.User.Devices.Any(i => i.DeviceTypeId == (int)BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE))
                                    {
                                        GlobalBundle.loginReturn.User.Devices = GlobalBundle.loginReturn.User.Devices.Where(i => i.DeviceTypeId != (int)BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE).ToList();
                                        GlobalBundle.loginReturn.User.Devices.Add(device);
                                    }
                                    else
                                    {
                                        GlobalBundle.loginReturn.User.Devices.Add(device);
                                    }
                                }

                                // The local database record is inserted or updated before the
                                // scale is configured.
                                DbDevice deviceDB = Converter.ToDBContract(device);
                                DatabaseHelper.InsertOrUpdateDevice(deviceDB);

                                // Sends the user's profile to the new scale, queued to the UI
                                // thread.
                                SetSettingOnScale(deviceDB.DeviceCode);
                                isScanningScale = false;
                            }
                            else
                            {
                                // When registration is refused, the not-added panel shows for two
                                // seconds, then the add button.
                                isScanningScale = false;
                                viewState = new ScaleStatus()
                                {
                                    ShowScaleNotAddState = true
                                };

                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                                Thread.Sleep(2000);
                                viewState = new ScaleStatus()
                                {
                                    ShowAddScaleButton = true
                                };

                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                            }
                        }
                        catch (Exception exc)
                        {
                            // On an exception the not-added panel stays until
                            // HideMessageOfScanScalefailed shows the add button 5000 ms later, and
                            // the offered id is forgotten.
                            Console.WriteLine(exc.ToString());
                            viewState = new ScaleStatus()
                            {
                                ShowScaleNotAddState = true
                            };
                            mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                            mHandler.PostDelayed(HideMessageOfScanScalefailed, 5000);
                            this.isScanningScale = false;

                            this.ResetDeviceValue();
                        }
                    });
                });
                alert.SetNeutralButton("No", (ss, ee) =>
                {
                    // No keeps deviceCode, so if the same scale is reported again it is still
                    // ignored, and the resumed search can offer another one.
                    this.mHandler.PostDelayed(this.ContinueFindDevice, 1000);
                });
                // Cancel stops the search, returns to the add button, forgets the offered id and
                // ends the scale scan.
                alert.SetPositiveButton("Cancel", (ss, ee) =>
                {
                    this.RunOnUiThread(() =>
                    {
                        if (BluetoothHelper.GlobalBandBluetoothManager != null)
                        {
                            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        }

                    });
                    var viewState = new ScaleStatus()
                    {
                        ShowAddScaleButton = true
                    };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                    this.ResetDeviceValue();
                    this.isScanningScale = false;
                });
                if (!this.IsFinishing)
                {
                    alert.Show();
                }

            });
        }

        /// <summary>
        /// Builds the setup bytes for the scale from the user's id, height, gender, age, weight and
        /// unit system, and sends them through the shared manager to deviceId. The whole method
        /// body is queued to the UI thread.
        /// </summary>
        private void SetSettingOnScale(string deviceId)
        {
            this.RunOnUiThread(() =>
            {
                GalriVel.User user = GlobalBundle.localUser;

                int age = 1; // Age must be greater than 0
                if (!string.IsNullOrEmpty(user.DateOfBirth))
                {
                    DateTime dateOfBirth;
                    DateTime.TryParse(user.DateOfBirth, out dateOfBirth);
                    // A failed TryParse leaves DateTime.MinValue, whose year is 1, so year 1 means
                    // "no date". Someone whose birthday has not yet come this year is a year
                    // younger than the plain year difference.
                    if (dateOfBirth.Year > 1)
                    {
                        // For a year difference of 30 with the birthday still ahead this year,
                        // AddYears(30) lands after today and the age becomes 29.
                        age = DateTime.Now.Year - dateOfBirth.Year;
                        if (dateOfBirth.Date.AddYears(age) > DateTime.Today)
                            age--;
                    }
                }
                // Any stored unit other than exactly Imperial, including none, counts as metric.
                bool isMetric = UserDefaultsHelper.GetMeasurementUnit() != "Imperial";// --Is Metric measurement unit
                // Height is truncated to a whole number, so 175.8 becomes 175. It is replaced
                // below by the database user's height when that height is positive.
                int height = (int)user.HeightMetric.Value;

                // Weight is sent in hundredths, so 72.5 becomes 7250. If today's last weight gives
                // zero, the login user's metric weight is used instead, scaled the same way.
                int weight = (int)(DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value * 100);
                if (weight == 0)
                {
                    weight = (int)(GlobalBundle.loginReturn.User.WeightMetric * 100);
                }

                DBUser currentUser = DatabaseHelper.GetCurrentUser();

                if (currentUser != null && currentUser.Height > 0)
                {
                    height = (int)currentUser.Height;
                }
                byte[] data = CommonBusiness.GetDataToSetupScale(user.UserId.Value, height, user.Gender.Value, age, 90, 90, weight, isMetric);

                // The target id is set on the shared manager first; the data is then sent with no
                // callback.
                BluetoothHelper.GlobalBandBluetoothManager.DeviceId = deviceId;
                BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale(data, null);

            });
        }

        /// <summary>
        /// Band counterpart of FoundScaleDevice, with the same failure counting for an empty id,
        /// the same suppression of repeats and the same Yes, No and Cancel dialog. On Yes the
        /// manager stops its keep-connection search, passing the current settings and unit arrays,
        /// and the band is registered on a background task.
        /// </summary>
        private void FoundBandDevice(string alternativeAddress, string systemId)
        {
            // An empty id shows the not-added panel, resets to the add button after 5000 ms, and
            // counts toward a Bluetooth restart.
            if (string.IsNullOrEmpty(systemId))
            {
                this.RunOnUiThread(() =>
                {
                    var viewState = new BandStatus()
                    {
                        ShowBandNotAddState = true
                    };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                    this.mHandler.PostDelayed(this.ResetUIWhenAddBandFail, 5000);

                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        this.deviceCode = string.Empty;
                    }
                });

                this.restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();

                if (this.restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                {
                    this.restartBluetoothCount++;
                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);
                }
                else
                {
                    this.restartBluetoothCount = 0;
                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);

                    // DISABLE BLUETOOTH
                    this.DisableBluetooth();
                }

                return;
            }

            // Repeated reports of the band already offered are ignored while its dialog is up.
            if (systemId == this.deviceCode)
            {
                return;
            }

            this.deviceCode = systemId;

            this.RunOnUiThread(() =>
            {
                AndHUD.Shared.Dismiss();
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle("Band Verification");
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetMessage("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
                alert.SetNegativeButton("Yes", (ss, ee) =>
                {
                    var viewState = new BandStatus()
                    {
                        ShowSyncingBandState = true
                    };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();

                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        // The settings and units arrays are read from user defaults at the moment
                        // Yes is tapped.
                        BluetoothHelper.GlobalBandBluetoothManager.StopKeepConnectionAndResetTime(UserDefaultsHelper.GetSettingsArray(false),
                            UserDefaultsHelper.GetUnitsArray(this));
                    }

                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            device = new Device()
                            {
                                DeviceId = 0,
                                DeviceCode = deviceCode,
                                DeviceTypeId = (int)BluetoothConstant.DeviceType.DEVICE_TYPE_BAND,
                            };

                            var registerResult = ServiceHandler.Instance.RegisterDevice(GlobalBundle.session.SessionId, device);

                            if (registerResult)
                            {
                                // Same replace-then-add update as for the scale, so each list ends
                                // with exactly one band.
                                if (GlobalBundle.localUser != null && GlobalBundle.localUser.Devices != null)
                                {
                                    if (GlobalBundle.localUser.Devices.Any(i => i.DeviceTypeId == (int)BluetoothConstant.DeviceType.DEVICE_TYPE_BAND))
                                    {
                                        GlobalBundle.localUser.Devices = GlobalBundle.localUser.Devices.Where(i => i.DeviceTypeId != (int)BluetoothConstant.DeviceType.DEVICE_TYPE_BAND).ToList();
                                        GlobalBundle.localUser.Devices.Add(device);
                                    }
                                    else
                                    {
                                        GlobalBundle.localUser.Devices.Add(device);
                                    }
                                }

                                if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
                                {
                                    if (GlobalBundle.loginReturn.User.Devices.Any(i => i.DeviceTypeId == (int)BluetoothConstant.DeviceType.DEVICE_TYPE_BAND))
                                    {
                                        GlobalBundle.loginReturn.User.Devices = GlobalBundle.loginReturn.User.Devices.Where(i => i.DeviceTypeId != (int)BluetoothConstant.DeviceType.DEVICE_TYPE_BAND).ToList();
                                        GlobalBundle.loginReturn.User.Devices.Add(device);
                                    }
                                    else
                                    {
                                        GlobalBundle.loginReturn.User.Devices.Add(device);
                                    }
                                }

                                DbDevice deviceDB = Converter.ToDBContract(device);
                                DatabaseHelper.InsertOrUpdateDevice(deviceDB);

                                // Reset service sync date to sync latest step from band to server.
                                UserDefaultsHelper.SetServiceSyncDate(string.Empty);

                                // The remove button appears only after 5000 ms, and isScaningBand
                                // stays set until then, so scale taps are ignored in the meantime.
                                mHandler.PostDelayed(this.ShowUIWhenAddBandSuccess, 5000);
                            }
                            else
                            {
                                // When registration is refused: the not-added panel shows, the
                                // band scan ends, and the add button returns after 5000 ms.
                                this.RunOnUiThread(() =>
                                {
                                    viewState = new BandStatus()
                                    {
                                        ShowBandNotAddState = true
                                    };
                                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                                });
                                this.isScaningBand = false;
                                this.mHandler.PostDelayed(this.ResetUIWhenAddBandFail, 5000);
                            }
                        }
                        catch (Exception exc)
                        {
                            // An exception takes the same path as a refusal and also forgets the
                            // offered id.
                            Console.WriteLine(exc.ToString());
                            this.RunOnUiThread(() =>
                            {
                                viewState = new BandStatus()
                                {
                                    ShowBandNotAddState = true
                                };
                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                            });

                            this.isScaningBand = false;
                            this.mHandler.PostDelayed(this.ResetUIWhenAddBandFail, 5000);
                            this.ResetDeviceValue();
                        }
                    });
                });
                alert.SetNeutralButton("No", (ss, ee) =>
                {
                    // As for the scale, deviceCode is kept, so this band is not offered again by
                    // the resumed search.
                    this.mHandler.PostDelayed(this.ContinueFindDevice, 1000);

                });
                // Cancel stops the search, shows the add button, ends the band scan and forgets
                // the offered id.
                alert.SetPositiveButton("Cancel", (ss, ee) =>
                {
                    this.RunOnUiThread(() =>
                    {
                        if (BluetoothHelper.GlobalBandBluetoothManager != null)
                        {
                            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        }

                        var viewState = new BandStatus()
                        {
                            ShowAddBandButton = true
                        };
                        mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                    });
                    this.isScaningBand = false;
                    this.ResetDeviceValue();
                });
                if (!this.IsFinishing)
                {
                    alert.Show();
                }
            });
        }

        /// <summary>
        /// Shows only the band add button; used directly and as a delayed callback after band
        /// failures.
        /// </summary>
        private void ResetUIWhenAddBandFail()
        {
            this.RunOnUiThread(() =>
            {
                var viewState = new BandStatus()
                {
                    ShowAddBandButton = true
                };
                mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
            });
        }

        /// <summary>
        /// Shows only the scale add button; used when a failure with no device type ends a scale
        /// scan.
        /// </summary>
        private void ResetUIWhenAddScaleFail()
        {
            this.RunOnUiThread(() =>
            {
                var viewState = new ScaleStatus()
                {
                    ShowAddScaleButton = true
                };
                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
            });

        }
        /// <summary>
        /// Delayed end of a successful band registration: shows only the remove button and ends the
        /// band scan.
        /// </summary>
        private void ShowUIWhenAddBandSuccess()
        {
            this.RunOnUiThread(() =>
            {
                var viewState = new BandStatus()
                {
                    ShowRemoveBandButton = true
                };
                mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();

                this.isScaningBand = false;
            });
        }

        /// <summary>
        /// Resumes the shared manager's search after the user answers No.
        /// </summary>
        private void ContinueFindDevice()
        {
            this.RunOnUiThread(() =>
            {
                BluetoothHelper.GlobalBandBluetoothManager.ResumeSearchAndKeepConnection();
            });
        }

        #endregion ScanBand

        /// <summary>
        /// Starts a scale scan unless a band scan is running. With no adapter it only shows a
        /// toast. With Bluetooth off it asks the system to enable it and starts no scan in this
        /// call.
        /// </summary>
        private void OnAddScaleButtonClicked(object sender, EventArgs e)
        {
            if (this.isScaningBand)
            {
                return;
            }

            // Verify the bluetooth
            BluetoothAdapter mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (mBluetoothAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            if (!mBluetoothAdapter.IsEnabled)
            {
                var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                this.StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
            else
            {
                // The stand-on-scale panel appears at once. The scan starts 500 ms later from a
                // background task that returns to the UI thread to set the flags and call
                // ScanDevices.
                this.stateStandOnScale.Visibility = ViewStates.Visible;

                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(500);
                    RunOnUiThread(() =>
                    {
                        this.isScanningScale = true;
                        this.isWaitingAction = true;
                        this.ScanDevices(BluetoothConstant.DeviceType.DEVICE_TYPE_SCALE);
                    });
                });
            }
        }

        /// <summary>
        /// Starts a band scan unless a scale scan is running. With no adapter it only shows a
        /// toast. With Bluetooth off it asks the system to enable it and starts no scan in this
        /// call.
        /// </summary>
        private void OnAddBandButtonClicked(object sender, EventArgs e)
        {
            if (this.isScanningScale)
            {
                return;
            }

            // Verify the bluetooth
            BluetoothAdapter mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (mBluetoothAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            if (!mBluetoothAdapter.IsEnabled)
            {
                var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                this.StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
            else
            {
                // The press-button panel appears at once; the flags are set and the scan starts
                // 500 ms later on the UI thread.
                this.statePressButtonOnBand.Visibility = ViewStates.Visible;

                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(500);
                    RunOnUiThread(() =>
                        {
                            this.isScaningBand = true;
                            this.isWaitingAction = true;
                            this.ScanDevices(BluetoothConstant.DeviceType.DEVICE_TYPE_BAND);
                        });
                });
            }
        }

        /// <summary>
        /// Applies a full scale state. Each view is visible only if its flag is true and is
        /// Invisible otherwise, so it keeps its layout space.
        /// </summary>
        private void HandlerMessageForScaleStates(ScaleStatus scaleStatus)
        {
            this.stateStandOnScale.Visibility = (scaleStatus.ShowStandOnScaleState) ? ViewStates.Visible : ViewStates.Invisible;
            this.stateSyncingScale.Visibility = (scaleStatus.ShowSyncingScaleState) ? ViewStates.Visible : ViewStates.Invisible;
            this.stateScaleNotAdded.Visibility = (scaleStatus.ShowScaleNotAddState) ? ViewStates.Visible : ViewStates.Invisible;
            this.stateScaleAdded.Visibility = (scaleStatus.ShowScaleAddedState) ? ViewStates.Visible : ViewStates.Invisible;
            this.addScaleButton.Visibility = (scaleStatus.ShowAddScaleButton) ? ViewStates.Visible : ViewStates.Invisible;
            this.removeScaleButton.Visibility = (scaleStatus.ShowRemoveScaleButton) ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Applies a full band state in the same way; a flag left false hides its view.
        /// </summary>
        private void HandlerMessageForBandStates(BandStatus bandStatus)
        {
            this.statePressButtonOnBand.Visibility = (bandStatus.ShowPressButtonOnBand) ? ViewStates.Visible : ViewStates.Invisible;
            this.stateBandNotAdd.Visibility = (bandStatus.ShowBandNotAddState) ? ViewStates.Visible : ViewStates.Invisible;
            this.stateSyncingBand.Visibility = (bandStatus.ShowSyncingBandState) ? ViewStates.Visible : ViewStates.Invisible;
            this.addBandButton.Visibility = (bandStatus.ShowAddBandButton) ? ViewStates.Visible : ViewStates.Invisible;
            this.removeBandButton.Visibility = (bandStatus.ShowRemoveBandButton) ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Forgets the offered device, so the next report with the same id opens a dialog again.
        /// </summary>
        private void ResetDeviceValue()
        {
            this.deviceCode = string.Empty;
            this.address = string.Empty;
        }

        /// <summary>
        /// Shows the scale add button; posted 5000 ms after a registration exception.
        /// </summary>
        private void HideMessageOfScanScalefailed()
        {
            this.RunOnUiThread(() =>
            {
                var viewState = new ScaleStatus()
                {
                    ShowAddScaleButton = true
                };
                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
            });

        }

        /// <summary>
        /// OK action of every not-found dialog: it dismisses the shared progress overlay.
        /// </summary>
        private void ClosePopupNotFoundScale()
        {
            AndHUD.Shared.Dismiss();
        }

        /// <summary>
        /// Runs on the UI thread for messages posted through mHandler. Obj is cast according to the
        /// What code, so a sender must pair MSG_UPDATE_STATUS_SCALE with ScaleStatus and
        /// MSG_UPDATE_STATUS_BAND with BandStatus, or the cast throws. Returning false lets the
        /// handler's own handleMessage run after this one.
        /// </summary>
        public bool HandleMessage(Message msg)
        {
            switch (msg.What)
            {
                case MSG_UPDATE_STATUS_SCALE:
                    ScaleStatus scaleStatus = (ScaleStatus)msg.Obj;
                    this.HandlerMessageForScaleStates(scaleStatus);
                    break;
                case MSG_UPDATE_STATUS_BAND:
                    BandStatus bandStatus = (BandStatus)msg.Obj;
                    this.HandlerMessageForBandStates(bandStatus);
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// View state carried in Message.Obj, which holds a Java object, hence the base class. Each
        /// flag defaults to false, so a new instance with one flag set hides every other scale
        /// view.
        /// </summary>
        private class ScaleStatus : Java.Lang.Object
        {
            public bool ShowStandOnScaleState;
            public bool ShowSyncingScaleState;
            public bool ShowScaleNotAddState;
            public bool ShowScaleAddedState;
            public bool ShowAddScaleButton;
            public bool ShowRemoveScaleButton;
        }

        /// <summary>
        /// Band view state for Message.Obj. Unset flags are false, so each instance describes the
        /// whole band side of the screen.
        /// </summary>
        private class BandStatus : Java.Lang.Object
        {
            public bool ShowPressButtonOnBand;
            public bool ShowSyncingBandState;
            public bool ShowBandNotAddState;
            public bool ShowAddBandButton;
            public bool ShowRemoveBandButton;
        }

        /// <summary>
        /// Restarts Bluetooth after an automatic switch-off and marks Bluetooth usable again when
        /// the adapter is on. It acts only on adapter state-change intents; any other action,
        /// including boot completed from the attribute filter, does nothing.
        /// </summary>
        [BroadcastReceiver(Enabled = true)]
        [IntentFilter(new string[] { Intent.ActionBootCompleted })]
        private class BluetoothStatusChange : BroadcastReceiver
        {
            public DeviceManagerActivity Activity;

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    // A missing extra gives -1, which matches neither case.
                    int state = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                    switch ((State)state)
                    {
                        case State.On:
                            if (this.Activity != null)
                            {
                                this.Activity.canUseBluetooth = true;
                            }
                            break;
                        case State.Off:
                            // An off state caused by DisableBluetooth turns the adapter back on
                            // once and clears the flag; an off state from anywhere else is left
                            // alone.
                            if (this.Activity.isAutoTurnOffBluetooth)
                            {
                                this.Activity.EnableBluetooth();
                                this.Activity.isAutoTurnOffBluetooth = false;
                            }
                            break;
                    }
                }
            }
        }
    }
}
