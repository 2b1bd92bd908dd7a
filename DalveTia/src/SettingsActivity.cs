/*
 * Runs the settings screen: the unit system, four notification switches, and actions for the
 * user's band and scale. OnCreate binds the views and registers the nested Bluetooth state
 * receiver. When a network is available, it also loads the server's settings on a pool thread into
 * the stored defaults, then shows them on the UI thread. The switch and radio handlers write each
 * change to the stored defaults at once. The save menu sends the current controls to the server
 * from a worker thread, configures the first scale, and reschedules the main screen's daily alarm
 * from the stored values. Band time reset, scale reset and the replacement-band search all go
 * through BluetoothHelper.GlobalBandBluetoothManager, whose callbacks come back to methods here
 * that switch to the UI thread; repeated failed scans turn Bluetooth off and on, and
 * canUseBluetooth blocks the Bluetooth buttons until the receiver reports the adapter on again.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using GalriVel;
using Pivotal.Core;
using DalveTia.Activities;
using Android.Bluetooth;
using DalveTia.Bluetooth;
using Pivotal;
using Android.Content.PM;
using Android.Util;

namespace DalveTia
{
    /// <summary>
    /// The attribute locks the screen to portrait. ownDeviceCode, deviceCodeString,
    /// bluetoothAddressString and the Bluetooth flags below are written from dialog handlers,
    /// lifecycle methods and Bluetooth callbacks alike, so changing one path means checking every
    /// other writer of the same field.
    /// </summary>
    [Activity (Label = "SettingsActivity", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class SettingsActivity : BaseActivity
	{
		/// <summary>
		/// The imperial button's Checked state decides the unit sent to the server on save; the
		/// metric button is only read through the radio group's exclusivity.
		/// </summary>
		RadioButton imperialRadioButton;
		RadioButton metricRadioButton;
		RadioGroup radioGroup;
        ISharedPreferences prefs;
        ISharedPreferencesEditor editor;
        /// <summary>
        /// Created with the parameterless constructor while the activity is built, so it posts to
        /// the looper of that thread; FoundDevice uses it to delay resuming the band search.
        /// </summary>
        Handler mHandler = new Handler();
        Handler mHandlerRestartBluetooth = new Handler();
        Button resetTimeButton;
        Button deleteAccountButton;
        Button replaceBandButton;
        Switch isDailyNotificationSwitch;
        Switch isDailyWeightNotificationSwitch;
        Switch isSyncSaveNotificationSwitch;
        Switch isCoachingNotificationSwitch;
        Intent alarmIntent;
        PendingIntent pendingIntent;
        AlarmManager alarmManager;

        /// <summary>
        /// Set true by the OK button of the reset-time dialog and false when a replacement search
        /// starts; WriteDoneAction shows its success toast only while it is true.
        /// </summary>
        bool isResetTimeOnBand;
        bool isConnectBand;
        /// <summary>
        /// True while a replacement-band search runs. OnPause stops the search when it is set, and
        /// the Error result, Yes and Cancel in the verification flow clear it.
        /// </summary>
        bool findingBand2Replace;
        /// <summary>
        /// Starts true. DisableBluetooth clears it and the receiver's On branch sets it again; the
        /// reset-time, replace and scale-reset handlers return at once while it is false.
        /// </summary>
        bool canUseBluetooth = true;

        /// <summary>
        /// Request code passed with every enable-Bluetooth prompt on this screen.
        /// </summary>
        const int REQUEST_ENABLE_BT = 2;
        /// <summary>
        /// System id of the band currently offered in the verification dialog. FoundDevice compares
        /// each found id with it to avoid offering the same band twice, and it is passed on as an
        /// extra to the replace screen.
        /// </summary>
        string deviceCodeString;
        /// <summary>
        /// Code of the device the current action targets: the band for reset time and for the
        /// search exclusion, or the scale for a scale reset. Each action writes it again before
        /// use.
        /// </summary>
        string ownDeviceCode = string.Empty;
        /// <summary>
        /// Bluetooth address of the band offered in the verification dialog, sent as an extra to
        /// the replace screen.
        /// </summary>
        string bluetoothAddressString;
        PivotalTrackerIdentifierWriteCallback identCallback;
        bool isShowToastResetTimeSuccess = false;
        /// <summary>
        /// Counts consecutive failed scans and is shared by FoundDevice and ScanBandTimedOut. If
        /// the limit were 3, the first three failures raise it to 3, and the fourth resets it to 0
        /// and restarts Bluetooth.
        /// </summary>
        int restartBluetoothCount = 0;
        /// <summary>
        /// Public so the nested receiver can read and clear it when the Off state arrives.
        /// </summary>
        public bool isAutoTurnOffBluetooth = false;
        /// <summary>
        /// Created in OnCreate and unregistered in OnDestroy; the same instance must be used for
        /// both calls.
        /// </summary>
        BluetoothStatusChange bluetoothStatusChangeReceiver;

        /// <summary>
        /// Android builds activities through this parameterless constructor; all view setup happens
        /// in OnCreate.
        /// </summary>
        public SettingsActivity()
        {
        }

        /// <summary>
        /// Despite the name, this toggles the adapter: when it is off it is turned on. Turning it
        /// off blocks all Bluetooth buttons on this screen until the receiver sees it back on.
        /// </summary>
        public void DisableBluetooth()
        {
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                // The flags are set only after Disable returns, so a thrown Disable leaves both
                // flags unchanged and the buttons usable.
                try
                {
                    BluetoothAdapter.DefaultAdapter.Disable();
                    // Cleared here and set again only when the broadcast receiver sees the adapter
                    // report On.
                    canUseBluetooth = false;
                    // Tells the receiver that this turn-off came from here, so it turns Bluetooth
                    // back on when the Off state arrives.
                    isAutoTurnOffBluetooth = true;
                }
                catch (Exception ex)
                {
                    
                }
            }
            else
            {
                // When the adapter is already off, it is only turned on; canUseBluetooth and
                // isAutoTurnOffBluetooth keep their values.
                try
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }
                catch (Exception ex)
                {
                    
                }
            }
        }

        /// <summary>
        /// The receiver calls this when the Off state of an automatic restart arrives. It turns the
        /// adapter on only if it is off, and any exception is dropped so that broadcast handling
        /// does not throw.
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
            catch (Exception ex)
            {
                
            }
        }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);
            // Dismisses any progress HUD still shown by the previous screen.
            AndroidHUD.AndHUD.Shared.Dismiss();

            SetContentView (Resource.Layout.SettingsLayout);
			// The custom action bar layout must be set before its title view is looked up below.
			ActionBar.SetCustomView (Resource.Layout.ActionBarCustomLayout);
			ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled (true);

            FindViewById<TextView>(Resource.Id.title).Text = "Settings";

            isDailyNotificationSwitch = FindViewById<Switch>(Resource.Id.dailyNotificationSwitch);
            isDailyWeightNotificationSwitch = FindViewById<Switch>(Resource.Id.dailyWeightNotificationSwitch);
            isSyncSaveNotificationSwitch = FindViewById<Switch>(Resource.Id.syncSaveNotificationSwitch);
            isCoachingNotificationSwitch = FindViewById<Switch>(Resource.Id.coachingNotificationSwitch);

            // The handlers are attached before any Checked value is set, so every later
            // programmatic change also passes through them.
            isDailyNotificationSwitch.CheckedChange += OnDailySwitchCheckedChange;
            isDailyWeightNotificationSwitch.CheckedChange += OnDailyWeightSwitchCheckedChange;
            isSyncSaveNotificationSwitch.CheckedChange += OnSyncSaveSwitchCheckedChange;
            isCoachingNotificationSwitch.CheckedChange += OnCoachingSwitchCheckedChange;

            // SetUpVariables must run here because OnResume, which always follows OnCreate, calls
            // RefreshView, and RefreshView needs the buttons found there.
            SetUpVariables();

            // The receiver gets a reference to this activity so it can clear canUseBluetooth and
            // turn Bluetooth back on after an automatic turn-off.
            bluetoothStatusChangeReceiver = new BluetoothStatusChange();
            bluetoothStatusChangeReceiver._activity = this;
            // Registration follows the _activity assignment, so the first state broadcast already
            // has the activity to update.
            InitBluetoothBroadcastReceiver(); 

            // Without a network, UpdateLayoutOnCurrentData is not called from here, so the
            // switches keep their layout state while the radio buttons already show the stored
            // unit.
            if (HelperMethods.IsNetworkConnectionOn(this, false))
            {
                AndroidHUD.AndHUD.Shared.Show(this, "Loading notification settings...", -1, AndroidHUD.MaskType.Clear);

                // The server call blocks, so it runs off the UI thread; GetNotificationsFromServer
                // goes back to the UI thread itself to update the switches and dismiss the HUD.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    GetNotificationsFromServer();
                });
            }

            // Reports the screen view to analytics on each creation.
            GoogleAnalyticsHelper.SendAppView(this);
        }


        private void InitBluetoothBroadcastReceiver()
        {
            // The filter carries only the adapter state-change action, so this registration
            // delivers nothing else to OnReceive.
            var filter = new IntentFilter();
            filter.AddAction("android.bluetooth.adapter.action.STATE_CHANGED");
            // Registered here and unregistered in OnDestroy, so the pair must stay in these two
            // lifecycle methods.
            RegisterReceiver (bluetoothStatusChangeReceiver, filter);
        }

        /// <summary>
        /// Any server failure is swallowed and a null result keeps the stored values, so the screen
        /// still shows the local settings.
        /// </summary>
        public void GetNotificationsFromServer()
        {
            // Starts null, so a thrown call and a null reply take the same path below.
            NotificationSetting notificationSettings = null;
            try
            {
                // Uses the global session id, so a session must exist before this screen loads.
                notificationSettings = ServiceHandler.Instance.GetNotificationsSetting(GlobalBundle.session.SessionId);
            }
            catch { }

            if (notificationSettings != null)
            {
                // The server uses 2 (MeasurementUnit.Imperial) for imperial; any other value is stored as metric.
                UserDefaultsHelper.SetMeasurementUnit(notificationSettings.UnitSystemType == (int)DBEnums.MeasurementUnit.Imperial ? "Imperial" : "Metric");
                // Booleans are stored as the strings "true" and "false", which every reader in
                // this class compares against exactly.
                UserDefaultsHelper.SetIsDailyHydrationNotification(notificationSettings.IsHydration ? "true" : "false");
                UserDefaultsHelper.SetIsDailyWeightNotification(notificationSettings.IsWeight ? "true" : "false");
                UserDefaultsHelper.SetIsSyncSaveNotification(notificationSettings.IsSyncNSave ? "true" : "false");
                UserDefaultsHelper.SetIsCoachingNotification(notificationSettings.IsCoaching ? "true" : "false");
            }

            // This runs even when the server call failed, so the switches then show whatever is
            // already stored.
            RunOnUiThread(() =>
            {
                // Setting Checked on the switches raises their CheckedChange handlers, which write
                // the same values back to the stored settings.
                UpdateLayoutOnCurrentData();

                AndroidHUD.AndHUD.Shared.Dismiss();
            });
        }


        public void SetSettingforScale()
        {
            // The scale setup is posted to the UI thread, so it runs after this method has
            // returned, while the save continues on the worker thread.
            RunOnUiThread(() =>
            {
                // The device list is read when the posted block runs on the UI thread, not when
                // SetSettingforScale is called.
                List<Device> devices = GlobalBundle.loginReturn.User.Devices;
                if (devices != null && devices.Count > 0)
                {
                    foreach (Device device in devices)
                    {
                        // Null entries and non-scale devices are skipped; the loop stops at the
                        // first scale.
                        if (device != null && device.DeviceTypeId == (int)DBEnums.DeviceType.Scale)
                        {
                            
                            User localUser = GlobalBundle.localUser;
                            // Default age when no birth date can be used.
                            int userAge = 1;
                            if (!string.IsNullOrEmpty(localUser.DateOfBirth))
                            {
                                DateTime dateOfBirth;
                                DateTime.TryParse(localUser.DateOfBirth, out dateOfBirth);
                                // A failed TryParse leaves DateTime.MinValue, whose year is 1, so
                                // this skips it.
                                if (dateOfBirth.Year > 1)
                                {
                                    // Age counts whole years, so someone born in December 1990
                                    // counts as 33 until December 2024. A missing or unparseable
                                    // date keeps the default of 1.
                                    userAge = DateTime.Now.Year - dateOfBirth.Year;
                                    if (dateOfBirth.Date.AddYears(userAge) > DateTime.Today)
                                        userAge--;
                                }
                            }

                            // Any stored unit other than the exact string "Imperial", including
                            // null, counts as metric.
                            bool isMetric = UserDefaultsHelper.GetMeasurementUnit() != "Imperial";
                            // The cast truncates toward zero, so a height of 175.9 becomes 175.
                            int userHeight = (int)localUser.HeightMetric.Value;

                            // Weight is sent in hundredths: 72.5 becomes 7250. A null last weight
                            // gives 0, which falls back to the login weight below.
                            int userWeight = (int)((DatabaseHelper.GetLastWeightForDate(DateTime.Now)?.Value ?? 0) * 100);

                            // Example: with no stored weight for today and a login weight of
                            // 80.25, the value sent becomes 8025.
                            if (userWeight == 0){
                                userWeight = (int)(GlobalBundle.loginReturn.User.WeightMetric * 100);
                            }

                            // A missing database user keeps the height taken from the local user.
                            DBUser dbUser = DatabaseHelper.GetCurrentUser();

                            // A stored height above zero replaces the height from the local user.
                            if (dbUser != null){
                                if(dbUser.Height > 0)
                                {
                                    userHeight = (int)dbUser.Height;
                                }
                            }

                            // The two 90 arguments are passed as they stand with no derivation
                            // here.
                            byte[] scaleData = CommonBusiness.GetDataToSetupScale(localUser.UserId.Value, userHeight, localUser.Gender.Value, userAge, 90, 90, userWeight, isMetric);
                            // DeviceId must be set before SetSettingOnScale so the manager targets
                            // this scale; the null callback means no result comes back to this
                            // screen.
                            BluetoothHelper.GlobalBandBluetoothManager.DeviceId = device.DeviceCode;
                            BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale(scaleData, null);

                            // Only the first scale in the device list is configured.
                            break;
                        }
                    }
                }
            });
        }


        public void SaveNotifications()
        {
            NotificationSetting notificationSettings = new NotificationSetting();
            // The unit is taken from the radio button, not from the stored setting, although the
            // click handlers keep both the same.
            if (imperialRadioButton.Checked)
            {
                notificationSettings.UnitSystemType = (int)DBEnums.MeasurementUnit.Imperial;
            }
            else
            {
                notificationSettings.UnitSystemType = (int)DBEnums.MeasurementUnit.Metric;
            }
            // The switches are read on the worker thread at save time. Their values already match
            // the stored defaults, because each change was written by its handler.
            notificationSettings.IsHydration = isDailyNotificationSwitch.Checked;
            notificationSettings.IsWeight = isDailyWeightNotificationSwitch.Checked;
            notificationSettings.IsSyncNSave = isSyncSaveNotificationSwitch.Checked;
            notificationSettings.IsCoaching = isCoachingNotificationSwitch.Checked;

            notificationSettings.NotificationSettingID = 0;
            notificationSettings.FitnessProfileID = 0;

            // This runs on the thread pool thread started by the save button, not on the UI
            // thread.
            SetSettingforScale();

            // A blocking network call; the settings are sent with IDs of zero.
            bool isSuccess = ServiceHandler.Instance.SaveNotificationsSetting(GlobalBundle.session.SessionId, notificationSettings);

            // A failed save reverts nothing locally; the stored values written by the handlers
            // stay as they are.
            if (isSuccess)
            {
                // Alarms are only changed if the main screen has already created its alarm
                // manager; otherwise only the server copy is updated.
                if (MainScreenActivity.alarmManager != null)
                {
                    // Each branch reads the stored values that the switch handlers wrote, not the
                    // switches themselves. Both "false" cancels the alarm; the other three pick
                    // which notification the alarm fires, rebuild the pending intent, then set it
                    // again.
                    if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "false"
                        && UserDefaultsHelper.GetIsDailyWeightNotification() == "false")
                    {
                        // Uses the main screen's static pending intent, so cancelling here stops
                        // the alarm that screen scheduled.
                        MainScreenActivity.alarmManager.Cancel(MainScreenActivity.pendingIntent);
                    }
                    else if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "false"
                        && UserDefaultsHelper.GetIsDailyWeightNotification() == "true")
                    {
                        // The option is stored as its integer value in string form.
                        UserDefaultsHelper.SetNotificationOption(((int)GlobalStrings.NotificationOption.Weight).ToString());
                        MainScreenActivity.UpdatePendingIntent ();

                        // Once the first notification has been shown, the next trigger moves to
                        // the following day, so saving does not fire a reminder again today.
                        if (UserDefaultsHelper.GetIsFirstNotification() == "false")
                        {
                            // Rtc uses wall-clock time and does not wake the device; IntervalDay
                            // repeats the alarm every day from the trigger time.
                            MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
                        }
                        else
                        {
                            // Before the first notification, the stored trigger time for today is
                            // used.
                            MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
                        }

                    }
                    else if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "true"
                        && UserDefaultsHelper.GetIsDailyWeightNotification() == "false")
                    {
                        // Hydration alone: same scheduling as the weight branch with a different
                        // option.
                        UserDefaultsHelper.SetNotificationOption(((int)GlobalStrings.NotificationOption.Hydration).ToString());
                        MainScreenActivity.UpdatePendingIntent ();

                        if (UserDefaultsHelper.GetIsFirstNotification() == "false")
                        {
                            MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
                        }
                        else
                        {
                            MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
                        }

                    }
                    else if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "true"
                        && UserDefaultsHelper.GetIsDailyWeightNotification() == "true")
                    {
                        // Both reminders on: one alarm carries the combined option.
                        UserDefaultsHelper.SetNotificationOption(((int)GlobalStrings.NotificationOption.Both).ToString());
                        MainScreenActivity.UpdatePendingIntent ();

                        if (UserDefaultsHelper.GetIsFirstNotification() == "false")
                        {
                            MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
                        }
                        else
                        {
                            MainScreenActivity.alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, MainScreenActivity.pendingIntent);
                        }

                    }
                }

                // A toast and the HUD must be touched on the UI thread because this runs on a
                // worker thread.
                RunOnUiThread(() =>
                {
                    AndroidHUD.AndHUD.Shared.Dismiss();
                    Toast.MakeText(this, "Notification settings successfully saved", ToastLength.Long).Show();
                });
            }
            else
            {
                // On failure the HUD is still dismissed, and the stored switch values are left as
                // they are.
                RunOnUiThread(() =>
                {
                    AndroidHUD.AndHUD.Shared.Dismiss();
                    Toast.MakeText(this, "Can not save notification settings", ToastLength.Long).Show();
                });
            }
        }


        /// <summary>
        /// Touches views, so callers must be on the UI thread; GetNotificationsFromServer posts it
        /// there.
        /// </summary>
        public void UpdateLayoutOnCurrentData()
        {
            // Any stored unit other than "Imperial" selects metric.
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
            {
                imperialRadioButton.Checked = true;
            }
            else
            {
                metricRadioButton.Checked = true;
            }

            // Any stored value other than the exact string "true", including null, turns the
            // switch off.
            isDailyNotificationSwitch.Checked = UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" ? true : false;
            isDailyWeightNotificationSwitch.Checked = UserDefaultsHelper.GetIsDailyWeightNotification() == "true" ? true : false;
            isSyncSaveNotificationSwitch.Checked = UserDefaultsHelper.GetIsSyncSaveNotification() == "true" ? true : false;
            isCoachingNotificationSwitch.Checked = UserDefaultsHelper.GetIsCoachingNotification() == "true" ? true : false;
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Dismissed so that a scanning or saving HUD does not stay over the next screen.
            AndroidHUD.AndHUD.Shared.Dismiss();

            // Clearing this lets the same band be offered again when the search restarts.
            deviceCodeString = "";
            try
            {
                // A search for a replacement band is stopped when leaving the screen so it does
                // not go on in the background.
                if (findingBand2Replace)
                {
                    // Errors from stopping the search are logged and the pause continues.
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        protected override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, so the device buttons follow the current device list, for
            // example after coming back from the replace screen.
            RefreshView();
        }

        private void RefreshView()
        {
            // Stays null when the user has no device of that type.
            string scaleDeviceCode = null;
            string bandDeviceCode = null;
            // Devices is read without a null check here, unlike the other device loops.
            if (GlobalBundle.loginReturn.User != null && GlobalBundle.loginReturn.User.Devices.Count > 0)
            {
                List<Device> devices = GlobalBundle.loginReturn.User.Devices;
                // With several devices of one type, the last one in the list wins; only whether a
                // code is null is used below.
                for (int i = 0; i < devices.Count; i++)
                {
                    Device device = devices[i];
                    // A scale enables the replace (scale reset) button, a band the reset time button.
                    if (device.DeviceTypeId == (int)DBEnums.DeviceType.Scale)
                    {
                        scaleDeviceCode = device.DeviceCode;
                    }
                    if (device.DeviceTypeId == (int)DBEnums.DeviceType.Band)
                    {
                        bandDeviceCode = device.DeviceCode;
                    }
                }
            }

            // Example: a user with only a band gets an enabled reset-time button and a gray,
            // disabled scale-reset button.
            if (bandDeviceCode == null)
            {
                resetTimeButton.Enabled = false;
                resetTimeButton.SetTextColor(Android.Graphics.Color.Gray);
            }
            else
            {
                resetTimeButton.Enabled = true;
                resetTimeButton.SetTextColor(Resources.GetColor(Resource.Color.appMainColorRevive));
            }

            if (scaleDeviceCode == null)
            {
                replaceBandButton.Enabled = false;
                replaceBandButton.SetTextColor(Android.Graphics.Color.Gray);
            }
            else
            {
                replaceBandButton.Enabled = true;
                replaceBandButton.SetTextColor(Resources.GetColor(Resource.Color.appMainColorRevive));
            }
        }


        protected override void OnStart()
        {
            base.OnStart();
            // Paired with ReportActivityStop in OnStop so that analytics tracks visible time.
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }
        protected override void OnStop()
        {
            base.OnStop();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            try
            {
                // A failure while unregistering is logged, not thrown, so OnDestroy always
                // completes.
                if (bluetoothStatusChangeReceiver != null)
                {
                    UnregisterReceiver(bluetoothStatusChangeReceiver);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The menu adds the save action handled below.
            MenuInflater.Inflate(Resource.Menu.save, menu);
            return true;
        }

        /// <summary>
        /// Any item other than save, including the Up button, closes the screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.saveButton)
            {
                SaveButtonClickEvent();
            }
            else
            {
                this.Finish();
            }
            return true;
        }

        public void SaveButtonClickEvent()
        {
            // The network check comes first, so no HUD or worker thread is started while offline.
            if (HelperMethods.IsNetworkConnectionOn(this, false))
            {
                // The HUD stays up until SaveNotifications dismisses it on success or failure.
                AndroidHUD.AndHUD.Shared.Show(this, "Saving notification settings...", -1, AndroidHUD.MaskType.Clear);

                // The blocking server save and the scale setup run on a pool thread to keep the UI
                // responsive.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    SaveNotifications();
                });
            }
            else
            {
                // Called on the UI thread from the menu handler, so the block runs at once.
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("No Internet connection");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Please check your connection and try again");
                    // OK only closes the dialog; the user must press save again.
                    alert.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    alert.Show();
                });
            }
        }

        void SetUpVariables()
        {
            imperialRadioButton = FindViewById<RadioButton>(Resource.Id.imperialRadioButton);
            metricRadioButton = FindViewById<RadioButton>(Resource.Id.metricRadioButton);
            radioGroup = FindViewById<RadioGroup>(Resource.Id.radioGroup);
            resetTimeButton = FindViewById<Button>(Resource.Id.resetTimeButton);
            deleteAccountButton = FindViewById<Button>(Resource.Id.deleteAccountButton);
            replaceBandButton = FindViewById<Button>(Resource.Id.replaceBandButton);

            // The radio buttons use Click, not CheckedChange, so only user taps store a unit.
            imperialRadioButton.Click += ImperialRadioButtonClick;
            metricRadioButton.Click += MetricRadioButtonClick;
            resetTimeButton.Click += ResetTimeButtonClick;
            deleteAccountButton.Click += DeleteAccountClick;
            // This button runs the scale reset, not the band replacement search.
            replaceBandButton.Click += ResetScale;

            // Checking a radio button here does not fire its Click handler, so loading the screen
            // does not store the unit again.
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
            {
                imperialRadioButton.Checked = true;
            }
            else
            {
                metricRadioButton.Checked = true;
            }
        }

        void ImperialRadioButtonClick(Object sender, EventArgs e)
        {
            // Stored at once, before the save; the server copy changes only when the user saves.
            UserDefaultsHelper.SetMeasurementUnit("Imperial");
            // Tells other screens to reload their values in the new unit.
            GlobalBundle.shouldBeRefreshed = true;
        }

        void MetricRadioButtonClick(Object sender, EventArgs e)
        {
            UserDefaultsHelper.SetMeasurementUnit("Metric");
            GlobalBundle.shouldBeRefreshed = true;
        }

        /// <summary>
        /// Result handler for ResetTimeOnDevice. It may arrive off the UI thread, so all UI work is
        /// posted.
        /// </summary>
        void ResultCallback (BluetoothResponse response)
        {
            RunOnUiThread(() =>
            {
                AndroidHUD.AndHUD.Shared.Dismiss();

                // Any status not listed leaves the HUD dismissed with no message.
                switch (response.StatusCode)
                {
                    case BluetoothConstant.BluetoothStatus.Successful:
                        Toast.MakeText (this, "Time successufully reset!", ToastLength.Long).Show ();
                        break;
                    case BluetoothConstant.BluetoothStatus.Error:
                        Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
                        break;
                    case BluetoothConstant.BluetoothStatus.NoDeviceFound:
                        // NoDeviceFound re-shows the progress HUD with the reset text instead of
                        // reporting an error.
                        AndroidHUD.AndHUD.Shared.Show (this, "Resetting time...", -1, AndroidHUD.MaskType.Clear);
                        break;
                }
            });
        }

        void ResetTimeButtonClick(Object sender, EventArgs e)
        {
            // False only while an automatic Bluetooth restart is under way.
            if (!canUseBluetooth)
            {
                return;
            }

            isShowToastResetTimeSuccess = true;

            // The first band in the list is used here, while ReplaceBand takes the last band.
            List<Device> devices = GlobalBundle.loginReturn.User.Devices;
            // Stays empty if the user has no wristband; the OK handler then does nothing.
            string deviceMac = string.Empty;
            if (devices != null && devices.Count > 0)
            {
                foreach (Device device in devices)
                {
                    if (device.DeviceTypeId == (int)DBEnums.DeviceType.Band)
                    {
                        ownDeviceCode = device.DeviceCode;
                        deviceMac = device.bluetoothAddress;
                        break;
                    }
                }
            }
            else
            {
                ownDeviceCode = string.Empty;
            }

            // DefaultAdapter is null on hardware without Bluetooth.
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            if (bluetoothAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            // When Bluetooth is off the user is only asked to turn it on; the reset must be
            // started again afterwards since no result handler continues it.
            if (!bluetoothAdapter.IsEnabled)
            {
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
            else
            {
                // Already on the UI thread from a click, so the dialog is built at once.
                RunOnUiThread(() =>
                {
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Reset time on band");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Are you sure you want to reset time on band?");
                    // OK is the neutral button; a blank device code makes it do nothing.
                    alert.SetNeutralButton("OK", (ss, ee) =>
                    {
                        if (!string.IsNullOrEmpty(ownDeviceCode))
                        {
                            // Marks this as a time reset so WriteDoneAction shows its success
                            // toast.
                            isResetTimeOnBand = true;
                            AndroidHUD.AndHUD.Shared.Show(this, "Scanning for device", -1, AndroidHUD.MaskType.Clear);

                            try
                            {
                                // DeviceId and BluetoothId are set before the reset so the manager
                                // connects to this band; the settings and unit arrays come from
                                // the stored defaults.
                                BluetoothHelper.GlobalBandBluetoothManager.DeviceId = ownDeviceCode;
                                BluetoothHelper.GlobalBandBluetoothManager.BluetoothId = deviceMac;
                                BluetoothHelper.GlobalBandBluetoothManager.ResetTimeOnDevice (UserDefaultsHelper.GetSettingsArray(false), UserDefaultsHelper.GetUnitsArray(this), ResultCallback);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    });
                    // Cancel stops any search while keeping an existing connection.
                    alert.SetNegativeButton("Cancel", (ss, ee) =>
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                    });
                    alert.Show();
                });
            }

            // Sent after the prompt or dialog, but not when the method returned early for blocked
            // or missing Bluetooth.
            GoogleAnalyticsHelper.SendUXClickEvent(this, "ResetTimeButtonClick");
        }

        /// <summary>
        /// Writes on every change, including those raised by UpdateLayoutOnCurrentData; the local
        /// variable shadows the field and reads the sender.
        /// </summary>
        void OnDailySwitchCheckedChange(object sender, Switch.CheckedChangeEventArgs e)
        {
            Switch isDailyNotificationSwitch = (Switch)sender;
            UserDefaultsHelper.SetIsDailyHydrationNotification (isDailyNotificationSwitch.Checked ? "true" : "false");
            // Logs the value read back from the stored defaults.
            Console.WriteLine ("UserDefaultsHelper " + UserDefaultsHelper.GetIsDailyHydrationNotification ());
        }

        /// <summary>
        /// Same pattern as the hydration switch, for the weight reminder.
        /// </summary>
        void OnDailyWeightSwitchCheckedChange(object sender, Switch.CheckedChangeEventArgs e)
        {
            Switch isDailyWeightNotificationSwitch = (Switch)sender;
            UserDefaultsHelper.SetIsDailyWeightNotification (isDailyWeightNotificationSwitch.Checked ? "true" : "false");
            Console.WriteLine ("UserDefaultsHelper " + UserDefaultsHelper.GetIsDailyWeightNotification ());
        }

        /// <summary>
        /// Same pattern, for sync-and-save notifications.
        /// </summary>
        void OnSyncSaveSwitchCheckedChange(object sender, Switch.CheckedChangeEventArgs e)
        {
            Switch isSyncSaveNotificationSwitch = (Switch)sender;
            UserDefaultsHelper.SetIsSyncSaveNotification (isSyncSaveNotificationSwitch.Checked ? "true" : "false");
            Console.WriteLine ("UserDefaultsHelper " + UserDefaultsHelper.GetIsSyncSaveNotification ());
        }

        /// <summary>
        /// Same pattern, for coaching notifications.
        /// </summary>
        void OnCoachingSwitchCheckedChange(object sender, Switch.CheckedChangeEventArgs e)
        {
            Switch isCoachingNotificationSwitch = (Switch)sender;
            UserDefaultsHelper.SetIsCoachingNotification (isCoachingNotificationSwitch.Checked ? "true" : "false");
            Console.WriteLine ("UserDefaultsHelper " + UserDefaultsHelper.GetIsCoachingNotification ());
        }

        void DeleteAccountClick(Object sender, EventArgs e)
        {
            // Called from a click on the UI thread; the dialog asks before anything is deleted.
            RunOnUiThread (() => {
                var alertDelete = new AlertDialog.Builder (this);
                alertDelete.SetTitle ("Delete account");
                alertDelete.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                alertDelete.SetMessage ("Are you sure you want to delete your Revive account?");
                alertDelete.SetPositiveButton ("OK", (ssDelete, eeDelete) => {
                    AndroidHUD.AndHUD.Shared.Show (this, "Loading...", -1, AndroidHUD.MaskType.Clear);

                    try {
                        // The blocking delete runs on its own thread, so every UI step inside it
                        // is posted back or handled by the HUD library.
                        new Thread (new ThreadStart (delegate {
                            try {
                                ServiceHandler.Instance.DeleteUser (GlobalBundle.session.SessionId);
                            } catch (Exception ex) {
                                // On a server error, the HUD is dismissed and the exception
                                // message is shown; no local data is touched.
                                RunOnUiThread (() => {
                                    AndroidHUD.AndHUD.Shared.Dismiss ();

                                    AlertDialog.Builder alert = new AlertDialog.Builder (this);
                                    alert.SetTitle ("Error");
                                    alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                                    alert.SetMessage (ex.Message);
                                    alert.SetPositiveButton ("OK", (ss, ee) => {
                                    });
                                    alert.Show ();
                                });

                                return;
                            }

                            // Local data, session and user globals are cleared only after the server
                            // delete succeeded; on failure the method returns before this.
                            DatabaseHelper.DeleteDatabaseIfItAlreadyExists ();
                            UserDefaultsHelper.ResetAllDefaults ();
                            // A fresh, empty database is created straight after the old one is
                            // removed, ready for the next sign-in.
                            DatabaseHelper.CreateDatabase ();
                            GlobalBundle.session = null;
                            GlobalBundle.deviceType = DBEnums.DeviceType.None;
                            GlobalBundle.newUser = null;
                            GlobalBundle.localUser = null;

                            // Started from the worker thread, after which the HUD is dismissed.
                            Intent go = new Intent (this, typeof(MainActivity));
                            // No Finish is called on this screen after starting MainActivity.
                            this.StartActivity (go);

                            AndroidHUD.AndHUD.Shared.Dismiss ();
                        })).Start ();

                    } catch (Exception ex) {
                        Console.WriteLine (ex.Message);
                    }
                });
                alertDelete.SetNegativeButton ("Cancel", (ss, ee) => {
                });
                alertDelete.Show ();
            });
        }

        /// <summary>
        /// Starts a search for a replacement band, blocked during an automatic Bluetooth restart
        /// like the other Bluetooth actions.
        /// </summary>
        void ReplaceBandButtonClick(Object sender, EventArgs e)
        {
            if (!canUseBluetooth)
            {
                return;
            }

            isShowToastResetTimeSuccess = false;
            // Cleared so the first band found is offered even if it matches a band seen in an
            // earlier search.
            deviceCodeString = string.Empty;
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            if (bluetoothAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            if (!bluetoothAdapter.IsEnabled)
            {
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
            else
            {
                // Marks this as a replacement, so a later WriteDoneAction shows no time-reset
                // toast.
                isResetTimeOnBand = false;
                ReplaceBand();
            }

            GoogleAnalyticsHelper.SendUXClickEvent(this, "ReplaceBandButtonClickEvent");
        }

        /// <summary>
        /// Picks the band to exclude, shows the scanning HUD and starts the search.
        /// </summary>
        void ReplaceBand()
        {
            List<Device> devices = GlobalBundle.loginReturn.User.Devices;
            if (devices != null && devices.Count > 0)
            {
                // The last wristband in the list is the one excluded from the search.
                Device device = devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
                if (device != null)
                {
                    ownDeviceCode = device.DeviceCode;
                }
            }
            else
            {
                ownDeviceCode = string.Empty;
            }

            // The HUD stays up until a band is offered, the search fails or the user cancels.
            AndroidHUD.AndHUD.Shared.Show(this, "Scanning for device", -1, AndroidHUD.MaskType.Clear);

            try
            {
                SearchAndKeepConnection();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void SearchAndKeepConnection()
        {
            // The user's current band is excluded so the search only offers other bands.
            var excludeDeviceIds = new List<string>();
            if (!string.IsNullOrEmpty(ownDeviceCode))
            {
                excludeDeviceIds.Add(ownDeviceCode);
            }

            // The search is started on the UI thread; findingBand2Replace is set first so that
            // OnPause can stop the search.
            RunOnUiThread(() =>
            {
                try
                {
                    findingBand2Replace = true;
                    // OnDeviceFound receives each result, and only wristband devices are searched.
                    BluetoothHelper.GlobalBandBluetoothManager.SearchAndKeepConnection(excludeDeviceIds, OnDeviceFound, BluetoothConstant.DeviceType.DaysmartWristBand);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }

        /// <summary>
        /// Successful results go on to FoundDevice; Error stops the search and clears the flag;
        /// other statuses are ignored.
        /// </summary>
        public void OnDeviceFound (BluetoothResponse responseData)
        {
            switch (responseData.StatusCode) {
                case BluetoothConstant.BluetoothStatus.Successful:
                    Console.WriteLine ("Found device:" + responseData.BluetoothId + "  -- " + responseData.DeviceId);
                    FoundDevice (responseData.BluetoothId, responseData.DeviceId);
                    break;
                case BluetoothConstant.BluetoothStatus.Error:
                    RunOnUiThread(() =>
                    {
                        AndroidHUD.AndHUD.Shared.Dismiss ();
                        Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                        findingBand2Replace = false;
                    });
                    break;
            }
        }

        /// <summary>
        /// The extra keys "deviceCodeString" and "bluetoothAddressString" must match the keys the
        /// replace screen reads.
        /// </summary>
        public void MoveToReplaceBandActivity ()
        {
            Intent replaceBandActivity = new Intent(this, typeof(ReplaceBandActivity));
            replaceBandActivity.PutExtra("deviceCodeString", deviceCodeString);
            replaceBandActivity.PutExtra("bluetoothAddressString", bluetoothAddressString);
            this.StartActivity(replaceBandActivity);
            // Cleared after the extras are copied into the intent, so the same band can be offered
            // again on a later search.
            deviceCodeString = string.Empty;
        }

        /// <summary>
        /// Decides per found band whether to treat it as a failed scan, skip it, ignore a repeat,
        /// or ask the user to verify it.
        /// </summary>
        public void FoundDevice (string alternativeAddress, string systemId)
        {
            Console.WriteLine ("Device sysid 1:" + systemId);

            // An empty system id is treated as a failed scan: the search stops, the flags are
            // cleared and the restart counter moves on.
            if (string.IsNullOrEmpty (systemId)) {
                RunOnUiThread (() => {
                    Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
                    AndroidHUD.AndHUD.Shared.Dismiss ();
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                    findingBand2Replace = false;
                    deviceCodeString = string.Empty;
                });

                // After BLUETOOTH_RESTART_MAX_TRY_COUNT failed scans in a row, Bluetooth is
                // restarted and the count starts again. The counter is shared with
                // ScanBandTimedOut.
                if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                {
                    restartBluetoothCount++;
                }
                else
                {
                    restartBluetoothCount = 0;
                    DisableBluetooth();
                }

                return;
            }

            // The user's own band is skipped and the scan resumes.
            if (ownDeviceCode == systemId) {
                Console.WriteLine ("Device continue:" + systemId);
                ContinueFindBand ();
                return;
            }

            Console.WriteLine ("Device deviceCodeString:" + deviceCodeString);

            // The band already offered to the user is not offered again while its dialog is open;
            // deviceCodeString is cleared on pause, Cancel and after leaving for the replace
            // screen.
            if (systemId == deviceCodeString) {
                return;
            }

            // Set before the dialog is posted, so repeated callbacks for the same band return
            // early while the dialog is open.
            deviceCodeString = systemId;

            RunOnUiThread (() => {
                AndroidHUD.AndHUD.Shared.Dismiss ();

                // Kept for the extras, and written again by Yes.
                bluetoothAddressString = alternativeAddress;

                var alert = new AlertDialog.Builder (this);
                alert.SetTitle ("Band Verification");
                alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                alert.SetMessage ("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
                // The button labels do not match the Android roles: "Yes" is the negative button
                // and "Cancel" the positive one.
                alert.SetNegativeButton ("Yes", (ss, ee) => {
                    bluetoothAddressString = alternativeAddress;

                    // Yes stops the search, resets time on the user's own band, and opens the
                    // replace screen with the found band's id and address.
                    if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                        findingBand2Replace = false;
                        try {
                            // The manager is pointed back at the user's own band before the time
                            // reset; the found band goes to the next screen in the extras.
                            BluetoothHelper.GlobalBandBluetoothManager.DeviceId = ownDeviceCode;
                            BluetoothHelper.GlobalBandBluetoothManager.StopKeepConnectionAndResetTime ( UserDefaultsHelper.GetSettingsArray(false), UserDefaultsHelper.GetUnitsArray(this) );
                            // Runs after the reset call returns, so the extras still hold the
                            // found band.
                            MoveToReplaceBandActivity ();
                        } catch (Exception ex) {
                            Console.WriteLine (ex.ToString ());
                            // On an exception the screen stays here and the search is stopped.
                            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                        }
                    }
                });
                // deviceCodeString keeps the refused band's id, so if the scan finds that band
                // again it is ignored and the next dialog shows a different band.
                alert.SetNeutralButton ("NO", (ss, ee) => {
                    // Scanning resumes after one second, not at once.
                    mHandler.PostDelayed (() => {
                        ContinueFindBand ();
                    }, 1000);

                    // The HUD covers the one-second wait and the resumed scan.
                    AndroidHUD.AndHUD.Shared.Show (this, "Scanning for device", -1, AndroidHUD.MaskType.Clear);
                });
                // Cancel clears the offered band and stops the search, leaving the user on this
                // screen.
                alert.SetPositiveButton ("Cancel", (ss, ee) => {
                    deviceCodeString = string.Empty;
                    bluetoothAddressString = string.Empty;
                    findingBand2Replace = false;
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                });
                alert.Show ();
            });
        }

        /// <summary>
        /// Used when the user's own band is found and after No; it resumes the paused search
        /// instead of starting a new one.
        /// </summary>
        void ContinueFindBand ()
        {
            // The address of a refused band is cleared so it cannot be passed to the replace
            // screen.
            bluetoothAddressString = string.Empty;

            // Posted to the UI thread, where the search was started; errors are logged.
            RunOnUiThread (() => {
                try {
                    BluetoothHelper.GlobalBandBluetoothManager.ResumeSearchAndKeepConnection ();
                } catch (Exception ex) {
                    Console.WriteLine (ex.Message);
                }
            });
        }


        /// <summary>
        /// Returns two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff"; null input
        /// gives null.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            if (ba != null)
            {
                // The capacity is exact: two characters for each byte.
                StringBuilder hex = new StringBuilder(ba.Length * 2);
                foreach (byte b in ba)
                    hex.AppendFormat("{0:x2}", b);

                return hex.ToString();
            }
            return null;
        }


        /// <summary>
        /// The attributes also register the receiver in the manifest for boot completion, but
        /// OnReceive acts only on the adapter state-change action, so a boot broadcast does
        /// nothing.
        /// </summary>
        [BroadcastReceiver (Enabled = true)]
        [IntentFilter (new[] { Android.Content.Intent.ActionBootCompleted })]
        public class BluetoothStatusChange : BroadcastReceiver
        {
            // Set only by the activity that registers this receiver; when created through the
            // manifest for boot-completed it stays null.
            public SettingsActivity _activity;

            // Closes the automatic restart loop: DisableBluetooth leads to Off, which turns the
            // adapter back on and clears the flag, and the following On re-enables the Bluetooth
            // buttons.
            public override void OnReceive (Android.Content.Context context, Intent intent)
            {
                if (intent.Action == "android.bluetooth.adapter.action.STATE_CHANGED")
                {
                    // A missing extra gives -1, which matches neither On nor Off, so nothing
                    // happens.
                    var btState = intent.GetIntExtra ("android.bluetooth.adapter.extra.STATE", -1);
                    var state = (Android.Bluetooth.State)btState;

                    if (state == Android.Bluetooth.State.On)
                    {
                        if (_activity != null)
                        {
                            // Re-enables the reset-time, replace and scale-reset actions.
                            _activity.canUseBluetooth = true;
                        }
                    }
                    else if (state == Android.Bluetooth.State.Off)
                    {
                        // Unlike the On branch, this does not check _activity for null.
                        if(_activity.isAutoTurnOffBluetooth)
                        {
                            // The flag is cleared after turning the adapter back on, so a later
                            // Off that the user causes does not restart Bluetooth.
                            _activity.EnableBluetooth();
                            _activity.isAutoTurnOffBluetooth = false;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Reports a failed time write on the UI thread, then stops any search while keeping the
        /// connection.
        /// </summary>
        public void WriteFailed ()
        {
            RunOnUiThread (() => {
                AndroidHUD.AndHUD.Shared.Dismiss ();
                Toast.MakeText (this, "Can not reset time on band!", ToastLength.Long).Show ();
            });

            // The stop is skipped when there is no manager, and its errors are logged.
            if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                try {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                } catch (Exception ex) {
                    Console.WriteLine (ex.ToString ());
                }
            }
        }

        /// <summary>
        /// The success toast shows only for a time reset, not after the reset that runs during band
        /// replacement.
        /// </summary>
        public void WriteDoneAction ()
        {
            RunOnUiThread (() => {
                AndroidHUD.AndHUD.Shared.Dismiss ();

                if (isResetTimeOnBand) {
                    Toast.MakeText (this, "Time successufully reset!", ToastLength.Long).Show ();
                }
            });
            // Called on the calling thread rather than inside the posted block, so it can run
            // before the toast appears.
            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
        }

        /// <summary>
        /// Reports a timed-out scan and, on the UI thread, moves the shared restart counter on,
        /// just like an empty result in FoundDevice.
        /// </summary>
        public void ScanBandTimedOut ()
        {
            RunOnUiThread (() => {
                Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
                AndroidHUD.AndHUD.Shared.Dismiss ();

                try {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();

                    // Example: with the counter at the limit, this timeout sets it to 0 and
                    // restarts Bluetooth; below the limit it only adds one.
                    if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                    {
                        restartBluetoothCount++;
                    }
                    else
                    {
                        restartBluetoothCount = 0;
                        DisableBluetooth ();
                    }
                } catch (Exception ex) {
                    Console.WriteLine (ex.ToString ());
                }
            });
        }


        void ResetScale(Object sender, EventArgs e)
        {
            if (!canUseBluetooth)
            {
                return;
            }

            // The scale reset uses its own code search; ownDeviceCode now holds the scale, and
            // later band actions set it again.
            isShowToastResetTimeSuccess = true;

            // The first scale in the list is used, and without one the OK button does nothing.
            List<Device> devices = GlobalBundle.loginReturn.User.Devices;
            string scaleDeviceCode = string.Empty;
            if (devices != null && devices.Count > 0)
            {
                foreach (Device device in devices)
                {
                    if (device.DeviceTypeId == (int)DBEnums.DeviceType.Scale)
                    {
                        ownDeviceCode = device.DeviceCode;
                        scaleDeviceCode = device.DeviceCode;
                        break;
                    }
                }
            }
            else
            {
                ownDeviceCode = string.Empty;
            }

            // The adapter checks match the reset-time flow: a missing adapter ends the action, and
            // a disabled one only prompts the user.
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            if (!bluetoothAdapter.IsEnabled)
            {
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
            else
            {
                RunOnUiThread(() =>
                {
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Reset Scale");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Are you sure you want to reset your scale?");
                    // OK is the neutral button, as in the reset-time dialog.
                    alert.SetNeutralButton("OK", (ss, ee) =>
                    {
                        if (!string.IsNullOrEmpty(ownDeviceCode))
                        {
                            AndroidHUD.AndHUD.Shared.Show(this, "Scanning for device", -1, AndroidHUD.MaskType.Clear);

                            try
                            {
                                // The reset payload comes from CommonBusiness, and DeviceId is set
                                // before the write so the manager targets the scale.
                                byte[] scaleData = CommonBusiness.GetDataToRestScale();
                                BluetoothHelper.GlobalBandBluetoothManager.DeviceId = ownDeviceCode;
                                BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale(scaleData, ResetScalseCallback);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    });
                    // Cancel stops any search while keeping the connection.
                    alert.SetNegativeButton("Cancel", (ss, ee) =>
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                    });
                    alert.Show();
                });
            }
        }


        /// <summary>
        /// Result handler for the scale reset; each case posts its UI work, and statuses other than
        /// these four leave the HUD as it is.
        /// </summary>
        void ResetScalseCallback(BluetoothResponse response)
        {
            switch (response.StatusCode)
            {
                // A failed reset closes the HUD and shows a dialog asking the user to try again.
                case BluetoothConstant.BluetoothStatus.Error:
                    {
                        RunOnUiThread(() =>
                        {
                            AndroidHUD.AndHUD.Shared.Dismiss();

                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Reset Scale");
                            alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            alert.SetMessage("Reset scale failed, please try again");
                            alert.SetPositiveButton("OK", (ss, ee) =>
                            {
                            });
                            alert.Show();
                        });
                    }
                    break;
                case BluetoothConstant.BluetoothStatus.NoDeviceFound:
                    {
                        RunOnUiThread(() =>
                        {
                            AndroidHUD.AndHUD.Shared.Dismiss();
                            // NoDeviceFound here shows the text "Found device".
                            AndroidHUD.AndHUD.Shared.Show(this, "Found device", -1, AndroidHUD.MaskType.Clear);
                        });
                    }
                    break;
                // The manager asks for Bluetooth to be turned on; the user is told and must start
                // the reset again.
                case BluetoothConstant.BluetoothStatus.TurnOnBluetooth:
                    {
                        RunOnUiThread(() =>
                        {
                            AndroidHUD.AndHUD.Shared.Dismiss();
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Reset scale");
                            alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            alert.SetMessage("Please turn on your Bluetooth.");
                            alert.SetPositiveButton("OK", (ss, ee) =>
                            {
                            });
                            alert.Show();
                        });
                    }
                    break;
                // Success closes the HUD and confirms in a dialog instead of a toast.
                case BluetoothConstant.BluetoothStatus.Successful:
                    {
                        RunOnUiThread(() =>
                        {
                            AndroidHUD.AndHUD.Shared.Dismiss();
                            AlertDialog.Builder alert = new AlertDialog.Builder(this);
                            alert.SetTitle("Reset scale");
                            alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            alert.SetMessage("Reset scale was successful!");
                            alert.SetPositiveButton("OK", (ss, ee) =>
                            {
                            });
                            alert.Show();
                        });
                    }
                    break;
            }
        }
    }
}
