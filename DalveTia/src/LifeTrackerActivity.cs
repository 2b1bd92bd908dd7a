/*
 * Lets the user edit a band's wake-up alarm, its optional intelligent-wakeup window and an
 * inactivity reminder with hour range, interval and days, then writes them to the band over
 * Bluetooth and afterwards to the server. On resume it either queues a server fetch on a
 * thread-pool thread, whose result or failure comes back through mHandler to HandleMessage, or,
 * when offline, fills the screen from the local database. UpdateLayoutOnCurrentData prepares the
 * pickers and calls GetSettings, which copies stored values into the switches and into the shared
 * fields fromTime, endTime, alarm_interval and intelligentWakeupInterval that the picker handlers
 * keep current afterwards. A save runs SyncClickEvent's checks, then SaveSetting packs the values
 * for the band, and only a successful band write leads to SaveToServer and, if the server accepts,
 * to the local database update. A nested receiver follows adapter state changes so Bluetooth
 * turned off by DisableBluetooth is turned on again.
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
using Android.Runtime;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Pivotal.Core;
using GalriVel;
using DalveTia.Activities;
using DalveTia.Helpers;
using Object = Java.Lang.Object;

namespace DalveTia {
    /// <summary>
    /// This class represents the screen where user can set the wake-up alarm and activity reminders
    /// </summary>
    [Activity (Label = "LifeTrackerActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LifeTrackerActivity : BaseActivity, Handler.ICallback {
        #region Variables
        // Message types handled by mHandler
        private const int MSG_NETWORK_NOT_AVAILABLE = 1000;
        /// <summary>
        /// Both codes are sent from the thread-pool fetch in GetAlarmFromServer and dispatched on
        /// the UI thread by HandleMessage; any other code falls through to its default branch.
        /// </summary>
        private const int MSG_UPDATE_LAYOUT_ON_ALARM = 1001;

        // UI elements
        private Switch wakeUpSwitch;
        private Switch everyDaySwitch;
        private Switch mondaySwitch;
        private Switch tuesdaySwitch;
        private Switch wednesdaySwitch;
        private Switch thursdaySwitch;
        private Switch fridaySwitch;
        private Switch saturdaySwitch;
        private Switch sundaySwitch;
        private TimePicker wakeUpTimePicker;
        private RelativeLayout everyDayLayout;
        private LinearLayout daysLinearLayout;

        bool isWriteDone;
        bool isTimedOut;

        private Switch activityReminderSwitch;
        private Switch everyDayActivitySwitch;
        private Switch mondayActivitySwitch;
        private Switch tuesdayActivitySwitch;
        private Switch wednesdayActivitySwitch;
        private Switch thursdayActivitySwitch;
        private Switch fridayActivitySwitch;
        private Switch saturdayActivitySwitch;
        private Switch sundayActivitySwitch;
        private NumberPicker activityIntervalPicker;
        private NumberPicker fromNumberPicker;
        private NumberPicker toNumberPicker;
        private RelativeLayout activityReminderLayout;
        private RelativeLayout everyDayActivityLayout;
        private RelativeLayout fromRelativeLayout;
        private RelativeLayout toRelativeLayout;
        private LinearLayout daysActivityLinearLayout;
        private TextView fromLabel;
        private TextView toLabel;
        private TextView goalStepsTextView;

        private Switch intelligentWakeupSwitch;
        private NumberPicker intelligentWakeupIntervalPicker;
        private RelativeLayout intelligentWakeupRelativeLayout;

        /// <summary>
        /// Switch states last loaded from the server or database; it can be null until SetSettings
        /// creates one, and UpdateLayoutOnCurrentData replaces it each time data is loaded.
        /// </summary>
        private DbLifeTrackerSettings lifetrackerSettings;
        /// <summary>
        /// Alarm times, days and intervals last loaded; SaveSetting creates an empty one when null
        /// so SaveToServer always has an object to write into.
        /// </summary>
        private DbLifeTracker lifetracker;

        // Application settings variables
        private int hour;
        private int minute;
        /// <summary>
        /// Reminder start and end hours, kept as picker indexes 0 to 23 where the index equals the
        /// hour of day; SyncClickEvent turns an end of 0 into 24.
        /// </summary>
        private int fromTime;
        private int endTime;

        /// <summary>
        /// Reminder interval in minutes; once set by the picker it is 20, 40 or 60, the leading
        /// number of the picker's displayed text.
        /// </summary>
        private int alarm_interval = 20;
        /// <summary>
        /// Intelligent-wakeup window in minutes, 10 to 60 in steps of 10 once set by the picker;
        /// GetSettings resets it to 10 when no stored record exists.
        /// </summary>
        private int intelligentWakeupInterval = 10;

        /// <summary>
        /// Rounded distance derived from the largest daily steps goal in UpdateLayoutOnCurrentData;
        /// SaveSetting sends it to the band as DistanceValue.
        /// </summary>
        private int stepsGoalValue;
        /// <summary>
        /// Id of the last band in the local user's devices, or 0 when there is none; sent as a
        /// string when fetching and copied onto the Alarm when saving.
        /// </summary>
        private int? deviceId = null;
        /// <summary>
        /// Device code of the user's band, used as the key under which the band's Bluetooth address
        /// is stored in user defaults.
        /// </summary>
        private string ownDeviceCode = string.Empty;
        private string deviceMac;
        /// <summary>
        /// When true, both every-day switches are forced on in the stored settings and their rows
        /// are hidden, so only whole-week schedules can be chosen.
        /// </summary>
        private static bool disable_everyday_alarm = false;

        // Bluetooth receiver
        const int REQUEST_ENABLE_BT = 2;
        /// <summary>
        /// Spinner shown while the server fetch runs; dismissed when the result or the failure
        /// message is handled.
        /// </summary>
        private ProgressDialog progressDialog;

        private int restartBluetoothCount = 0;
        /// <summary>
        /// Marks that DisableBluetooth turned the adapter off, so the receiver turns it back on
        /// once it reports the Off state and then clears the flag.
        /// </summary>
        public bool isAutoTurnOffBluetooth = false;
        private BluetoothStatusChange bluetoothStatusChangeReceiver;

        /// <summary>
        /// Cleared by DisableBluetooth and set again when the adapter reports On; while false,
        /// SyncClickEvent returns without doing anything.
        /// </summary>
        private bool canUseBluetooth = true;

        /// <summary>
        /// Values last packed for the band by SaveSetting; a group keeps its earlier values,
        /// initially 0, when its switch is off, and SaveToServer copies the day and reminder values
        /// into lifetracker.
        /// </summary>
        private int AlarmHour;
        private int AlarmMinute;
        private int AlarmDays;
        private int ActiveAlarmStartHour;
        private int ActiveAlarmEndHour;
        private int ActiveAlarmDays;
        private int ActiveAlarmInterval;
        /// <summary>
        /// Fixed values passed to the band packet in SaveSetting; nothing in this class changes
        /// them.
        /// </summary>
        private int Height = 170;
        private int Weight = 60;
        /// <summary>
        /// Set from stepsGoalValue just before the band packet is built in SaveSetting.
        /// </summary>
        private int DistanceValue;
        private int IntelligentAwakeInterval;

        #endregion

        /// <summary>
        /// Created in OnCreate on the UI thread with this activity as callback, so messages posted
        /// from the fetch thread are handled on the UI thread.
        /// </summary>
        private Handler mHandler;

        #region Constructor

        /// <summary>
        /// Toggles the adapter rather than only disabling it: when on, it turns it off, blocks
        /// syncing and flags the turn-off so the receiver restores it; when off, it asks the
        /// adapter to turn on. Errors from the adapter are swallowed.
        /// </summary>
        public void DisableBluetooth() {
            if (BluetoothAdapter.DefaultAdapter.IsEnabled) {
                try {
                    BluetoothAdapter.DefaultAdapter.Disable();
                    canUseBluetooth = false;
                    isAutoTurnOffBluetooth = true;
                } catch (Exception) {
                }
            } else {
                try {
                    BluetoothAdapter.DefaultAdapter.Enable();
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Turns the adapter on only when it is off; any exception is ignored, so a failed request
        /// leaves the state unchanged without notice.
        /// </summary>
        public void EnableBluetooth() {
            try {
                if (!BluetoothAdapter.DefaultAdapter.IsEnabled) 
                    BluetoothAdapter.DefaultAdapter.Enable();
            } catch (Exception) { }
        }

        /// <summary>
        /// Builds the screen in a fixed order: the handler exists before any fetch can post to it,
        /// and views are found before OnResume writes to the time picker.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle bundle) {
            base.OnCreate(bundle);

            // Must be created before OnResume queues GetAlarmFromServer, which posts to it from a
            // worker thread.
            mHandler = new Handler(this);

            SetContentView(Resource.Layout.SetLifeTrackerAlarm);

            ActionBar.SetCustomView(Resource.Layout.CustomLifeTrackerActionbar);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            this.FindViewById<TextView>(Resource.Id.tvHeading).Text = "Band";

            // The last device of band type wins when several exist; deviceId falls back to 0 when
            // the user, the list, a band entry or its id is missing.
            if (GlobalBundle.localUser != null && GlobalBundle.localUser.Devices != null && GlobalBundle.localUser.Devices.Count > 0) {
                Device deviceLifeTracker = GlobalBundle.localUser.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
                if (deviceLifeTracker != null && deviceLifeTracker.DeviceId.HasValue) 
                    deviceId = deviceLifeTracker.DeviceId;
                else 
                    deviceId = 0;
            } else 
                deviceId = 0;

			// Finds every view and attaches handlers; OnResume and UpdateLayoutOnCurrentData rely
			// on these fields being non-null.
			SetVariablesAndEvents();

            // The receiver gets a back-reference to this activity so it can change canUseBluetooth
            // and isAutoTurnOffBluetooth.
            bluetoothStatusChangeReceiver = new BluetoothStatusChange { _activity = this };
            InitBluetoothBroadcastReceiver();

            GoogleAnalyticsHelper.SendAppView(this);
        }

        /// <summary>
        /// Registers the receiver for adapter state changes only; OnDestroy unregisters it.
        /// </summary>
        void InitBluetoothBroadcastReceiver() {
            var filter = new IntentFilter();
            filter.AddAction(BluetoothAdapter.ActionStateChanged);

            RegisterReceiver(bluetoothStatusChangeReceiver, filter);
        }

        /// <summary>
        /// Runs on a thread-pool thread and touches no views; every outcome, including a missing
        /// network and any exception, is reported by posting a message to mHandler.
        /// </summary>
        public void GetAlarmFromServer() {
            try {
                // With no reachable network no server call is made; HandleMessage shows the
                // warning dialog instead.
                if (!HelperMethods.IsNetworkReachable()) {
                    mHandler.SendEmptyMessage(MSG_NETWORK_NOT_AVAILABLE);
                    return;
                }

                var alarmSettings =
                    ServiceHandler.Instance.GetAlarmSetting(GlobalBundle.session.SessionId, deviceId.ToString());
                // The Alarm, possibly null, is wrapped before being attached to the message;
                // HandleMessage casts Obj back to the same wrapper type.
                var wrapper = new ObjectWrapper<Alarm>(alarmSettings);

                mHandler.ObtainMessage(MSG_UPDATE_LAYOUT_ON_ALARM, wrapper).SendToTarget();
            } catch (Exception ex) {
                mHandler.SendEmptyMessage(MSG_NETWORK_NOT_AVAILABLE);
            }
      
        }

        /// <summary>
        /// Reports the screen start and stop to Google Analytics, paired with OnStop.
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
        /// Unregisters the Bluetooth receiver; an exception here, such as when it was never
        /// registered, is only written to the console.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();

            try {
                if (bluetoothStatusChangeReceiver != null) 
                    UnregisterReceiver(bluetoothStatusChangeReceiver);
            } catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Reacts to adapter state broadcasts: On allows syncing again, and Off after an automatic
        /// turn-off turns the adapter back on.
        /// </summary>
        [BroadcastReceiver(Enabled = true), IntentFilter(new[] { Intent.ActionBootCompleted })]
        public class BluetoothStatusChange : BroadcastReceiver {
            // Set by OnCreate when the activity creates the receiver; an instance created without
            // it has no activity to update.
            public LifeTrackerActivity _activity;

            public override void OnReceive(Context context, Intent intent) {
                if (intent.Action == BluetoothAdapter.ActionStateChanged) {
                    // A missing extra gives -1, which matches neither On nor Off, so such
                    // broadcasts change nothing.
                    int cur = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                    var state = (Android.Bluetooth.State)cur;

                    // On lifts the block that DisableBluetooth placed on SyncClickEvent.
                    if (state == Android.Bluetooth.State.On) {
                        if (_activity != null) 
                            _activity.canUseBluetooth = true;
                    } else if ((state == Android.Bluetooth.State.Off) && _activity.isAutoTurnOffBluetooth) {
                        _activity.EnableBluetooth();
                        _activity.isAutoTurnOffBluetooth = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the band manager's search while keeping any connection when the screen leaves the
        /// foreground.
        /// </summary>
        protected override void OnPause() {
            base.OnPause();

            isVisible = false;

            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
        }

        /// <summary>
        /// Reloads settings every time the screen returns: online it shows a spinner and fetches
        /// from the server in the background, offline it warns and fills the screen from the local
        /// database.
        /// </summary>
        protected override void OnResume() {
            base.OnResume();
            isVisible = true;

            // Refreshes the band's device code from the login data; it keeps its previous value
            // when no band entry is found.
            if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null &&
                GlobalBundle.loginReturn.User.Devices != null) {
                Device deviceLifeTracker =
                    GlobalBundle.loginReturn.User.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);

                if (deviceLifeTracker != null) 
                    ownDeviceCode = deviceLifeTracker.DeviceCode;
            }
            // The picker shows the current time until loaded data, if any, overwrites it.
            wakeUpTimePicker.CurrentHour = (Java.Lang.Integer)(Java.Lang.Object)UserDefaultsHelper.GetCurrentDateTime().Hour;
            wakeUpTimePicker.CurrentMinute = (Java.Lang.Integer)(Java.Lang.Object)UserDefaultsHelper.GetCurrentDateTime().Minute;

            // The spinner is shown here and dismissed by ShowDialogNetworkNotAvailable or
            // UpdateLayoutOnAlarm once the fetch reports back.
            if (HelperMethods.IsNetworkConnectionOn(this, false)) {
                RunOnUiThread(() => {
                    progressDialog = new ProgressDialog(this);
                    progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                    progressDialog.SetCanceledOnTouchOutside(false);
                    progressDialog.SetMessage("Loading alarm settings...");
                    progressDialog.SetCancelable(false);
                    progressDialog.Show();
                });

                // The fetch runs off the UI thread; its result returns through mHandler, so no
                // view is touched from the worker.
                ThreadPool.QueueUserWorkItem(o => GetAlarmFromServer());
            } else {
                try {
                    RunOnUiThread(() => {
                        var dialog = new AlertDialog.Builder(this);

                        dialog.SetTitle("Warning");

                        dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        dialog.SetMessage(
                            "No Internet connection! Please turn on your connection and try again!");

                        dialog.SetPositiveButton("OK", (ss, ee) => { });

                        dialog.Show();
                    });

                    // Offline path: the screen is filled from the database records last saved,
                    // which may be null; failures are only logged.
                    var dbLifeTracker = DatabaseHelper.GetCurrentLifeTracker();
                    var dbLifeTrackerSettings = DatabaseHelper.GetCurrentLifeTrackerSettings();

                    UpdateLayoutOnCurrentData(dbLifeTracker, dbLifeTrackerSettings);
                } catch (Exception ex) {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Inflates the menu that holds the sync item handled in OnOptionsItemSelected.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu) {
            MenuInflater.Inflate(Resource.Menu.LifeTrackerMenu, menu);
            return true;
        }

        /// <summary>
        /// The sync item starts the save flow; every other item, including the home/up button,
        /// closes the screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            if (item.ItemId == Resource.Id.MenuItemSync)
                SyncClickEvent();
            else
                Finish();
            return true;
        }
        #endregion

        #region Set Variables
        
        #region Event Handler

        /// <summary>
        /// Takes the leading number of the displayed text at the new index, for example index 1
        /// gives "40 Minutes" and so 40.
        /// </summary>
        void activityIntervalPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e) {
            NumberPicker picker = (NumberPicker)sender;

            // Indexes into the displayed values set in UpdateLayoutOnCurrentData, so picker values
            // stay within 0 to 2.
            string value = activityIntervalPicker.GetDisplayedValues()[picker.Value];
            string val = value.Split(' ')[0];
            alarm_interval = Convert.ToInt32(val);
        }
        /// <summary>
        /// Same parsing as the reminder interval picker, for example index 2 gives "30 Minutes" and
        /// so 30.
        /// </summary>
        void intelligentAwakePicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e) {
            NumberPicker picker = (NumberPicker)sender;

            string value = intelligentWakeupIntervalPicker.GetDisplayedValues()[picker.Value];
            string val = value.Split(' ')[0];
            intelligentWakeupInterval = Convert.ToInt32(val);
        }
        #endregion

        /// <summary>
        /// Finds all views, attaches handlers and hides the optional sections; since handlers are
        /// attached here, later programmatic changes to the switches in GetSettings fire them too.
        /// </summary>
        private void SetVariablesAndEvents() {
            // Get UI elements
            wakeUpSwitch = this.FindViewById<Switch>(Resource.Id.swWakeUpAlarm);
            everyDaySwitch = this.FindViewById<Switch>(Resource.Id.swEveryDayWakeUpAlarm);
            mondaySwitch = this.FindViewById<Switch>(Resource.Id.swMondayWakeUpAlarm);
            tuesdaySwitch = this.FindViewById<Switch>(Resource.Id.swTuesdayWakeUpAlarm);
            wednesdaySwitch = this.FindViewById<Switch>(Resource.Id.swWednesdayWakeUpAlarm);
            thursdaySwitch = this.FindViewById<Switch>(Resource.Id.swThursdayWakeUpAlarm);
            fridaySwitch = this.FindViewById<Switch>(Resource.Id.swFridayWakeUpAlarm);
            saturdaySwitch = this.FindViewById<Switch>(Resource.Id.swSaturdayWakeUpAlarm);
            sundaySwitch = this.FindViewById<Switch>(Resource.Id.swSundayWakeUpAlarm);
            wakeUpTimePicker = this.FindViewById<TimePicker>(Resource.Id.tpWakeUpAlarm);
            everyDayLayout = this.FindViewById<RelativeLayout>(Resource.Id.rlEveryDayCompoundWakeUpAlarm);
            daysLinearLayout = this.FindViewById<LinearLayout>(Resource.Id.llWakeUpDays);

            intelligentWakeupSwitch = this.FindViewById<Switch>(Resource.Id.swEnableIntelligentWakeUp);
            intelligentWakeupIntervalPicker = this.FindViewById<NumberPicker>(Resource.Id.npIntelligentWakeUpAlarm);
            intelligentWakeupRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.rlIntelligentWakeUpAlarm);


            activityReminderSwitch = this.FindViewById<Switch>(Resource.Id.swActivityReminder);
            everyDayActivitySwitch = this.FindViewById<Switch>(Resource.Id.swEveryDayActivityReminder);
            mondayActivitySwitch = this.FindViewById<Switch>(Resource.Id.swMondayActivityReminder);
            tuesdayActivitySwitch = this.FindViewById<Switch>(Resource.Id.swTuesdayActivityReminder);
            wednesdayActivitySwitch = this.FindViewById<Switch>(Resource.Id.swWednesdayActivityReminder);
            thursdayActivitySwitch = this.FindViewById<Switch>(Resource.Id.swThursdayActivityReminder);
            fridayActivitySwitch = this.FindViewById<Switch>(Resource.Id.swFridayActivityReminder);
            saturdayActivitySwitch = this.FindViewById<Switch>(Resource.Id.swSaturdayActivityReminder);
            sundayActivitySwitch = this.FindViewById<Switch>(Resource.Id.swSundayActivityReminder);
            activityReminderLayout = this.FindViewById<RelativeLayout>(Resource.Id.rlActivityReminder);
            daysActivityLinearLayout = this.FindViewById<LinearLayout>(Resource.Id.llActivityDays);
            everyDayActivityLayout = this.FindViewById<RelativeLayout>(Resource.Id.rlEveryDayCompoundActivityReminder);
            fromRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.rlFrom);
            toRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.rlTo);
            activityIntervalPicker = this.FindViewById<NumberPicker>(Resource.Id.npActivityInterval);
            fromNumberPicker = this.FindViewById<NumberPicker>(Resource.Id.npFrom);
            toNumberPicker = this.FindViewById<NumberPicker>(Resource.Id.npTo);
            fromLabel = this.FindViewById<TextView>(Resource.Id.tvFrom);
            toLabel = this.FindViewById<TextView>(Resource.Id.tvTo);
            goalStepsTextView = this.FindViewById<TextView>(Resource.Id.tvTodayStepsGoal);

            // Set event listeners
            wakeUpSwitch.CheckedChange += OnWakeUpCheckedChanged;
            // Each switch handler sets the visibility of its dependent rows;
            // UpdateLayoutOnCurrentData sets the final visibility after loading.
            everyDaySwitch.CheckedChange += OnEveryDayCheckedChanged;

            intelligentWakeupSwitch.CheckedChange += OnIntelligentWakeupCheckedChanged;

            activityReminderSwitch.CheckedChange += OnReminderActivityCheckedChanged;
            everyDayActivitySwitch.CheckedChange += OnEveryDayActivityCheckedChanged;
            toRelativeLayout.Click += OnToLayoutClick;
            fromRelativeLayout.Click += OnFromLayoutClick;

            fromNumberPicker.ValueChanged += OnFromNumberPickerValueChanged;
            toNumberPicker.ValueChanged += OnToNumberPickerValueChanged;

            activityIntervalPicker.ValueChanged += activityIntervalPicker_ValueChanged;
            intelligentWakeupIntervalPicker.ValueChanged += intelligentAwakePicker_ValueChanged;
           
            // Hide all pickers by default
            wakeUpTimePicker.Visibility = ViewStates.Gone;
            // Everything optional stays hidden until UpdateLayoutOnCurrentData decides visibility
            // from the loaded switch states.
            everyDayLayout.Visibility = ViewStates.Gone;
            daysLinearLayout.Visibility = ViewStates.Gone;
            activityIntervalPicker.Visibility = ViewStates.Gone;
            toNumberPicker.Visibility = ViewStates.Gone;
            fromNumberPicker.Visibility = ViewStates.Gone;
            activityReminderLayout.Visibility = ViewStates.Gone;
            daysActivityLinearLayout.Visibility = ViewStates.Gone;
            intelligentWakeupIntervalPicker.Visibility = ViewStates.Gone;
            intelligentWakeupRelativeLayout.Visibility = ViewStates.Gone;
        }

        #endregion

        #region Layout update methods

        /// <summary>
        /// Makes the passed records the current state, configures the pickers, computes the steps
        /// goal, then applies the records through GetSettings and sets visibility from the
        /// resulting switch states; both records may be null.
        /// </summary>
        private void UpdateLayoutOnCurrentData(DbLifeTracker dbLifeTracker, DbLifeTrackerSettings dbLifeTrackerSettings) {
            lifetracker = dbLifeTracker;
            lifetrackerSettings = dbLifeTrackerSettings;

            if (lifetracker != null) {
                wakeUpTimePicker.CurrentHour = (Java.Lang.Integer)(Object)lifetracker.AlarmHour;
                wakeUpTimePicker.CurrentMinute = (Java.Lang.Integer)(Object)lifetracker.AlarmMinute;
            }

            // Forces both every-day flags on in the stored settings and writes them to the
            // database only when one of them actually changed.
            if (disable_everyday_alarm) {
                bool valueChanged = false;
                if (!lifetrackerSettings.ActiveEveryDaySwitchOn) {
                    lifetrackerSettings.ActiveEveryDaySwitchOn = true;
                    valueChanged = true;
                }

                if (!lifetrackerSettings.WakeUpEveryDaySwitchOn) {
                    lifetrackerSettings.WakeUpEveryDaySwitchOn = true;
                    valueChanged = true;
                }

                if (valueChanged) 
                    DatabaseHelper.InsertOrUpdateLifeTrackerSettings(lifetrackerSettings);
                everyDayActivityLayout.Visibility = ViewStates.Gone;
                everyDayLayout.Visibility = ViewStates.Gone;
            }

            //// Set values for NumberPickers
            activityIntervalPicker.MinValue = 0;
            // Picker values are indexes into these labels; the value handlers and GetSettings
            // convert between index and minutes by the leading number.
            activityIntervalPicker.MaxValue = 2;
            activityIntervalPicker.SetDisplayedValues(new string[] { "20 Minutes", "40 Minutes", "60 Minutes" });

            // Index equals the hour of day, so index 0 reads "12 AM" and index 13 reads "1 PM".
            fromNumberPicker.MinValue = 0;
            fromNumberPicker.MaxValue = 23;
            toNumberPicker.MinValue = 0;
            toNumberPicker.MaxValue = 23;
            fromNumberPicker.SetDisplayedValues(new[] { "12 AM", "1 AM", "2 AM", "3 AM", "4 AM", "5 AM", "6 AM", "7 AM", "8 AM", "9 AM", "10 AM", "11 AM", "12 PM", "1 PM", "2 PM", "3 PM", "4 PM", "5 PM", "6 PM", "7 PM", "8 PM", "9 PM", "10 PM", "11 PM" });
            toNumberPicker.SetDisplayedValues(new[] { "12 AM", "1 AM", "2 AM", "3 AM", "4 AM", "5 AM", "6 AM", "7 AM", "8 AM", "9 AM", "10 AM", "11 AM", "12 PM", "1 PM", "2 PM", "3 PM", "4 PM", "5 PM", "6 PM", "7 PM", "8 PM", "9 PM", "10 PM", "11 PM" });

            // Six entries, 10 to 60 minutes, so index i stands for (i + 1) × 10 minutes.
            intelligentWakeupIntervalPicker.MinValue = 0;
            intelligentWakeupIntervalPicker.MaxValue = 5;
            intelligentWakeupIntervalPicker.SetDisplayedValues(new string[] { "10 Minutes", "20 Minutes", "30 Minutes", "40 Minutes", "50 Minutes", "60 Minutes" });

            // Steps goal
            DbGoalSettings stepsGoalSettings = DatabaseHelper.GetGoalSettings();
            // When the steps goal is on, the largest of the seven daily goals is shown and
            // converted into a distance for the band.
            if (stepsGoalSettings.IsStepsGoalOn) {
                DbGoal dbStepsGoal = DatabaseHelper.GetGoals(DBEnums.GoalType.Steps);
                var stepsGoal = new List<float>();
                string stepsGoalDescision;

                stepsGoal.Add(dbStepsGoal.MondayValue);
                stepsGoal.Add(dbStepsGoal.TuesdayValue);
                stepsGoal.Add(dbStepsGoal.WednesdayValue);
                stepsGoal.Add(dbStepsGoal.ThursdayValue);
                stepsGoal.Add(dbStepsGoal.FridayValue);
                stepsGoal.Add(dbStepsGoal.SaturdayValue);
                stepsGoal.Add(dbStepsGoal.SundayValue);

                // The list always holds seven values here, so the result is the largest daily goal
                // truncated to an integer.
                int maxStep = stepsGoal.Any() ? ((int)stepsGoal.Max()) : 0;
                var dbUser = DatabaseHelper.GetCurrentUser();
                if (dbUser != null) {
                    int userHeight = (int)dbUser.Height;
                    // Per-step distance from the user's height; the height is truncated to an
                    // integer first.
                    int sDist = HelperMethods.calculateStepDistance(userHeight);
                    // For example, maxStep 8500 with a step distance of 75 gives 637500 / 10000 =
                    // 63.75.
                    float distance = ((float)maxStep) * sDist / 10000;

                    stepsGoalValue = (int)distance;

                    // Rounds half up by hand: 63.75 leaves 0.75 after truncation to 63, so the
                    // value becomes 64, while 63.4 would stay 63.
                    float dif = distance - stepsGoalValue;
                    if (dif >= 0.5f)
                        stepsGoalValue++;

                    // The label shows the step count, not the derived distance; stepsGoalValue
                    // keeps its old value when no user record exists.
                    goalStepsTextView.Text = "" + maxStep;
                }
            } else
                goalStepsTextView.Text = "N/A";

            // Update switches
            GetSettings();

            // These switch states were just set by GetSettings from the loaded settings.
            if (!wakeUpSwitch.Checked) {
                wakeUpTimePicker.Visibility = ViewStates.Gone;
                everyDayLayout.Visibility = ViewStates.Gone;
            } else {
                wakeUpTimePicker.Visibility = ViewStates.Visible;
                everyDayLayout.Visibility = ViewStates.Visible;
            }

            // Re-derives the intelligent-wakeup switch from stored settings now that the wake-up
            // switch is set.
            SetVisibleIntelligentWakeup();

            // The single-day list is shown only while the wake-up alarm is on and every-day is
            // off.
            if (!everyDaySwitch.Checked && wakeUpSwitch.Checked) {
                daysLinearLayout.Visibility = ViewStates.Visible;
            } else {
                daysLinearLayout.Visibility = ViewStates.Gone;
            }

            if (!activityReminderSwitch.Checked) {
                activityReminderLayout.Visibility = ViewStates.Gone;
            } else {
                activityReminderLayout.Visibility = ViewStates.Visible;
            }

            if (!everyDayActivitySwitch.Checked && activityReminderSwitch.Checked) {
                daysActivityLinearLayout.Visibility = ViewStates.Visible;
            } else {
                daysActivityLinearLayout.Visibility = ViewStates.Gone;
            }
        }
        /// <summary>
        /// The intelligent-wakeup switch follows the stored setting, not its current state, so
        /// turning wake-up off and on again restores the stored choice; with wake-up off it is
        /// forced off and disabled.
        /// </summary>
        private void SetVisibleIntelligentWakeup() {
            if (wakeUpSwitch.Checked) {
                // With no settings loaded yet the switch is turned off.
                if (lifetrackerSettings != null && lifetrackerSettings.IntelligentAwakeSwitchOn)
                    intelligentWakeupSwitch.Checked = true;
                else
                    intelligentWakeupSwitch.Checked = false;

                intelligentWakeupSwitch.Enabled = true;
                if (intelligentWakeupSwitch.Checked) {
                    intelligentWakeupIntervalPicker.Visibility = ViewStates.Visible;
                    intelligentWakeupRelativeLayout.Visibility = ViewStates.Visible;
                } else {
                    intelligentWakeupIntervalPicker.Visibility = ViewStates.Gone;
                    intelligentWakeupRelativeLayout.Visibility = ViewStates.Gone;
                }
            } else {
                intelligentWakeupSwitch.Checked = false;
                intelligentWakeupSwitch.Enabled = false;

                intelligentWakeupIntervalPicker.Visibility = ViewStates.Gone;
                intelligentWakeupRelativeLayout.Visibility = ViewStates.Gone;
            }
        }

        #endregion

        #region Switch checked changed event handlers

        /// <summary>
        /// Fires both for user taps and for GetSettings setting Checked; it ends by re-applying the
        /// intelligent-wakeup rule.
        /// </summary>
        private void OnWakeUpCheckedChanged(object sender, EventArgs e) {
            var wakeUpSwitch = (Switch)sender;

            if (wakeUpSwitch.Checked) {
                wakeUpTimePicker.Visibility = ViewStates.Visible;
                // With the every-day flag forced, the every-day row and the day list stay hidden
                // even while wake-up is on.
                if (!disable_everyday_alarm) {
                    everyDayLayout.Visibility = ViewStates.Visible;

                    // Check if user checked every day switch
                    if (!everyDaySwitch.Checked) daysLinearLayout.Visibility = ViewStates.Visible;
                } else {
                    everyDayLayout.Visibility = ViewStates.Gone;
                    daysLinearLayout.Visibility = ViewStates.Gone;
                }
            } else {
                wakeUpTimePicker.Visibility = ViewStates.Gone;
                everyDayLayout.Visibility = ViewStates.Gone;
                daysLinearLayout.Visibility = ViewStates.Gone;
            }

            SetVisibleIntelligentWakeup();
        }

        /// <summary>
        /// Turning every-day on clears all seven day switches, so GetWakeUpDays then relies on the
        /// every-day switch alone.
        /// </summary>
        private void OnEveryDayCheckedChanged(object sender, EventArgs e) {
            var everyDaySwitch = (Switch)sender;

            // In GetSettings the every-day switch is set before the day switches, so stored day
            // values are applied after this clearing.
            if (everyDaySwitch.Checked) {
                mondaySwitch.Checked = false;
                tuesdaySwitch.Checked = false;
                wednesdaySwitch.Checked = false;
                thursdaySwitch.Checked = false;
                fridaySwitch.Checked = false;
                saturdaySwitch.Checked = false;
                sundaySwitch.Checked = false;
                daysLinearLayout.Visibility = ViewStates.Gone;
            } else {
                daysLinearLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Only shows or hides the interval picker and its row; the interval value itself is
        /// tracked by intelligentAwakePicker_ValueChanged.
        /// </summary>
        private void OnIntelligentWakeupCheckedChanged(object sender, EventArgs e) {
            var sw = (Switch)sender;

            if (sw.Checked) {
                intelligentWakeupIntervalPicker.Visibility = ViewStates.Visible;
                intelligentWakeupRelativeLayout.Visibility = ViewStates.Visible;
            } else {
                intelligentWakeupIntervalPicker.Visibility = ViewStates.Gone;
                intelligentWakeupRelativeLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Shows or hides the reminder rows; turning it off also hides the every-day row and the
        /// day list.
        /// </summary>
        private void OnReminderActivityCheckedChanged(object sender, EventArgs e) {
            var reminderSwitch = (Switch)sender;

            if (reminderSwitch.Checked) {
                activityIntervalPicker.Visibility = ViewStates.Visible;
                activityReminderLayout.Visibility = ViewStates.Visible;
                fromRelativeLayout.Visibility = ViewStates.Visible;
                toRelativeLayout.Visibility = ViewStates.Visible;

                // The day list opens only when every-day is off for the reminder.
                if (!disable_everyday_alarm) {
                    everyDayActivityLayout.Visibility = ViewStates.Visible;

                    // Check if user check every day switch
                    if (!everyDayActivitySwitch.Checked)
                        daysActivityLinearLayout.Visibility = ViewStates.Visible;
                } else {
                    everyDayActivityLayout.Visibility = ViewStates.Gone;
                    everyDayActivityLayout.Visibility = ViewStates.Gone;
                }

                // A stored interval of 0 is replaced by the 20-minute default so a zero interval
                // is not sent.
                if (alarm_interval == 0) 
                    alarm_interval = 20;
            } else {
                activityIntervalPicker.Visibility = ViewStates.Gone;
                activityReminderLayout.Visibility = ViewStates.Gone;
                fromRelativeLayout.Visibility = ViewStates.Gone;
                toRelativeLayout.Visibility = ViewStates.Gone;
                everyDayActivityLayout.Visibility = ViewStates.Gone;
                daysActivityLinearLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Mirrors OnEveryDayCheckedChanged for the reminder: turning every-day on clears the seven
        /// reminder day switches.
        /// </summary>
        private void OnEveryDayActivityCheckedChanged(object sender, EventArgs e) {
            var everyDayActivitySwitch = (Switch)sender;

            if (everyDayActivitySwitch.Checked) {
                mondayActivitySwitch.Checked = false;
                tuesdayActivitySwitch.Checked = false;
                wednesdayActivitySwitch.Checked = false;
                thursdayActivitySwitch.Checked = false;
                fridayActivitySwitch.Checked = false;
                saturdayActivitySwitch.Checked = false;
                sundayActivitySwitch.Checked = false;
                daysActivityLinearLayout.Visibility = ViewStates.Gone;
            } else {
                daysActivityLinearLayout.Visibility = ViewStates.Visible;
            }
        }

        #endregion

        #region Relative layout click event handlers

        /// <summary>
        /// Tapping the row toggles the picker open or closed; the picked value is tracked by
        /// OnToNumberPickerValueChanged.
        /// </summary>
        private void OnToLayoutClick(object sender, EventArgs e) {
            if (toNumberPicker.Visibility == ViewStates.Gone) {
                toNumberPicker.Visibility = ViewStates.Visible;
            } else {
                toNumberPicker.Visibility = ViewStates.Gone;
            }
        }

        private void OnFromLayoutClick(object sender, EventArgs e) {
            if (fromNumberPicker.Visibility == ViewStates.Gone) {
                fromNumberPicker.Visibility = ViewStates.Visible;
            } else {
                fromNumberPicker.Visibility = ViewStates.Gone;
            }
        }

        #endregion

        #region NumberPicker value changed event handlers

        /// <summary>
        /// Stores the picked index as the start hour and shows its label, for example 14 shows "2
        /// PM".
        /// </summary>
        private void OnFromNumberPickerValueChanged(object sender, EventArgs e) {
            var fromNumberPicker = (NumberPicker)sender;
            fromTime = fromNumberPicker.Value;
            // The class field, not the local sender, supplies the labels; both refer to the same
            // picker.
            fromLabel.Text = this.fromNumberPicker.GetDisplayedValues()[fromTime];
        }

        /// <summary>
        /// Stores the picked index as the end hour; picking 12 AM gives 0, which SyncClickEvent
        /// later turns into 24.
        /// </summary>
        private void OnToNumberPickerValueChanged(object sender, EventArgs e) {
            var toPicker = (NumberPicker)sender;
            endTime = toPicker.Value;
            toLabel.Text = toNumberPicker.GetDisplayedValues()[endTime];
        }

        #endregion

        #region Save/Get settings

        /// <summary>
        /// Copies the loaded records into the switches, the time picker and the shared interval and
        /// hour fields, then selects the matching picker rows; missing records leave switches
        /// unchanged and use defaults for the values.
        /// </summary>
        private void GetSettings() {
            if (lifetrackerSettings != null) {
                // Setting Checked fires the switch handlers, so every-day is assigned before the
                // day switches to let stored day values win.
                wakeUpSwitch.Checked = lifetrackerSettings.WakeUpSwitchOn;
                everyDaySwitch.Checked = lifetrackerSettings.WakeUpEveryDaySwitchOn;
                mondaySwitch.Checked = lifetrackerSettings.WakeUpMondaySwitchOn;
                tuesdaySwitch.Checked = lifetrackerSettings.WakeUpTuesdaySwitchOn;
                wednesdaySwitch.Checked = lifetrackerSettings.WakeUpWednesdaySwitchOn;
                thursdaySwitch.Checked = lifetrackerSettings.WakeUpThursdaySwitchOn;
                fridaySwitch.Checked = lifetrackerSettings.WakeUpFridaySwitchOn;
                saturdaySwitch.Checked = lifetrackerSettings.WakeUpSaturdaySwitchOn;
                sundaySwitch.Checked = lifetrackerSettings.WakeUpSundaySwitchOn;

                activityReminderSwitch.Checked = lifetrackerSettings.ActiveSwitchOn;
                everyDayActivitySwitch.Checked = lifetrackerSettings.ActiveEveryDaySwitchOn;
                mondayActivitySwitch.Checked = lifetrackerSettings.ActiveMondaySwitchOn;
                tuesdayActivitySwitch.Checked = lifetrackerSettings.ActiveTuesdaySwitchOn;
                wednesdayActivitySwitch.Checked = lifetrackerSettings.ActiveWednesdaySwitchOn;
                thursdayActivitySwitch.Checked = lifetrackerSettings.ActiveThursdaySwitchOn;
                fridayActivitySwitch.Checked = lifetrackerSettings.ActiveFridaySwitchOn;
                saturdayActivitySwitch.Checked = lifetrackerSettings.ActiveSaturdaySwitchOn;
                sundayActivitySwitch.Checked = lifetrackerSettings.ActiveSundaySwitchOn;

                intelligentWakeupSwitch.Checked = lifetrackerSettings.IntelligentAwakeSwitchOn;
            }

            if (lifetracker != null) {
                wakeUpTimePicker.CurrentHour = (Java.Lang.Integer)(Object)lifetracker.AlarmHour;
                wakeUpTimePicker.CurrentMinute = (Java.Lang.Integer)(Object)lifetracker.AlarmMinute;
                fromTime = lifetracker.ActiveAlarmStartHour;
                endTime = lifetracker.ActiveAlarmEndHour;
                alarm_interval = lifetracker.ActiveAlarmInterval;
                intelligentWakeupInterval = lifetracker.IntelligentAwake;
            } else {
                // Without a stored record the alarm shows the current time, the range is 0 to 0
                // and the intervals take their defaults of 20 and 10.
                hour = UserDefaultsHelper.GetCurrentDateTime().Hour;
                minute = UserDefaultsHelper.GetCurrentDateTime().Minute;
                wakeUpTimePicker.CurrentHour = (Java.Lang.Integer)(Object)hour;
                wakeUpTimePicker.CurrentMinute = (Java.Lang.Integer)(Object)minute;

                fromTime = 0;
                endTime = 0;
                alarm_interval = 20;
                intelligentWakeupInterval = 10;
            }

            // Set alarm interval
            string[] displayedValues = activityIntervalPicker.GetDisplayedValues();
            // Selects the row whose leading number equals the interval, for example 40 selects row
            // 1; with no match, such as 0, the picker's row is left unchanged.
            for (int i = 0; i < displayedValues.Length; i++) {
                string item = displayedValues[i];
                string val = item.Split(' ')[0];
                if (alarm_interval == Convert.ToInt32(val))
                    activityIntervalPicker.Value = i;
            }

            string[] intelligentWakeupValues = intelligentWakeupIntervalPicker.GetDisplayedValues();
            for (int i = 0; i < intelligentWakeupValues.Length; i++) {
                string item = intelligentWakeupValues[i];
                string val = item.Split(' ')[0];
                if (intelligentWakeupInterval == Convert.ToInt32(val))
                    intelligentWakeupIntervalPicker.Value = i;
            }

            // The hour is used directly as the picker index.
            fromNumberPicker.Value = fromTime;
            // An end hour of 24, stored after a save with a 12 AM end, is shown with the label at
            // index 0, "12 AM".
            fromLabel.Text = fromNumberPicker.GetDisplayedValues()[fromTime != 24 ? fromTime : 0];


            toNumberPicker.Value = endTime;
            toLabel.Text = toNumberPicker.GetDisplayedValues()[endTime != 24 ? endTime : 0];
        }

        /// <summary>
        /// Copies the switch states into the settings object, creating it if needed; nothing is
        /// persisted here, since SaveToServer writes to the database only after the server accepts.
        /// </summary>
        private void SetSettings() {
            if (lifetrackerSettings == null) lifetrackerSettings = new DbLifeTrackerSettings();

            lifetrackerSettings.WakeUpSwitchOn = wakeUpSwitch.Checked;
            lifetrackerSettings.WakeUpEveryDaySwitchOn = everyDaySwitch.Checked;
            lifetrackerSettings.WakeUpMondaySwitchOn = mondaySwitch.Checked;
            lifetrackerSettings.WakeUpTuesdaySwitchOn = tuesdaySwitch.Checked;
            lifetrackerSettings.WakeUpWednesdaySwitchOn = wednesdaySwitch.Checked;
            lifetrackerSettings.WakeUpThursdaySwitchOn = thursdaySwitch.Checked;
            lifetrackerSettings.WakeUpFridaySwitchOn = fridaySwitch.Checked;
            lifetrackerSettings.WakeUpSaturdaySwitchOn = saturdaySwitch.Checked;
            lifetrackerSettings.WakeUpSundaySwitchOn = sundaySwitch.Checked;

            lifetrackerSettings.ActiveSwitchOn = activityReminderSwitch.Checked;
            lifetrackerSettings.ActiveEveryDaySwitchOn = everyDayActivitySwitch.Checked;
            lifetrackerSettings.ActiveMondaySwitchOn = mondayActivitySwitch.Checked;
            lifetrackerSettings.ActiveTuesdaySwitchOn = tuesdayActivitySwitch.Checked;
            lifetrackerSettings.ActiveWednesdaySwitchOn = wednesdayActivitySwitch.Checked;
            lifetrackerSettings.ActiveThursdaySwitchOn = thursdayActivitySwitch.Checked;
            lifetrackerSettings.ActiveFridaySwitchOn = fridayActivitySwitch.Checked;
            lifetrackerSettings.ActiveSaturdaySwitchOn = saturdayActivitySwitch.Checked;
            lifetrackerSettings.ActiveSundaySwitchOn = sundayActivitySwitch.Checked;

            lifetrackerSettings.IntelligentAwakeSwitchOn = intelligentWakeupSwitch.Checked;
        }

        #endregion

        #region Sync and save methods

        /// <summary>
        /// Entry point of a save: checks the Bluetooth block, network and adapter, validates the
        /// hour ranges and day overlaps, resolves the band address and then starts the band write
        /// in SaveSetting.
        /// </summary>
        private void SyncClickEvent() {
            // Blocked while DisableBluetooth's turn-off is in effect; returns silently.
            if (!canUseBluetooth) return;

            // The network is needed because a successful band write is followed by a server save.
            if (!HelperMethods.IsNetworkConnectionOn(this, false)) {
                RunOnUiThread(() => {
                    AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                    dialog.SetTitle("No Internet connection");
                    dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    dialog.SetMessage(
                        "Please check your connection and try again");
                    dialog.SetPositiveButton("OK", (ss, ee) => { });
                    dialog.Show();
                });
                return;
            }

            BluetoothAdapter mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            // If the adapter is null, then Bluetooth is not supported
            if (mBluetoothAdapter == null) {
                // A null default adapter means the device has no Bluetooth, so nothing is saved.
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            // Ask the user to turn Bluetooth on if it's off
            if (!mBluetoothAdapter.IsEnabled) {
                // The save does not continue here; with Bluetooth off the user is only asked to
                // enable it.
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            } else {
                // Bluetooth is on
                if (endTime == 0) endTime = 24;
                // By this point an end of 0 (12 AM) has become 24, so a range from 8 to 12 AM
                // passes the end-before-start test as 8 to 24; the field keeps the 24 afterwards.
                var hour = wakeUpTimePicker.CurrentHour;
                // Refuses the save when the range is reversed, or when both features are on, the
                // wake-up hour falls inside the reminder range, and they share a day. The
                // shared-day test treats both every-day switches being on as a shared day. Because
                // && binds tighter than ||, the day test only qualifies the wake-up-hour part of
                // the condition.
                if (  // Active mode end is lower than active mode start
                       endTime < fromTime
                       // Wake up time is between active mode interval
                       || ((( int ) hour) >= fromTime && ((int) hour) <= endTime && wakeUpSwitch.Checked && activityReminderSwitch.Checked)
                       && ((everyDaySwitch.Checked && everyDayActivitySwitch.Checked)
                           || (mondaySwitch.Checked && mondayActivitySwitch.Checked)
                           || (tuesdaySwitch.Checked && tuesdayActivitySwitch.Checked)
                           || (wednesdaySwitch.Checked && wednesdayActivitySwitch.Checked)
                           || (thursdaySwitch.Checked && thursdayActivitySwitch.Checked)
                           || (fridaySwitch.Checked && fridayActivitySwitch.Checked)
                           || (saturdaySwitch.Checked && saturdayActivitySwitch.Checked)
                           || (sundaySwitch.Checked && sundayActivitySwitch.Checked)
                       )) {

                    AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                    dialog.SetTitle("Settings not saved");
                    dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    dialog.SetMessage(
                        "Please check fields once again, and make sure that there is no overlapping");
                    dialog.SetPositiveButton("OK", (ss, ee) => { });
                    dialog.Show();
                } else {
                    // A second overlap check covers the cases the first one misses: one feature
                    // is every day while the other is on single days. The hour
                    // comparison is inclusive at both ends, so an alarm at exactly the end hour
                    // also counts as inside.
                    if ((((int)wakeUpTimePicker.CurrentHour) >= fromTime && ((int)wakeUpTimePicker.CurrentHour) <= endTime && wakeUpSwitch.Checked && activityReminderSwitch.Checked)
                       && ((everyDayActivitySwitch.Checked && GetWakeUpDays() > 0)
                           || (everyDaySwitch.Checked && mondayActivitySwitch.Checked)
                           || (everyDaySwitch.Checked && tuesdayActivitySwitch.Checked)
                           || (everyDaySwitch.Checked && wednesdayActivitySwitch.Checked)
                           || (everyDaySwitch.Checked && thursdayActivitySwitch.Checked)
                           || (everyDaySwitch.Checked && fridayActivitySwitch.Checked)
                           || (everyDaySwitch.Checked && saturdayActivitySwitch.Checked)
                           || (everyDaySwitch.Checked && sundayActivitySwitch.Checked)
                       )) {
                        AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                        dialog.SetTitle("Settings not saved");
                        dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        dialog.SetMessage(
                            "Wake-up alarm time must be outside the inactivity reminder time interval");
                        dialog.SetPositiveButton("OK", (ss, ee) => { });
                        dialog.Show();

                        return;
                    }

                    // Takes the last band entry from the login data; the stored Bluetooth address
                    // for its code is looked up, and it stays empty when no band is found.
                    List<Device> devices = GlobalBundle.loginReturn.User.Devices;
                    deviceMac = string.Empty;

                    if (devices != null && devices.Count > 0) {
                        Device deviceLifeTracker = devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);

                        if (deviceLifeTracker != null) {
                            ownDeviceCode = deviceLifeTracker.DeviceCode;
                            // The band's address is kept in user defaults under its device code.
                            deviceMac = UserDefaultsHelper.GetStringForKey(ownDeviceCode);
                        }
                    }

                    // The manager must know the band's code and address before SaveSetting asks it
                    // to write.
                    BluetoothHelper.GlobalBandBluetoothManager.DeviceId = ownDeviceCode;
                    BluetoothHelper.GlobalBandBluetoothManager.BluetoothId = deviceMac;
                    SaveSetting();
                }
            }
        }

        /// <summary>
        /// Builds the server Alarm; the parameters only decide whether values are copied, and the
        /// values are read from the current fields, cast to bytes. With either record null, an
        /// empty Alarm is returned.
        /// </summary>
        private Alarm CreateAlarmSettings(DbLifeTracker lifetracker, DbLifeTrackerSettings lifetrackerSettings) {
            var alarmSettings = new Alarm();

            // Every value cast below is at most 127 here (days mask 127, hours up to 24, intervals
            // up to 60), so the byte casts keep them intact.
            if (lifetracker != null && lifetrackerSettings != null) {
                alarmSettings.Height = this.lifetracker.Height;
                alarmSettings.Weight = this.lifetracker.Weight;
                alarmSettings.AlarmHour = (byte)this.lifetracker.AlarmHour;
                alarmSettings.AlarmMinute = (byte)this.lifetracker.AlarmMinute;
                alarmSettings.AlarmDays = (byte)this.lifetracker.AlarmDays;
                alarmSettings.ActiveAlarmStartHour = (byte)this.lifetracker.ActiveAlarmStartHour;
                alarmSettings.ActiveAlarmEndHour = (byte)this.lifetracker.ActiveAlarmEndHour;
                alarmSettings.ActiveAlarmDays = (byte)this.lifetracker.ActiveAlarmDays;
                alarmSettings.ActiveAlarmInterval = (byte)this.lifetracker.ActiveAlarmInterval;
                alarmSettings.IntelligentAwake = (byte)this.lifetracker.IntelligentAwake;

                alarmSettings.WakeUpSwitchOn = this.lifetrackerSettings.WakeUpSwitchOn;
                alarmSettings.WakeUpEveryDaySwitchOn = this.lifetrackerSettings.WakeUpEveryDaySwitchOn;
                alarmSettings.WakeUpMondaySwitchOn = this.lifetrackerSettings.WakeUpMondaySwitchOn;
                alarmSettings.WakeUpTuesdaySwitchOn = this.lifetrackerSettings.WakeUpTuesdaySwitchOn;
                alarmSettings.WakeUpWednesdaySwitchOn = this.lifetrackerSettings.WakeUpWednesdaySwitchOn;
                alarmSettings.WakeUpThursdaySwitchOn = this.lifetrackerSettings.WakeUpThursdaySwitchOn;
                alarmSettings.WakeUpFridaySwitchOn = this.lifetrackerSettings.WakeUpFridaySwitchOn;
                alarmSettings.WakeUpSaturdaySwitchOn = this.lifetrackerSettings.WakeUpSaturdaySwitchOn;
                alarmSettings.WakeUpSundaySwitchOn = this.lifetrackerSettings.WakeUpSundaySwitchOn;

                alarmSettings.ActiveSwitchOn = this.lifetrackerSettings.ActiveSwitchOn;
                alarmSettings.ActiveEveryDaySwitchOn = this.lifetrackerSettings.ActiveEveryDaySwitchOn;
                alarmSettings.ActiveMondaySwitchOn = this.lifetrackerSettings.ActiveMondaySwitchOn;
                alarmSettings.ActiveTuesdaySwitchOn = this.lifetrackerSettings.ActiveTuesdaySwitchOn;
                alarmSettings.ActiveWednesdaySwitchOn = this.lifetrackerSettings.ActiveWednesdaySwitchOn;
                alarmSettings.ActiveThursdaySwitchOn = this.lifetrackerSettings.ActiveThursdaySwitchOn;
                alarmSettings.ActiveFridaySwitchOn = this.lifetrackerSettings.ActiveFridaySwitchOn;
                alarmSettings.ActiveSaturdaySwitchOn = this.lifetrackerSettings.ActiveSaturdaySwitchOn;
                alarmSettings.ActiveSundaySwitchOn = this.lifetrackerSettings.ActiveSundaySwitchOn;

                alarmSettings.IntelligentAwakeSwitchOn = this.lifetrackerSettings.IntelligentAwakeSwitchOn;

                alarmSettings.DeviceId = deviceId;
            }

            return alarmSettings;
        }

        /// <summary>
        /// Packs the wake-up days into a bit mask with Monday as bit 0 up to Sunday as bit 6, built
        /// as a binary string after a leading 0.
        /// </summary>
        int GetWakeUpDays() {
            string binaryString = "0";

            // With wake-up off the mask is 0, which the second overlap check in SyncClickEvent
            // reads as no wake-up days.
            if (!wakeUpSwitch.Checked) return 0;

            if (sundaySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (saturdaySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (fridaySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (thursdaySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (wednesdaySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (tuesdaySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (mondaySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            // Every-day replaces the string, so the result is 127 whatever single days are set.
            if (everyDaySwitch.Checked) binaryString = "01111111";

            // For example, Monday and Friday give "00010001", which is 17.
            return Convert.ToInt32(binaryString, 2);
        }

        /// <summary>
        /// Same layout as GetWakeUpDays for the reminder switches; for example Saturday and Sunday
        /// give "01100000", which is 96, and every-day gives 127.
        /// </summary>
        int GetInactiveDays() {
            string binaryString = "0";

            if (!activityReminderSwitch.Checked) return 0;

            if (sundayActivitySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (saturdayActivitySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (fridayActivitySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (thursdayActivitySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (wednesdayActivitySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (tuesdayActivitySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            if (mondayActivitySwitch.Checked) binaryString += "1";
            else binaryString += "0";

            // Every-day replaces the string, giving 127.
            if (everyDayActivitySwitch.Checked) binaryString = "01111111";

            return Convert.ToInt32(binaryString, 2);
        }

        /// <summary>
        /// Called on the UI thread after the band reports success; assumes lifetracker is non-null,
        /// which SaveSetting ensures before starting the band write.
        /// </summary>
        public void SaveToServer() {
            // Switch states go into lifetrackerSettings first so the Alarm built below carries
            // them.
            SetSettings();

            Java.Lang.Integer hours = wakeUpTimePicker.CurrentHour;
            Java.Lang.Integer minutes = wakeUpTimePicker.CurrentMinute;

            // Copies what SaveSetting packed; a group whose switch was off keeps the values packed
            // earlier, initially 0.
            lifetracker.AlarmDays = AlarmDays;
            lifetracker.AlarmHour = (int)hours;
            lifetracker.AlarmMinute = (int)minutes;

            // The reminder values and the intelligent-wakeup window also come from SaveSetting's
            // packed fields.
            lifetracker.ActiveAlarmDays = ActiveAlarmDays;
            lifetracker.ActiveAlarmEndHour = ActiveAlarmEndHour;
            lifetracker.ActiveAlarmInterval = ActiveAlarmInterval;
            lifetracker.ActiveAlarmStartHour = ActiveAlarmStartHour;
            lifetracker.IntelligentAwake = IntelligentAwakeInterval;

            // The HUD is dismissed and shown again with short sleeps in between, so the
            // "Saving..." overlay replaces the "Please wait." one from SaveSetting. The server
            // call that follows runs on a thread-pool thread, and the HUD and messages are
            // posted back to the UI thread.
            ThreadPool.QueueUserWorkItem(o => {
                try {
                    RunOnUiThread(() => AndroidHUD.AndHUD.Shared.Dismiss());
                    Thread.Sleep(10);
                    RunOnUiThread(() => AndroidHUD.AndHUD.Shared.Show(this, "Saving...", -1, AndroidHUD.MaskType.Clear));
                    Thread.Sleep(50);
                    // Built after lifetracker and lifetrackerSettings were updated, so the server
                    // receives the values just written to the band.
                    var alarmSettings = CreateAlarmSettings(lifetracker, lifetrackerSettings);
                    bool isAlarmSaved = ServiceHandler.Instance.SaveAlarmSetting(GlobalBundle.session.SessionId, alarmSettings);

                    // Only a confirmed server save is written to the database; on refusal the
                    // in-memory records stay changed while the database keeps its old values.
                    if (isAlarmSaved) {
                        DatabaseHelper.InsertOrUpdateLifeTracker(lifetracker);
                        DatabaseHelper.InsertOrUpdateLifeTrackerSettings(lifetrackerSettings);

                        RunOnUiThread(() => {
                            AndroidHUD.AndHUD.Shared.Dismiss();
                            Toast.MakeText(this, "Settings successfully saved", ToastLength.Long).Show();
                        });
                    } else {
                        RunOnUiThread(() => {
                            AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                            dialog.SetTitle("We have a problem");
                            dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            dialog.SetMessage("Settings are not saved. Please try again!");
                            dialog.SetPositiveButton("OK", (ss, ee) => { });
                            AndroidHUD.AndHUD.Shared.Dismiss();
                            dialog.Show();
                        });

                        return;
                    }
                } catch (Exception ex) {
                    // Any exception on the worker, such as from the service call, dismisses the
                    // HUD and shows a retry toast.
                    RunOnUiThread(() => {
                        AndroidHUD.AndHUD.Shared.Dismiss();
                        Toast.MakeText(this, "Settings are not saved. Please try again!", ToastLength.Long).Show();
                    });
                }
            });
        }

        /// <summary>
        /// Receives the band write result; each branch posts to the UI thread, so the callback can
        /// arrive on any thread. Success continues with SaveToServer, Timeout ends the save, Failed
        /// shows a message while the HUD stays up, and other statuses are ignored.
        /// </summary>
        void SaveSettingCallBack(BluetoothResponse response) {
            switch (response.StatusCode) {
                case BluetoothConstant.BluetoothStatus.Success:
                    RunOnUiThread(() => {
                        AndroidHUD.AndHUD.Shared.Dismiss();
                        SaveToServer();
                    });
                    break;
                case BluetoothConstant.BluetoothStatus.Timeout:
                    RunOnUiThread(() => {
                        AndroidHUD.AndHUD.Shared.Dismiss();
                        Toast.MakeText(this, "No band found. Please try again.", ToastLength.Long).Show();
                    });
                    break;
                // The HUD is not dismissed in this branch.
                case BluetoothConstant.BluetoothStatus.Failed:
                    RunOnUiThread(() => {
                        Toast.MakeText(this, "Saving...", ToastLength.Long).Show();
                    });
                    break;
            }
        }

        /// <summary>
        /// Packs the current screen values and starts the asynchronous band write;
        /// SaveSettingCallBack receives the result and continues the save.
        /// </summary>
        public void SaveSetting(bool reset = false) {
            Java.Lang.Integer hours = wakeUpTimePicker.CurrentHour;
            Java.Lang.Integer minutes = wakeUpTimePicker.CurrentMinute;

            //Save Active alarm mode
            if (activityReminderSwitch.Checked) {
                //Active alarm
                ActiveAlarmDays = GetInactiveDays();
                // Only an enabled reminder updates these fields; otherwise the band receives the
                // values packed earlier.
                ActiveAlarmEndHour = endTime;
                ActiveAlarmStartHour = fromTime;
                ActiveAlarmInterval = alarm_interval;
            }

            //Save alarm mode
            if (wakeUpSwitch.Checked) {
                //Alarm
                AlarmDays = GetWakeUpDays();
                // The wake-up hour and minute come from the picker, converted from Java integers.
                AlarmHour = (int)hours;
                AlarmMinute = (int)minutes;

                // The window is updated only when both wake-up and intelligent wakeup are on;
                // otherwise the earlier value is sent.
                if (intelligentWakeupSwitch.Checked)
                    IntelligentAwakeInterval = intelligentWakeupInterval;
            }

            // Stays 0 unless a steps goal distance was computed while loading.
            DistanceValue = stepsGoalValue;

            // The reset flag is passed through to the band packet; SyncClickEvent calls this
            // method without it, so it is false there.
            var boundList = BluetoothHelper.GetSettingsForLifeTracker(Height, Weight, AlarmHour, AlarmMinute, AlarmDays, ActiveAlarmStartHour,
                                                          ActiveAlarmEndHour, ActiveAlarmDays, ActiveAlarmInterval, IntelligentAwakeInterval, reset, DistanceValue);

            // Shown only when a reset is requested.
            if (reset)
                RunOnUiThread(() => {
                    Toast.MakeText(this, "User measurements are being reset", ToastLength.Long).Show();
                });

            byte[] unitsData;

            // The band's units packet carries the measurement system and the phone's 24-hour
            // setting.
            bool is24HourFormat = DateFormat.Is24HourFormat(this);
            // Only the exact string "Imperial" selects imperial units; any other value selects the
            // other setting.
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial") {
                unitsData = BluetoothHelper.GetSettingsForUnits(true, is24HourFormat);
            } else {
                unitsData = BluetoothHelper.GetSettingsForUnits(false, is24HourFormat);
            }

            // Guarantees a record for SaveToServer to fill when the band write succeeds.
            if (lifetracker == null) lifetracker = new DbLifeTracker();
            AndroidHUD.AndHUD.Shared.Show(this, "Please wait.", -1, AndroidHUD.MaskType.Clear);
            // The "Please wait." HUD stays up until the callback dismisses it or SaveToServer
            // replaces it.
            BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnDevice(boundList, unitsData, SaveSettingCallBack, BluetoothConstant.DeviceType.Pivotal);
        }

        #endregion

        #region Message handling methods

        /// <summary>
        /// Runs on the UI thread via HandleMessage; dismisses the loading spinner and warns that
        /// settings could not be fetched.
        /// </summary>
        void ShowDialogNetworkNotAvailable() {
            if (progressDialog != null)
                progressDialog.Dismiss();
            var dialog = new AlertDialog.Builder(this);

            dialog.SetTitle("Warning");
            dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            dialog.SetMessage("Can't get alarm settings! Please check your internet connection and try again!");
            dialog.SetPositiveButton("OK", (ss, ee) => { });
            dialog.Show();
        }

        /// <summary>
        /// Turns the fetched Alarm into database records, saves them and refreshes the screen; a
        /// null Alarm falls back to the records already in the database.
        /// </summary>
        void UpdateLayoutOnAlarm(Alarm alarmSettings) {
            if (alarmSettings != null) {
                // Keeps the current SettingsId, or 0 when nothing was loaded, so the
                // insert-or-update targets the same record; reading Value throws if the server
                // left any field null.
                var dbLifetracker = new DbLifeTracker {
                    SettingsId = lifetracker != null ? lifetracker.SettingsId : 0,
                    Height = alarmSettings.Height.Value,
                    Weight = alarmSettings.Weight.Value,
                    AlarmHour = alarmSettings.AlarmHour.Value,
                    AlarmMinute = alarmSettings.AlarmMinute.Value,
                    AlarmDays = alarmSettings.AlarmDays.Value,
                    ActiveAlarmStartHour = alarmSettings.ActiveAlarmStartHour.Value,
                    ActiveAlarmEndHour = alarmSettings.ActiveAlarmEndHour.Value,
                    ActiveAlarmDays = alarmSettings.ActiveAlarmDays.Value,
                    ActiveAlarmInterval = alarmSettings.ActiveAlarmInterval.Value,
                    IntelligentAwake = alarmSettings.IntelligentAwake.Value
                };

                // Switch states are taken one by one from the Alarm in the same way.
                var dbLifetrackerSettings = new DbLifeTrackerSettings {
                    SettingsId = lifetrackerSettings != null ? lifetrackerSettings.SettingsId : 0,
                    WakeUpSwitchOn = alarmSettings.WakeUpSwitchOn.Value,
                    WakeUpEveryDaySwitchOn = alarmSettings.WakeUpEveryDaySwitchOn.Value,
                    WakeUpMondaySwitchOn = alarmSettings.WakeUpMondaySwitchOn.Value,
                    WakeUpTuesdaySwitchOn = alarmSettings.WakeUpTuesdaySwitchOn.Value,
                    WakeUpWednesdaySwitchOn = alarmSettings.WakeUpWednesdaySwitchOn.Value,
                    WakeUpThursdaySwitchOn = alarmSettings.WakeUpThursdaySwitchOn.Value,
                    WakeUpFridaySwitchOn = alarmSettings.WakeUpFridaySwitchOn.Value,
                    WakeUpSaturdaySwitchOn = alarmSettings.WakeUpSaturdaySwitchOn.Value,
                    WakeUpSundaySwitchOn = alarmSettings.WakeUpSundaySwitchOn.Value,

                    ActiveSwitchOn = alarmSettings.ActiveSwitchOn.Value,
                    ActiveEveryDaySwitchOn = alarmSettings.ActiveEveryDaySwitchOn.Value,
                    ActiveMondaySwitchOn = alarmSettings.ActiveMondaySwitchOn.Value,
                    ActiveTuesdaySwitchOn = alarmSettings.ActiveTuesdaySwitchOn.Value,
                    ActiveWednesdaySwitchOn = alarmSettings.ActiveWednesdaySwitchOn.Value,
                    ActiveThursdaySwitchOn = alarmSettings.ActiveThursdaySwitchOn.Value,
                    ActiveFridaySwitchOn = alarmSettings.ActiveFridaySwitchOn.Value,
                    ActiveSaturdaySwitchOn = alarmSettings.ActiveSaturdaySwitchOn.Value,
                    ActiveSundaySwitchOn = alarmSettings.ActiveSundaySwitchOn.Value,

                    IntelligentAwakeSwitchOn = alarmSettings.IntelligentAwakeSwitchOn.Value
                };

                // The fetched records are stored before the screen is refreshed, so an offline
                // resume later shows them.
                DatabaseHelper.InsertOrUpdateLifeTracker(dbLifetracker);
                DatabaseHelper.InsertOrUpdateLifeTrackerSettings(dbLifetrackerSettings);

                // Makes the new records current and redraws every switch and picker from them.
                UpdateLayoutOnCurrentData(dbLifetracker, dbLifetrackerSettings);

                if (progressDialog != null)
                    progressDialog.Dismiss();
            } else {
                // A null result keeps the screen usable by loading whatever the database holds.
                Toast.MakeText(this, "Can not get the alarm settings information from server!", ToastLength.Long).Show();
                UpdateLayoutOnCurrentData(DatabaseHelper.GetCurrentLifeTracker(), DatabaseHelper.GetCurrentLifeTrackerSettings());
                if (progressDialog != null)
                    progressDialog.Dismiss();
            }
        }

        /// <summary>
        /// Runs on the UI thread for messages posted through mHandler.
        /// </summary>
        public bool HandleMessage(Message msg) {
            switch (msg.What) {
                case MSG_NETWORK_NOT_AVAILABLE:
                    ShowDialogNetworkNotAvailable();
                    break;
                case MSG_UPDATE_LAYOUT_ON_ALARM:
                    // The object was attached in GetAlarmFromServer; its Value may be null, which
                    // UpdateLayoutOnAlarm handles.
                    var wrapper = (ObjectWrapper<Alarm>)msg.Obj;
                    UpdateLayoutOnAlarm(wrapper.Value);
                    break;
                default:
                    break;
            }

            // Returning false lets the Handler's own HandleMessage run too; a plain Handler does
            // nothing there.
            return false;
        }

        #endregion
    }
}
