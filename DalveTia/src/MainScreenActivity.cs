/*
 * Hosts the dashboard and profile fragments in one content frame with a side drawer, and ties the
 * screen to a communication service and a step service that it starts and binds. OnCreate builds
 * the views, connects the services, registers receivers for service results and Bluetooth state,
 * schedules a daily reminder alarm from stored preferences and replays an unfinished auto sync.
 * OnResume and OnPause attach and detach the sync status receiver and the steps property handler,
 * and OnDestroy releases the rest. SaveSyncDate uploads dirty goals and pending measurements, in
 * one request or in chunks on a background task, and reports through a shared progress dialog and
 * toasts run on the UI thread. The nested receivers and the service connection hold this activity
 * and write back into its public fields, such as IsBound, commBinder and isAutoTurnOffBluetooth.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using DalveTia.Activities;
using System.Collections.Generic;
using Android.Widget;
using System.Linq;
using Android.Support.V4.Widget;
using DalveTia.Adapters;
using DalveTia.Models;
using Android.Content;
using Android.Graphics;
using GalriVel;
using AndroidHUD;
using Android.Bluetooth;
using System.ComponentModel;
using Android.Util;
using DalveTia.CustomViews;
using Android.Provider;
using Android.Net;
using Android.Gms.Analytics;
using System.Globalization;
using Java.Util.Concurrent;
using System.Text;
using System.Threading.Tasks;
using Android.Views;

namespace DalveTia
{
	/// <summary>
	/// The activity is locked to portrait, and ConfigurationChanges = Locale routes locale changes
	/// to OnConfigurationChanged instead of recreating it; that handler logs the user out.
	/// </summary>
	[Activity(Label = "DashboardActivity",ConfigurationChanges = ConfigChanges.Locale, Theme = "@style/NoActionBar",ScreenOrientation = ScreenOrientation.Portrait)]
	[IntentFilter(new []{"android.intent.action.MAIN"})]
	public class MainScreenActivity : BaseActivity
	{

		// This is the request code of the alarm PendingIntent. With the same code, the same target
		// and UpdateCurrent, GetBroadcast returns the existing pending intent with its extras
		// replaced rather than a second one, so re-scheduling overwrites the earlier alarm.
		public static int pendingIntentId = 1;
		private const int DEFAULT_EPOCK_NUM = 72;

		Button dashboardButton;
		Button profileButton;
		// Registered in OnCreate through InitBroadcastReceiver and unregistered in OnDestroy, so
		// it receives service results for the whole life of the activity, including while it is in
		// the background.
		public CommSvcReceiver commBroadcastReceiver;
		// Registered in OnCreate with Activity pointing back here; it completes the off/on toggle
		// that DisableBluetooth starts.
		BluetoothStatusChange bluetoothStatusChangeReceiver;
		// Created once in InitServiceConnection. Its callbacks set IsBound and commBinder, and
		// OnStop and OnDestroy unbind it only while IsBound is true.
		public CommunicationServiceConnection commSvcConn;
		public CommunicationServiceBinder commBinder; 
		public DateTime selectedDate;
		// A new connection is created in each OnStart that reaches the bind step; OnDestroy
		// unbinds whichever one is stored last.
		public StepServiceConnection stepSvcConn;
		public StepServiceBinder stepsBinder;
		public bool isBoundSteps;
		// Tracks whether HandlePropertyChanged is attached to the step service's PropertyChanged
		// event. The Binder setter, OnPause and OnResume check it and keep it in step, so the
		// handler is never attached twice.
		bool registered;
		public bool isSyncing = false;

		public DashboardFragment dashboardFragment;
		public ProfileFragment profileFragment;

		private const int REQUEST_CONNECT_DEVICE = 1;
		private const int REQUEST_ENABLE_BT = 2;

		private string lastSystemId;
		// These three are static, so they are shared by every instance of this activity and by the
		// static UpdatePendingIntent.
		public static Intent notificationIntent = null;
		public static PendingIntent pendingIntent = null;
		public static AlarmManager alarmManager = null;

		string ownDeviceCode = string.Empty;
		string deviceAddress;
		int pivotalTrackerTimeCount = 0;
		bool isPivotalTrackerConnected = false;
		const int timeOut = 20;
		System.Timers.Timer timer;
		int retryCount = 0;
		List<DbMeasurement> listMeasurements;
		// Lets OnStart skip starting the step service on the first start, because OnCreate has
		// just done it; OnResume sets it to false.
		private bool firstRun = true;

		TextView dashboardLabel;
		TextView profileLabel;

		public DatePickerFragment currentFragment;

		// Built in OnCreate and registered only between OnResume and OnPause, so sync status
		// broadcasts reach messageReceiver only while the screen is in the foreground.
		IntentFilter intentFilter;
		MessageReceiver messageReceiver;
		// These are set by the tab click handlers and read in OnPause to decide the inherited
		// isVisible flag.
		bool isNetworkTabSelected;
		bool isProfileTabSelected;
		// True from OnResume to OnPause; MessageReceiver re-renders the dashboard after a sync
		// only while this is set.
		public bool isViewVisible = false;

		//ham Disable bluetooth auto sync
		public bool isAutoTurnOffBluetooth = false;

		private int restartBluetoothCount = 0;

		// Set by CommunicationServiceConnection when the communication service binds. OnStart also
		// uses it as the gate for binding the step service: while it is true, that bind and the
		// analytics start report are skipped.
		public bool IsBound { get; set; }
		TextView subscriptionField;
		TextView versionNumberInProfile;
		private CustomDrawerLayout _drawer;
		private ListView _drawerList;
		string[] menuItems;
		private ArrayAdapter mAdapter;
		private MyActionBarDrawerToggle _drawerToggle;
		RelativeLayout drawerPane;
		ImageView profileImage;
		DBUser dbUser;
		TextView userName;
		TextView desc;
		ProgressCircleSmall progressBarMyProgress;
		Handler mHandler = new Handler();
		DbDailyProgress dbProgress;

		// Filled by OpenDrawer: first today's average goal score, then that score converted to the
		// arc value given to the progress circle.
		int myResultPercent = 0;
		int myResultAngle = 0;

		// The setter stores the binder and, when it is non-null, replays a StepsToday change,
		// detaches the handler if registered is set, then attaches it, so the service ends with a
		// single subscription. Assigning null stores null and returns without touching registered.
		public StepServiceBinder Binder
		{
			get
			{
				return stepsBinder;
			}

			set
			{
				stepsBinder = value;

				if (stepsBinder == null)
				{
					return;
				}

				// Calling the handler at once lets the current step count be handled without
				// waiting for the service's next change.
				HandlePropertyChanged(null, new PropertyChangedEventArgs("StepsToday"));

				if (registered)
				{
					stepsBinder.StepService.PropertyChanged -= HandlePropertyChanged;
				}

				stepsBinder.StepService.PropertyChanged += HandlePropertyChanged;
				registered = true;
			}
		}

		// Because the activity attribute routes locale changes here, any language change acts as a
		// logout: the session globals and stored email and password are cleared, and the user goes
		// back to MainActivity. Unlike forceLogout, this path leaves the restart Bluetooth counter
		// unchanged.
		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			GlobalBundle.session = null;
			GlobalBundle.deviceType = DBEnums.DeviceType.None;
			GlobalBundle.newUser = null;
			GlobalBundle.localUser = null;
			GlobalBundle.datePickerCurrentPosition = -1;

			UserDefaultsHelper.SetUserEmail(string.Empty);
			UserDefaultsHelper.SetUserPassword(string.Empty);

			var intent = new Intent(this, typeof(MainActivity));
			// ReorderToFront brings an existing MainActivity in the task to the front instead of
			// stacking a new copy.
			intent.SetFlags(ActivityFlags.ReorderToFront);
			StartActivity(intent);

			Finish();
		}

		//Turn off bluetooth auto sync
		public void DisableBluetooth()
		{
			// Toggles the adapter. When it is on, this turns it off, sets the dashboard's
			// isSyncing and sets isAutoTurnOffBluetooth, so the BluetoothStatusChange receiver
			// turns it back on when the Off state arrives. When it is off, this only asks to turn
			// it on. Exceptions from the adapter are logged and swallowed.
			if (BluetoothAdapter.DefaultAdapter.IsEnabled)
			{
				try {
					BluetoothAdapter.DefaultAdapter.Disable();
					// isSyncing stays true until the receiver sees State.On and calls
					// EnableSyncing.
					dashboardFragment.isSyncing = true;
					isAutoTurnOffBluetooth = true;
				}
				catch(Exception ex) {
					Android.Util.Log.Warn ("Bluetooth", ex.ToString ());
				}
			} else {
				try {
					BluetoothAdapter.DefaultAdapter.Enable ();
				} catch (Exception ex) {
					Android.Util.Log.Warn ("Bluetooth", ex.ToString ());
				}
			}
		}

		// Asks the adapter to turn on only when it is off. It is called by the receiver after an
		// automatic turn-off, and any adapter exception is logged.
		public void EnableBluetooth()
		{
			try {
				if (!BluetoothAdapter.DefaultAdapter.IsEnabled) {
					BluetoothAdapter.DefaultAdapter.Enable ();
				}
			}
			catch(Exception ex) {
				Android.Util.Log.Warn ("Bluetooth", ex.ToString ());
			}
		}

		// Called by BluetoothStatusChange when the adapter reports State.On, which ends the
		// syncing state set by DisableBluetooth.
		public void EnableSyncing()
		{
			dashboardFragment.isSyncing = false;
		}
		//End ham bluetooth
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            // MainActivity leaves a pending notification in static fields; this opens it in
            // MessageDetailsActivity on top of the dashboard. The flag is cleared first so the
            // same check in OnStart and OnResume does not open it a second time.
            if (MainActivity.NeedShowNotificationActivity)
            {
                MainActivity.NeedShowNotificationActivity = false;
                Intent intent = new Intent(this, typeof(MessageDetailsActivity));
                intent.PutExtra("notificationId", MainActivity.NotificationId);
                intent.PutExtra("body", MainActivity.NotificationMessage);
                intent.PutExtra("title", MainActivity.NotificationTitle);
                intent.PutExtra("messageType", MainActivity.MessageType);
                StartActivity(intent);
            }

			MeasurementsHelper.selectingDate = DateTime.Now;
			listMeasurements = new List<DbMeasurement>();
			// The layout must be set before InitializeEvents, because InitializeComponents finds
			// every view and fragment container in it.
			SetContentView(Resource.Layout.Dashboard);
			InitializeEvents();
			InitServiceConnection();

			// The receiver must exist before InitBroadcastReceiver registers it.
			commBroadcastReceiver = new CommSvcReceiver (this);
			InitBroadcastReceiver ();

			bluetoothStatusChangeReceiver = new BluetoothStatusChange ();
			bluetoothStatusChangeReceiver.Activity = this;
			InitBluetoothBroadcastReceiver ();

			// A missing unit preference defaults to Imperial before any fragment reads it.
			if (UserDefaultsHelper.GetMeasurementUnit() == string.Empty)
			{
				UserDefaultsHelper.SetMeasurementUnit("Imperial");
			}

			StartStepService ();

			// This first pending intent has no extras; each reminder branch below replaces it
			// through UpdatePendingIntent so the alarm carries the chosen option.
			notificationIntent = new Intent(Application.Context, typeof(AlarmReceiver));
			pendingIntent = PendingIntent.GetBroadcast(Application.Context, pendingIntentId, notificationIntent, PendingIntentFlags.UpdateCurrent);
			alarmManager = (AlarmManager)GetSystemService(AlarmService);

			// Register service to remind user's log
			if(UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" && UserDefaultsHelper.GetIsDailyWeightNotification() == "true")//1
			{
				// The preferences are compared as the strings "true" and "false". Each branch
				// stores the matching NotificationOption as its integer in text, rebuilds the
				// pending intent with that value as an extra, and schedules the alarm. When both
				// preferences are "false", or hold any other text, no alarm is scheduled here.
				UserDefaultsHelper.SetNotificationOption ((int)GlobalStrings.NotificationOption.Both+string.Empty);
				UpdatePendingIntent ();
				// A first-notification flag of "false" starts the alarm at the next-day trigger
				// time; any other value starts it at the regular trigger time.
				if(UserDefaultsHelper.GetIsFirstNotification() == "false")
				{
					// Rtc uses wall-clock time and does not wake the device, and IntervalDay
					// repeats the alarm every 24 hours from the first trigger.
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
				else
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
			}
			else if(UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" && UserDefaultsHelper.GetIsDailyWeightNotification() == "false")//2
			{
				UserDefaultsHelper.SetNotificationOption ((int)GlobalStrings.NotificationOption.Hydration+string.Empty);
				UpdatePendingIntent ();
				if(UserDefaultsHelper.GetIsFirstNotification() == "false")
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
				else
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
			}
			else if(UserDefaultsHelper.GetIsDailyHydrationNotification() == "false" && UserDefaultsHelper.GetIsDailyWeightNotification() == "true")//3
			{
				UserDefaultsHelper.SetNotificationOption ((int)GlobalStrings.NotificationOption.Weight+string.Empty);
				UpdatePendingIntent ();
				if(UserDefaultsHelper.GetIsFirstNotification() == "false")
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
				else
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
			}
			GoogleAnalyticsHelper.SendAppView (this);

			//Check whether auto sync slience is failed
			string autoServiceSyncDateString = UserDefaultsHelper.GetAutoServiceSyncDate();

			// SaveSyncDate stores the sync date before uploading and clears it only after a
			// successful upload or when nothing is left to send, so a non-empty value here means
			// an upload never finished. It is replayed with the indicator off, which keeps most
			// failures silent.
			if (!string.IsNullOrEmpty(autoServiceSyncDateString))
			{
				RunOnUiThread(() =>
					{
						SaveSyncDate(autoServiceSyncDateString, false);
					});
			}

			// Creates the shared progress dialog once; the upload paths in SaveSyncDate reuse it.
			InitializeProgressBar("Uploading measurements...");
			selectedDate = MeasurementsHelper.selectingDate.Date;
			progressDialog = progressDialog;

			// The filter is built here, but registering it is left to OnResume and unregistering
			// to OnPause.
			intentFilter = new IntentFilter();
			intentFilter.AddAction (UserDefaultsHelper.UIFinishSyncingNotification);
			intentFilter.AddAction (UserDefaultsHelper.UIServiceSyncStartedNotification);
			intentFilter.AddAction (UserDefaultsHelper.UIServiceSyncEndedNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceUpdateDataEndedNotification);
			messageReceiver = new MessageReceiver (this);

		}

		// The extra is rebuilt from the stored notification option. Because the request code and
		// target match, UpdateCurrent changes the extras of the pending intent already handed to
		// the AlarmManager, so an existing alarm delivers the new option.
		public static void UpdatePendingIntent()
		{
			notificationIntent = new Intent(Application.Context, typeof(AlarmReceiver));
			notificationIntent.PutExtra ("NotificationId", UserDefaultsHelper.GetNotificationOption());
			pendingIntent = PendingIntent.GetBroadcast(Application.Context, pendingIntentId, notificationIntent, PendingIntentFlags.UpdateCurrent);
		}

		protected override void OnStart()
		{
			base.OnStart();
            // This is the same pending-notification check as in OnCreate, except that here the
            // activity finishes before opening the message details.
            if (MainActivity.NeedShowNotificationActivity)
            {
                MainActivity.NeedShowNotificationActivity = false;
                Intent intent = new Intent(this, typeof(MessageDetailsActivity));
                intent.PutExtra("notificationId", MainActivity.NotificationId);
                intent.PutExtra("body", MainActivity.NotificationMessage);
                intent.PutExtra("title", MainActivity.NotificationTitle);
                intent.PutExtra("messageType", MainActivity.MessageType);
                Finish();
                StartActivity(intent);
            }

			// On later starts the step service is started again; the first start is covered by
			// OnCreate.
			if (!firstRun)
			{
				StartStepService ();
			}

			// When the communication service is still bound, the step service bind and the
			// analytics start report are both skipped.
			if (IsBound)
				return;


			var svcIntent = new Intent(this, typeof(StepService));
			stepSvcConn = new StepServiceConnection(this);
			// AutoCreate creates the step service if it is not running. The connection object lets
			// StepServiceConnection hand its binder back to this activity.
			BindService(svcIntent, stepSvcConn, Bind.AutoCreate);
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop()
		{
			base.OnStop();
			// Only the communication connection is unbound here, and clearing IsBound makes the
			// next OnStart bind the step service again.
			if (IsBound)
			{
				UnbindService(commSvcConn);
				IsBound = false;
			}
			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}


		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (IsBound)
			{
				UnbindService(commSvcConn);
				IsBound = false;
			}

			// UnregisterReceiver throws when the receiver is not registered, so each call is
			// wrapped and the exception only printed.
			try{
				if (commBroadcastReceiver != null)
					UnregisterReceiver(commBroadcastReceiver);
			}
			catch(Exception ex) {
				Console.WriteLine (ex.ToString ());
			}

			try {
				if (bluetoothStatusChangeReceiver != null)
					UnregisterReceiver (bluetoothStatusChangeReceiver);
			}
			catch(Exception ex) {
				Console.WriteLine (ex.ToString ());
			}

			try
			{
				UnbindService(stepSvcConn);
			}
			catch 
			{
				// error happen when first user login app and cannot login, set profile and go to main screen, then close app 
			}

			// BluetoothHelper keeps its own manager, and it is released only when the activity is
			// destroyed.
			BluetoothHelper.ReleaseBluetoothManager ();
		}

		protected override void OnPause()
		{
			base.OnPause();
			
			// Clearing these first stops MessageReceiver from re-rendering the dashboard while the
			// screen is hidden.
			isViewVisible = false;
			isVisible = false;
            
			// The steps handler is detached while paused, and OnResume reattaches it when
			// registered is false.
			if ((registered) && (stepsBinder != null)){
				stepsBinder.StepService.PropertyChanged -= HandlePropertyChanged;
				registered = false;
			}

			dashboardFragment.isSyncing = false;

			// isVisible (kept by BaseActivity) stays true while the network tab, or the profile
			// tab without EditProfileActivity on top, is selected; OnResume sets it back to true
			// in every case.
			if (isNetworkTabSelected || (isProfileTabSelected && !EditProfileActivity.isShowing))
			{
				isVisible = true;
			}
			else
			{
				isVisible = false;
			}

			// This pairs with RegisterReceiver in OnResume; a failure is printed so that pausing
			// goes on.
			try{
				if (messageReceiver != null)
					UnregisterReceiver(messageReceiver);
			}
			catch(Exception ex) {
				Console.WriteLine (ex.ToString ());
			}

		}

		protected override void OnResume()
		{
			base.OnResume();
            
			if (MainActivity.NeedShowNotificationActivity)
			{
				MainActivity.NeedShowNotificationActivity = false;
				Intent intent = new Intent(this, typeof(MessageDetailsActivity));
				intent.PutExtra("notificationId", MainActivity.NotificationId);
				intent.PutExtra("body", MainActivity.NotificationMessage);
				intent.PutExtra("title", MainActivity.NotificationTitle);
				intent.PutExtra("messageType", MainActivity.MessageType);
				StartActivity(intent);
			}
			// The dashboard's parent is re-linked if it was lost, and its sync button is hidden.
			// The button is enabled only when the login result has a user with at least one
			// device, otherwise it is disabled and grey.
			if (dashboardFragment != null)
            {
                if (dashboardFragment.parent == null)
                {
                    dashboardFragment.parent = this;
                }
				dashboardFragment.syncDeviceBtn.Visibility = ViewStates.Invisible;
				isVisible = true;
				isViewVisible = true;
				if (GlobalBundle.loginReturn == null || GlobalBundle.loginReturn.User == null || GlobalBundle.loginReturn.User.Devices == null || GlobalBundle.loginReturn.User.Devices.Count <= 0) 
				{
					dashboardFragment.syncDeviceBtn.Enabled = false;
					dashboardFragment.syncDeviceBtn.SetTextColor (Color.Gray);
				} else {
					dashboardFragment.syncDeviceBtn.Enabled = true;
					dashboardFragment.syncDeviceBtn.SetTextColor (Color.White);

					// The last Band device in the list wins. For devices [Band A, another type,
					// Band B], ownDeviceCode becomes B's code; with no Band it keeps its earlier
					// value.
					var device = GlobalBundle.loginReturn.User.Devices.LastOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
					if (device != null)
						ownDeviceCode = device.DeviceCode;
				}
            }
			DateTime registrationDate;
			// The registration date is parsed with the server format in the invariant culture, and
			// Converter parses it when that fails; either way it is turned into local time.
			if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out registrationDate))
			{
				registrationDate = registrationDate.ToLocalTime();
			}
			else
			{
				registrationDate = Converter.parseDateTimeFromString (GlobalBundle.localUser.RegistrationDate);
				registrationDate = registrationDate.ToLocalTime ();
			}

			// If the device date is earlier than the registration day, a dialog that cannot be
			// cancelled forces a logout when OK is pressed. Example: registered on day D, with the
			// clock set to D minus one, the alert shows.
			if (DateTime.Today < registrationDate.Date) {
				RunOnUiThread (() => {
					var alertBuilder = new Android.App.AlertDialog.Builder (this);
					alertBuilder.SetCancelable (false);
					alertBuilder.SetTitle ("Warning!");
					alertBuilder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alertBuilder.SetMessage ("There is a problem with your current date. Please check your Date & time setting on your device and try again.");
					alertBuilder.SetPositiveButton ("OK", delegate {
						forceLogout();
					});
					alertBuilder.Show ();
				});
			}

			firstRun = false;
			
            // This reattaches the handler that OnPause detached. It is skipped when the Binder
            // setter already attached it, or when the step service has not bound yet.
            if ((!registered) && (stepsBinder != null))
			{
				stepsBinder.StepService.PropertyChanged += HandlePropertyChanged;
				registered = true;
			}

			RefreshDatePicker ();

			AndHUD.Shared.Dismiss ();

			isVisible = true;

			// If registering fails, the filter and receiver are rebuilt with the same four actions
			// as in OnCreate and registered once more, without a further catch.
			try{
				RegisterReceiver(messageReceiver, intentFilter);
			}
			catch(Exception ex) {
				Console.WriteLine (ex.ToString ());
				intentFilter = new IntentFilter();
				intentFilter.AddAction (UserDefaultsHelper.UIFinishSyncingNotification);
				intentFilter.AddAction (UserDefaultsHelper.UIServiceSyncStartedNotification);
				intentFilter.AddAction (UserDefaultsHelper.UIServiceSyncEndedNotification);
				intentFilter.AddAction (UserDefaultsHelper.UIServiceUpdateDataEndedNotification);
				messageReceiver = new MessageReceiver (this);
				RegisterReceiver(messageReceiver, intentFilter);
			}

			// When background loading is on, the selected day is added to the sync list on a
			// worker task, and its exceptions are swallowed.
			if (UserDefaultsHelper.enableLoadBackground == true)
			{
				Task.Factory.StartNew(() =>
					{
						try {
							MeasurementsHelper.AddSyncDay(this, MeasurementsHelper.selectingDate, true);
						}
						catch(Exception) {

						}
					});
			}
		}

		// Back sets the shared exit flag and finishes this activity instead of the default back
		// behaviour.
		public override void OnBackPressed() 
		{
			HelperMethods.isExit = true;
			Finish ();
		}

		// The date adapter is refreshed and then the pager is placed. A negative stored position,
		// which is -1 after a logout, jumps without animation to the last page. A stored position
		// is restored with animation only when isDateClicked is set, and otherwise the pager stays
		// where it is. Example: 10 weeks and position -1 give item 9. The resulting position is
		// saved, and the fragment at that position redraws MeasurementsHelper.selectingDate.
		public void RefreshDatePicker()
		{
			if (dashboardFragment != null)
			{
				dashboardFragment.dpAdapter.Refresh ();
				var dpCount = dashboardFragment.dpAdapter.datePickerWeeks.Count();
				if (GlobalBundle.datePickerCurrentPosition < 0)
				{
					dashboardFragment._viewPager.SetCurrentItem(dpCount-1, false);
				}
				else if (GlobalBundle.datePickerCurrentPosition >= 0 && GlobalBundle.isDateClicked)
				{
					dashboardFragment._viewPager.SetCurrentItem (GlobalBundle.datePickerCurrentPosition, true);
				}
				int position = dashboardFragment._viewPager.CurrentItem;
				currentFragment = dashboardFragment.dpAdapter.getFragment(position);
				GlobalBundle.datePickerCurrentPosition = position;
				if (currentFragment != null)
				{
					currentFragment.refreshWithDate(MeasurementsHelper.selectingDate);
				}else if (currentFragment != null && GlobalBundle.shouldBeRefreshed)
				{
					currentFragment.RenderJustFlower(MeasurementsHelper.selectingDate);
				}
			}
		}

		// StartService runs before BindService, so the communication service stays started after
		// this activity unbinds; binding alone would stop it once the last client left.
		void InitServiceConnection(){
			var svcIntent = new Intent(this, typeof(CommunicationService));
			commSvcConn = new CommunicationServiceConnection (this);
			StartService (svcIntent);
			BindService(svcIntent, commSvcConn, Bind.AutoCreate);
		}

		void InitializeComponents()
		{
			// The offline alert only informs the user; the screen is still built.
			if(!HelperMethods.IsNetworkConnectionOn(this, false))
			{
				RunOnUiThread (() =>
					{
						var alertBuilder = new Android.App.AlertDialog.Builder (this);
						alertBuilder.SetTitle ("No Internet connection");
						alertBuilder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alertBuilder.SetMessage ("Please check your connection and try again");
						alertBuilder.SetPositiveButton ("OK", delegate {
						});
						alertBuilder.Show ();
					});
			}

			dashboardButton = FindViewById<Button> (Resource.Id.dashboardButton);
			profileButton = FindViewById<Button> (Resource.Id.profileButton);

			dashboardLabel = FindViewById<TextView>(Resource.Id.dashboard_label);
			profileLabel = FindViewById<TextView>(Resource.Id.profile_label);

			// A dashboard fragment kept by the FragmentManager under this tag is reused, and a new
			// one is created only when none is found.
			dashboardFragment = (DashboardFragment)FragmentManager.FindFragmentByTag("DashboardFragment");

			if (dashboardFragment == null) 
			{
				dashboardFragment = DashboardFragment.NewInstance(this);
				FragmentManager.BeginTransaction().Add(dashboardFragment, "DashboardFragment");
			}
			profileFragment = new ProfileFragment();

			// The dashboard replaces the content frame and the profile fragment is added hidden,
			// so switching tabs only toggles visibility. CommitAllowingStateLoss lets the commit
			// run even after the state is saved, at the cost of losing it on restore.
			FragmentManager.BeginTransaction ()
				.Replace(Resource.Id.content_frame, dashboardFragment)
				.Add(Resource.Id.content_frame, profileFragment)
				.Hide(profileFragment)
				.CommitAllowingStateLoss();

			SetCurrentViewPagerItem (1);

			menuItems = this.Resources.GetStringArray(Resource.Array.DrawerItemsList);

			drawerPane = FindViewById<RelativeLayout>(Resource.Id.drawerPane);
			profileImage = FindViewById<ImageView>(Resource.Id.profile_image);
			_drawer = FindViewById<CustomDrawerLayout>(Resource.Id.drawer);
			versionNumberInProfile = FindViewById<TextView> (Resource.Id.versionnumber_profilelabel);
			subscriptionField = FindViewById<TextView>(Resource.Id.membership_field);
			// Locked closed, the drawer cannot be swiped open; OpenDrawer opens it from code.
			_drawer.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
			_drawerList = FindViewById<ListView>(Resource.Id.left_drawer);
			userName = FindViewById<TextView> (Resource.Id.username);
			desc = FindViewById<TextView> (Resource.Id.time);

			// The name is shown only when both first and last names are non-empty, otherwise the
			// field is blank.
			dbUser = DatabaseHelper.GetCurrentUser();

			if (!String.IsNullOrEmpty(dbUser.FirstName) && !String.IsNullOrEmpty(dbUser.LastName))
			{
				userName.Text = dbUser.FirstName + " " + dbUser.LastName;
			}
			else
			{
				userName.Text = string.Empty;
			}

			// The order of these items must match the cases in SelectItem: 0 Dashboard, 1 Goals, 2
			// Profile, 3 Devices, 4 Settings, 5 Support.
			List<NavItem> navItems = new List<NavItem>();
			navItems.Add (new NavItem ("Dashboard", Resource.Drawable.dashboard32));
			navItems.Add (new NavItem ("Goals", Resource.Drawable.ic_flag_32));
			navItems.Add (new NavItem ("Profile", Resource.Drawable.user32));
			navItems.Add (new NavItem ("Devices", Resource.Drawable.devices32));
			navItems.Add (new NavItem ("Settings", Resource.Drawable.settings32));
			navItems.Add (new NavItem ("Support", Resource.Drawable.chat32));

			DrawerListAdapter adapter = new DrawerListAdapter (this, navItems);
			_drawerList.Adapter = adapter;

			_drawerList.ItemClick += delegate(object sender, AdapterView.ItemClickEventArgs args) {
				SelectItem(args.Position);
			};   

			progressBarMyProgress = (ProgressCircleSmall)FindViewById(Resource.Id.myProgress);
			progressBarMyProgress.SetMainColor(Resources.GetColor(Resource.Color.app_red));

		}

		// Divides pixels by the display density; for example 300 px at density 2.0 gives 150 dp.
		static float DpFromPx(int px)
		{
			return px / Application.Context.Resources.DisplayMetrics.Density;
		}

		// Case 0 has the same effect as the dashboard tab button; cases 1 to 4 open another
		// activity, and case 5 opens the support link. The drawer is closed whatever the position,
		// including unknown ones.
		private void SelectItem(int position) 
		{
			_drawerList.SetItemChecked(position, true);

			switch (position) {
			case 0:
				FragmentManager.BeginTransaction ()
					.Show (dashboardFragment)
					.Hide (profileFragment)
					.CommitAllowingStateLoss ();

				SetCurrentViewPagerItem (1);
				isNetworkTabSelected = false;
				isProfileTabSelected = false;
				break;
			case 1:
				var intent1 = new Intent (this, typeof(GoalSettingsActivity));
				StartActivity (intent1);
				break;
			case 2:
				var intent = new Intent (this, typeof(EditProfileActivity));
				StartActivity (intent);
				break;
			case 3:
				var intent2 = new Intent (this, typeof(DeviceManagerActivity));
				StartActivity (intent2);
				break;
			case 4:
				Intent settings = new Intent (this, typeof(SettingsActivity));
				StartActivity (settings);
				break;
			case 5:
				OnSupportLinkClick();
				break;
			default:
				break;
			}
			_drawer.CloseDrawer(drawerPane);
		}

		private void OnSupportLinkClick()
		{
			// When offline, an alert is shown and nothing is opened.
			if (!HelperMethods.IsNetworkConnectionOn (this, false)) {
				RunOnUiThread (() => {
					var alertBuilder = new Android.App.AlertDialog.Builder (this);
					alertBuilder.SetTitle ("No Internet connection");
					alertBuilder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alertBuilder.SetMessage ("Please check your connection and try again");
					alertBuilder.SetPositiveButton ("OK", delegate {
					});
					alertBuilder.Show ();
				});
				return;
			}
			// The link opens through ACTION_VIEW. If parsing or StartActivity throws, for example
			// because no app handles the link, an alert shows the link instead.
			try {
				Android.Net.Uri uri = Android.Net.Uri.Parse (GalriVel.Global.ObbeTecSupportLink);
				Intent myIntent = new Intent (Intent.ActionView, uri);
				StartActivity (myIntent);			
			} catch (Exception) {
				RunOnUiThread (() => {
					var alertBuilder = new Android.App.AlertDialog.Builder (this);
					alertBuilder.SetTitle ("Can not open url");
					alertBuilder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alertBuilder.SetMessage ("Can not open url " + GalriVel.Global.ObbeTecSupportLink);
					alertBuilder.SetPositiveButton ("OK", delegate {
					});
					alertBuilder.Show ();
				});
			}
		}

		void InitializeEvents()
		{
			// InitializeComponents must run first, because it assigns the buttons and image that
			// the handlers attach to.
			InitializeComponents();
			dashboardButton.Click += DashboardButtonClick;
			profileButton.Click += ProfileButtonClick;
			profileImage.Click += ProfileImageClick;
		}

		void ProfileImageClick (object sender, EventArgs e)
		{
			var intent = new Intent (this, typeof(EditProfileActivity));
			StartActivity (intent);
		}



		void NetworkingButtonClick (object sender, EventArgs e)
		{
			
		}

		// This shows the dashboard, styles the tabs for it and clears both tab flags that OnPause
		// reads.
		void DashboardButtonClick (object sender, EventArgs e)
		{	
			FragmentManager.BeginTransaction ()
				.Show (dashboardFragment)
				.Hide (profileFragment)
				.CommitAllowingStateLoss ();

			SetCurrentViewPagerItem (1);
			isNetworkTabSelected = false;
			isProfileTabSelected = false;
		}

		// This shows the profile fragment and sets isProfileTabSelected, which keeps isVisible
		// true in OnPause unless EditProfileActivity is showing.
		void ProfileButtonClick (object sender, EventArgs e)
		{	
			FragmentManager.BeginTransaction ()
				.Hide (dashboardFragment)
				.Show (profileFragment)
				.CommitAllowingStateLoss ();

			SetCurrentViewPagerItem (2);
			isNetworkTabSelected = false;
			isProfileTabSelected = true;

		}

		// 0, 1 and 2 each set a tab style (1 dashboard, 2 profile); any other value leaves the tab
		// styles unchanged.
		public void SetCurrentViewPagerItem(int position)
		{
			switch (position) {
			// Cases 0 and 2 set the same label colours and the same dashboard background; they
			// differ only in the profile button background.
			case 0:
				dashboardButton.SetBackgroundResource (Resource.Drawable.networking_active);
				profileButton.SetBackgroundResource (Resource.Drawable.profileinactive);
				dashboardLabel.SetTextColor (Resources.GetColor (Resource.Color.active_green));
				profileLabel.SetTextColor (Resources.GetColor (Resource.Color.app_red));
				break;
			case 1:
				dashboardButton.SetBackgroundResource (Resource.Drawable.networkinactive);
				profileButton.SetBackgroundResource (Resource.Drawable.profileinactive);
				dashboardLabel.SetTextColor (Resources.GetColor (Resource.Color.app_red));
				profileLabel.SetTextColor (Resources.GetColor (Resource.Color.active_green));
				break;
			case 2:
				profileButton.SetBackgroundResource (Resource.Drawable.profileactive);
				dashboardButton.SetBackgroundResource (Resource.Drawable.networking_active);
				dashboardLabel.SetTextColor (Resources.GetColor (Resource.Color.active_green));
				profileLabel.SetTextColor (Resources.GetColor (Resource.Color.app_red));
				break;
			}
		}

		// Today's average goal score is computed from the goal values, the daily progress and the
		// goal settings, then turned by FlowerProgress into the arc value that the small circle
		// shows and animates.
		public void OpenDrawer()
		{
			_drawer.OpenDrawer (drawerPane);

			var dbGoalValues = DatabaseHelper.GetGoalValuesForDate(DateTime.Now);
			var dailyProgress = DatabaseHelper.GetDailyProgress(DateTime.Now, dbGoalValues, null);
			var dbGoalSettings = DatabaseHelper.GetGoalSettings();

			myResultPercent = DatabaseHelper.GetAverageScoreFromDailyProgress(dailyProgress, dbGoalSettings);

			myResultAngle = FlowerProgress.GetArcPercentage(myResultPercent);

			progressBarMyProgress.SetProgress(myResultAngle);
			progressBarMyProgress.SetCircleAnimation (myResultAngle, true);

			if (GlobalBundle.localUser != null)
			{
				HelperMethods.DisplayImage (GlobalBundle.localUser.UserPic,profileImage,false);
			}

			string lastSyncDate = String.Empty;
			// The stored sync time is formatted as month/day and 12-hour time, so 14:05 prints as
			// 02:05 PM after the day. A missing or unparseable value shows N/A.
			if (UserDefaultsHelper.GetServiceSyncDate() != null && UserDefaultsHelper.GetServiceSyncDate() != String.Empty) {

				try {
					lastSyncDate = Convert.ToDateTime (UserDefaultsHelper.GetServiceSyncDate ()).ToString ("MM/dd hh:mm tt");
				} catch (Exception) {

				}
			}
			desc.Text = lastSyncDate == string.Empty ? "Last synced: N/A" : "Last synced: " + lastSyncDate;
			Android.Util.Log.Debug ("test", "expired: " + Convert.ToDateTime (GlobalBundle.localUser.SubscriptionExpiration).Millisecond + "  -now: " + DateTime.Now.Millisecond);
			// The remaining membership time is turned from milliseconds into whole days, and
			// TimeUnit drops any fraction: 36 hours left shows 1 day. After expiry the count is
			// zero or negative.
			subscriptionField.Text = "Membership: "+TimeUnit.Days.Convert((long)(Convert.ToDateTime (GlobalBundle.localUser.SubscriptionExpiration) - DateTime.Now).TotalMilliseconds,TimeUnit.Milliseconds)+" days";
			versionNumberInProfile.Text = UserDefaultsHelper.GetVersionNumber ();
		}

		public void ScaningTimedOut()
		{
			// Called when a Bluetooth scan times out, so the dashboard stops treating a sync as
			// running.
			dashboardFragment.isSyncing = false;
		}

		void SyncDataFailed(string reasonMessage)
		{
			// The HUD and toast are posted to the UI thread, while the syncing flag is cleared on
			// the calling thread.
			RunOnUiThread(() =>
				{
					AndHUD.Shared.Dismiss();
					Toast.MakeText(this, reasonMessage, ToastLength.Long).Show();
				});
			dashboardFragment.isSyncing = false;
		}

		// Without a stored sync date, this returns today's midnight. Otherwise it returns the
		// stored time with the seconds dropped; for example 10:42:37 becomes 10:42:00.
		System.DateTime GetLastSyncDate()
		{
			string dateString = UserDefaultsHelper.GetServiceSyncDate();
			DateTime start = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,0,0,0);
			if (!string.IsNullOrEmpty(dateString))
			{
				DateTime date = Converter.parseDateTimeForSync(dateString);

				start = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
			}

			return start;
		}

		// Uploads local changes to the server. When isShowLoadingIndicator is false, as for the
		// auto-sync replay, most failures end silently. The first two checks need a network
		// connection and both a session and a local user, and return early otherwise.
		public void SaveSyncDate(string date, bool isShowLoadingIndicator)
		{
			if (!HelperMethods.IsNetworkConnectionOn (this, false)) {
				if (isShowLoadingIndicator) {
					AndHUD.Shared.Dismiss ();
					RunOnUiThread (() => {
						Toast.MakeText (this, "No Internet connection.", ToastLength.Long).Show ();
					});
				}
				return;
			}

			if (GlobalBundle.session == null || GlobalBundle.localUser == null)
			{
				if (isShowLoadingIndicator)
				{
					AndHUD.Shared.Dismiss();
					RunOnUiThread(() => {
						Toast.MakeText(this, "Invalid token.", ToastLength.Long).Show();
					});
				}
				return;
			}

			try
			{
				var dbDirtyFlags = DatabaseHelper.GetDirtyFlags();
				// Goals are uploaded only when their dirty flag is set. The flag is cleared and
				// saved after SaveGoalsOnCloud returns, and an exception before that leaves it set
				// for the next sync.
				if (dbDirtyFlags.IsGoalDirty)
				{
					var dbGoalSettings = DatabaseHelper.GetGoalSettings();
					var goalSteps = DatabaseHelper.GetGoals(DBEnums.GoalType.Steps);
					var goalHydration = DatabaseHelper.GetGoals(DBEnums.GoalType.Hydration);
					var goalCalorieBurn = DatabaseHelper.GetGoals(DBEnums.GoalType.CalorieBurn);
					var goalActivity = DatabaseHelper.GetGoals(DBEnums.GoalType.Activity);
					var goalSleep = DatabaseHelper.GetGoals(DBEnums.GoalType.Sleep);
					var goalWeight = DatabaseHelper.GetGoals(DBEnums.GoalType.Weight);

					var goalGrain = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionGrain);
					var goalFruit = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionFruit);
					var goalDairy = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionDairy);
					var goalVegetable = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionVegetable);
					var goalProtein = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionProtein);

					MeasurementsHelper.SaveGoalsOnCloud(dbGoalSettings, goalSteps, goalHydration, goalCalorieBurn, goalActivity, goalSleep, goalWeight,
						goalGrain, goalFruit, goalDairy, goalVegetable, goalProtein
						, GlobalBundle.IsNutritionGoalsSet, this);
					dbDirtyFlags.IsGoalDirty = false;
					DatabaseHelper.InsertOrUpdateDirtyFlags(dbDirtyFlags);
				}

				// The date is stored as pending before anything is sent and is cleared only on
				// success or when there is nothing to send, so an interrupted upload is replayed
				// by OnCreate.
				UserDefaultsHelper.SetAutoServiceSyncDate(date);

				var contractMeasurements = MeasurementsHelper.GetAllMeasurementToSync();

				// Get New Session if GlobalBundle.session is null for auto sync case.
				if (GlobalBundle.session == null)
				{
					// The silent path never logs in again and returns here without uploading.
					if (isShowLoadingIndicator == false)
						return;

					// Get new session
					var dbUser = DatabaseHelper.GetCurrentUser();
					// The login is rebuilt from the stored user, with this app's caller id and the
					// Android access type; a stored device token is added only when one exists.
					var login = new Login() { Email = dbUser.Email, OtherTruth = dbUser.Password, CallerApp = ((int)GalriVel.CallerApps.ObbeTec).ToString(), AppAccessDeviceType = (byte)GalriVel.Device.DeviceAccessType.Android };
					if (UserDefaultsHelper.GetDeviceToken() != string.Empty)
					{
						login.AppAccessDeviceToken = UserDefaultsHelper.GetDeviceToken();
					}
					LoginReturn loginReturn = null;
					try
					{
						string TAG = "PivotalTest";
						Log.Warn (TAG, "MainScreenActivity:1092 this is a warning message");
						loginReturn = ServiceHandler.Instance.Login(login);
					}
					catch (Exception ex)
					{
						RunOnUiThread(() => {
							var alertBuilder = new Android.App.AlertDialog.Builder(this);
							alertBuilder.SetTitle("Login failed");
							alertBuilder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
							alertBuilder.SetMessage(ex.Message);
							alertBuilder.SetPositiveButton("OK", delegate {
							});
							AndHUD.Shared.Dismiss ();
							alertBuilder.Show();
						});
					}

					var session = loginReturn.Session;
					if (session != null)
					{
						GlobalBundle.session = session;
						if (loginReturn.User != null)
						{
							var userDevices = loginReturn.User.Devices;
							// The local device table is replaced as a whole by the device list
							// from the server.
							DatabaseHelper.DeleteAllDevices();
							if (userDevices != null && userDevices.Count > 0)
							{
								var dbDeviceList = userDevices.Select(Converter.ToDBContract);
								foreach (var dbDevice in dbDeviceList)
								{
									DatabaseHelper.InsertOrUpdateDevice(dbDevice);
								}
							}
						}
					}
				}

				if (contractMeasurements != null && contractMeasurements.Count > 0)
				{
					InitializeProgressBar("Uploading measurements...");

					// A batch of at least MEASUREMENTS_LENGHT items, with the indicator on, is
					// sent in chunks on a background task. Any smaller batch, and any silent sync
					// whatever its size, goes out in a single request.
					if (contractMeasurements.Count >= UserDefaultsHelper.MEASUREMENTS_LENGHT && isShowLoadingIndicator == true)
					{
						ShowProgressBar ();
						Task.Factory.StartNew(() =>
						{
							SendMeasurementsInChunks(date, contractMeasurements);
							CloseProgressBar();
						});
					}
					else
					{
						if (isShowLoadingIndicator == true)
							ShowProgressBar ();
						Task.Factory.StartNew(() =>
					    {
						    try
						    {
								// On success the bar jumps to 100, the pending date is cleared and
								// the toast appears only when the indicator is on. A false result
								// or an exception clears nothing, so the date stays pending.
								if (ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, contractMeasurements))
								{
									SetValueProgressBar(100);
									if (isShowLoadingIndicator)
										CloseProgressBar();
									
									RunOnUiThread(() =>
									              {
                    	                  	              AndHUD.Shared.Dismiss();
														  if (isShowLoadingIndicator == true)
														  {
															  Toast.MakeText (this, "Measurements saved successfully.", ToastLength.Long).Show ();							              
														  }
                                                      	  UserDefaultsHelper.SetAutoServiceSyncDate("");
									                });
								}
								else if (isShowLoadingIndicator)
								{
									CloseProgressBar();
									RunOnUiThread(() =>
									{
										AndHUD.Shared.Dismiss();
										Toast.MakeText(this, "Measurements were not saved. Please try to synchronize again.", ToastLength.Long).Show();
									});
								}
						    }
						    catch (Exception ex)
						    {
						    	Console.WriteLine("Measurements were not saved, reason " + ex.Message);
								if (isShowLoadingIndicator)
						    	{
						    		CloseProgressBar();
                            		RunOnUiThread(() =>
                            		{
                                		AndHUD.Shared.Dismiss();
                                		Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                            		});
						    	}
						    }
					    });
					}
				}
				else
				{
					// With nothing to send, the toast is shown even on the silent path, and the
					// pending date is cleared.
					RunOnUiThread(() =>
						{
							AndHUD.Shared.Dismiss();
							Toast.MakeText(this, "No new data to sync.", ToastLength.Long).Show();

							UserDefaultsHelper.SetAutoServiceSyncDate("");
						});
				}

				// This runs right after the upload task is started, not after it ends: the pager
				// jumps to the last week and redraws today.
				if (isShowLoadingIndicator)
				{
					AndHUD.Shared.Dismiss();
					RunOnUiThread(() =>
						{
							dashboardFragment._viewPager.SetCurrentItem(dashboardFragment.dpAdapter.numberOfWeeks-1, true);
							int position = dashboardFragment._viewPager.CurrentItem;
							currentFragment = dashboardFragment.dpAdapter.getFragment(position);
							if (currentFragment != null)
							{
								currentFragment.refreshWithDate (DateTime.Now);
							}
						});
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Measurements were not saved, reason " + ex.Message);
				if (isShowLoadingIndicator) {
					CloseProgressBar ();
					RunOnUiThread (() => {
						AndHUD.Shared.Dismiss ();
						Toast.MakeText (this, ex.Message, ToastLength.Long).Show ();
					});
				}
			}
		}

		// Clears the session globals, the stored credentials and the restart Bluetooth counter,
		// then returns to MainActivity and finishes. The registration-date alert calls this when
		// the device date is wrong.
		public void forceLogout()
		{
			GlobalBundle.session = null;
			GlobalBundle.deviceType = DBEnums.DeviceType.None;
			GlobalBundle.newUser = null;
			GlobalBundle.localUser = null;
			GlobalBundle.datePickerCurrentPosition = -1;

			UserDefaultsHelper.SetUserEmail(string.Empty);
			UserDefaultsHelper.SetUserPassword(string.Empty);
			UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (0);
			var intent = new Intent(this, typeof(MainActivity));
			intent.SetFlags(ActivityFlags.ReorderToFront);
			StartActivity(intent);

			Finish();
		}

		public void SendMeasurementsInChunks(string date, List<Measurement> contractMeasurements)
		{
			// This is ceiling division: 250 items with chunks of 100 give 3 chunks of 100, 100 and
			// 50, and progress goes 33, 66 and 100 by integer division. An empty list gives 0
			// chunks and takes the success path.
			int countChunks = (contractMeasurements.Count % UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK == 0) ? (contractMeasurements.Count / UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK) : (contractMeasurements.Count / UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK + 1);
			bool isSent = true;
			for (int i = 1; i <= countChunks; i++)
			{
				List<Measurement> listMeasurement = null;
				listMeasurement = contractMeasurements.Skip((i - 1) * UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK).Take(UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK).ToList();
				try
				{
					// Sending stops at the first chunk that returns false or throws. Chunks sent
					// before it are not resent or rolled back here, and the pending date stays
					// set, so a later sync sends the whole list again.
					if (ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, listMeasurement))
					{
						SetValueProgressBar((i * 100) / countChunks);
					}
					else
					{
						isSent = false;
						break;
					}
				}
				catch (Exception)
				{
					isSent = false;
					break;
				}
			}
			// This runs on the background task, so every UI change is posted with RunOnUiThread.
			// On success the pending date is cleared and the pager is moved to the latest week.
			if (isSent)
			{
				RunOnUiThread(() => {
					AndHUD.Shared.Dismiss();
					Toast.MakeText(this, "Measurements saved successfully.", ToastLength.Long).Show();
					UserDefaultsHelper.SetAutoServiceSyncDate("");
					dashboardFragment._viewPager.SetCurrentItem(dashboardFragment.dpAdapter.numberOfWeeks-1, true);
					int position = dashboardFragment._viewPager.CurrentItem;
					currentFragment = dashboardFragment.dpAdapter.getFragment(position);
					if (currentFragment != null)
					{
						currentFragment.refreshWithDate (DateTime.Now);
					}
				});
			}
			else
			{
				AndHUD.Shared.Dismiss();
				RunOnUiThread(() =>
					{
						var alertBuilder = new Android.App.AlertDialog.Builder(this);
						alertBuilder.SetTitle("Save measurement");
						alertBuilder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						alertBuilder.SetMessage("Save measurement one or some parts failed!. Please try to synchronize again.");
						alertBuilder.SetPositiveButton("OK", delegate
							{
							});
						alertBuilder.Show();
					});
			}
		}

		public void InitializeProgressBar (string message)
		{
			// The dialog is created once and the message is used only then; later calls with
			// another text change nothing. Off the UI thread, creation is posted, so
			// progressDialog can still be null when this returns. Max 100 makes
			// SetValueProgressBar take a percentage, and the empty number format hides the "x/100"
			// text.
			if (progressDialog == null)
			{
				RunOnUiThread (() => {
					progressDialog = new ProgressDialog (this);
					progressDialog.SetProgressStyle (ProgressDialogStyle.Horizontal);
					progressDialog.SetCanceledOnTouchOutside (false);
					progressDialog.SetMessage (message);
					progressDialog.SetProgressNumberFormat (string.Empty);
					progressDialog.SetCancelable (false);
					progressDialog.Max = 100;
					progressDialog.Progress = 0;
				});
			}
		}

		public void SetValueProgressBar(int value)
		{
			// Posted to the UI thread because the upload tasks call it from background threads; a
			// missing dialog is ignored.
			RunOnUiThread(() =>
				{
					if (progressDialog != null)
						progressDialog.Progress = value;
				});
		}

		public void ShowProgressBar ()
		{
			// Shows the dialog only when it exists and is not already showing. The check runs on
			// the calling thread and the Show call is posted.
			if (progressDialog != null && progressDialog.IsShowing == false)
			{
				RunOnUiThread (() => {
					progressDialog.Show ();
				});
			}
		}

		public void CloseProgressBar ()
		{
			// The calling thread is paused for 250 ms before the reset to 0 and the dismiss are
			// posted; when called on the UI thread, this blocks it for that time.
			if (progressDialog != null && progressDialog.IsShowing == true)
			{
				System.Threading.Thread.Sleep (250);
				RunOnUiThread (() =>
					{
						progressDialog.Progress = 0;
						progressDialog.Dismiss ();
					});
			}
		}

		void InitBroadcastReceiver()
		{
			// This local filter is separate from the intentFilter field. These action strings must
			// match what the communication service broadcasts; the GETFRIENDS actions are accepted
			// but CommSvcReceiver has no case for them.
			IntentFilter intentFilter= new IntentFilter();

			intentFilter.AddAction("ACTION_LOGIN_SUCCESS");
			intentFilter.AddAction("ACTION_LOGIN_FAIL");
			intentFilter.AddAction("ACTION_GETFRIENDS_SUCCESS");
			intentFilter.AddAction("ACTION_GETFRIENDS_FAIL");
			intentFilter.AddAction("ACTION_SAVEMEASUREMENTS_SUCCESS");
			intentFilter.AddAction("ACTION_SAVEMEASUREMENTS_FAIL");
			intentFilter.AddAction("ACTION_SYNCMEASUREMENTS_SUCCESS");
			intentFilter.AddAction("ACTION_SYNCMEASUREMENTS_FAIL");
			intentFilter.AddAction ("ACTION_SAVEGOALS_SUCCESS");
			intentFilter.AddAction ("ACTION_SAVEGOALS_FAIL");
			intentFilter.AddAction ("ACTION_CONNECTEDTODEVICE_SUCCESS");
			intentFilter.AddAction ("ACTION_BLUETOOTHSCAN_TIMEOUT");

			RegisterReceiver(commBroadcastReceiver, intentFilter);
		}

		void InitBluetoothBroadcastReceiver()
		{
			// Only adapter state changes are delivered here; BluetoothStatusChange reads the new
			// state from the intent extra.
			IntentFilter intentFilter= new IntentFilter();
			intentFilter.AddAction (BluetoothAdapter.ActionStateChanged);
			RegisterReceiver(bluetoothStatusChangeReceiver, intentFilter);
		}

		void StartStepService()
		{
			// Calling StartService on a running service only sends it another start command and
			// does not create a second instance. Failures are swallowed, so OnCreate and OnStart
			// go on.
			try {
				var svcIntent = new Intent (this, typeof(StepService));
				StartService (svcIntent);
			}
			catch(Exception) {
			}
		}

		void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Notifications for any other property are dropped at this check.
			if (e.PropertyName != "StepsToday")
			{
				return;
			}
		}

		// The manifest attributes also register this type for BOOT_COMPLETED. An instance the
		// system creates for that broadcast has Activity null and no matching action, so it does
		// nothing; only the instance registered in OnCreate acts.
		[BroadcastReceiver(Enabled = true)]
		[IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted })]
		public class BluetoothStatusChange : BroadcastReceiver
		{
			public MainScreenActivity Activity;
			public override void OnReceive (Context context, Intent intent)
			{
				if (intent.Action == BluetoothAdapter.ActionStateChanged) {
					// A missing state extra gives -1, which matches neither On nor Off.
					int state = intent.GetIntExtra (BluetoothAdapter.ExtraState, -1);
					global::Android.Bluetooth.State bluetoothState = (global::Android.Bluetooth.State)state;
					// On ends the dashboard's syncing state. Off turns the adapter back on only
					// when DisableBluetooth set the flag, and the flag is cleared so that a
					// turn-off by the user is left alone.
					if (bluetoothState == global::Android.Bluetooth.State.On) {
						if (Activity != null)
							Activity.EnableSyncing();
					} else if (bluetoothState == global::Android.Bluetooth.State.Off && Activity.isAutoTurnOffBluetooth == true) {
						Activity.EnableBluetooth();
						Activity.isAutoTurnOffBluetooth = false;
					}
				}
			}
		}

		public class MessageReceiver : BroadcastReceiver {
			readonly MainScreenActivity activity;

			public MessageReceiver(MainScreenActivity activity) {
				this.activity = activity;
			}
				
			public override void OnReceive(Context context, Intent intent)
			{
				// Started shows the indicator, and Ended hides it and re-renders the selected day
				// if the dashboard is visible, but only when this extra equals string.Empty. An
				// Ended with any other extra, including a missing one, and FinishSyncing only hide
				// the indicator; UpdateDataEnded is in the filter but matches no branch.
				string noInternetMessage = intent.GetStringExtra(UserDefaultsHelper.MessageLoadDataNotification);
				ProgressBar progressBar = activity.FindViewById<ProgressBar> (Resource.Id.dashboardMainProgressBar);
				if (intent.Action == UserDefaultsHelper.UIServiceSyncStartedNotification && noInternetMessage == string.Empty)
				{
					if (progressBar != null) {
						HelperMethods.ShowIndicatorSyncing (progressBar);
					}
				}
				else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification && noInternetMessage == string.Empty)
				{
					if (progressBar != null) {
						HelperMethods.HideIndicatorSyncing (progressBar);
					}
					if (activity.dashboardFragment != null && activity.dashboardFragment.dpAdapter.fragment != null && activity.isViewVisible)
					{
						activity.dashboardFragment.dpAdapter.fragment.RenderDashboardFragments (MeasurementsHelper.selectingDate);
					}
				}
				else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification || intent.Action == UserDefaultsHelper.UIFinishSyncingNotification)
				{
					if (progressBar != null) {
						HelperMethods.HideIndicatorSyncing (progressBar);
					}
				}
			}
		}

		public class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
		{
			readonly MainScreenActivity activity;

			public CommunicationServiceConnection(MainScreenActivity activity)
			{
				this.activity = activity;
			}

			/// <summary>
			/// The binder is accepted only if it is a CommunicationServiceBinder; otherwise IsBound
			/// stays false.
			/// </summary>
			public void OnServiceConnected(ComponentName name, IBinder binder)
			{
				var commBinder = binder as CommunicationServiceBinder;
				if (commBinder == null)
					return;

				activity.commBinder = commBinder;
				activity.IsBound = true;
			}

			/// <summary>
			/// This clears IsBound but keeps the last commBinder, so callers must check IsBound
			/// before using it.
			/// </summary>
			public void OnServiceDisconnected(ComponentName name)
			{
				activity.IsBound = false;
			}
		}

		public class CommSvcReceiver : BroadcastReceiver 
		{
			readonly MainScreenActivity activity;

			public CommSvcReceiver(MainScreenActivity activity)
			{
				this.activity = activity;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				// Both save results and the goal save success show toasts, and a scan timeout
				// shows an alert after dismissing the HUD. The remaining listed actions are
				// received and ignored.
				switch (intent.Action)
				{
				case "ACTION_LOGIN_SUCCESS":
					break;

				case "ACTION_LOGIN_FAIL":
					break;

				case "ACTION_SAVEMEASUREMENTS_SUCCESS":
					Toast.MakeText (activity, "Measurements successfully saved", ToastLength.Long).Show ();
					break;

				case "ACTION_SAVEMEASUREMENTS_FAIL":
					// The failure text comes from the broadcast's "Exception" extra and is shown
					// as it is.
					string exception = intent.GetStringExtra ("Exception");
					Toast.MakeText (activity, exception, ToastLength.Long).Show ();
					break;

				case "ACTION_SYNCMEASUREMENTS_SUCCESS":
					break;
				case "ACTION_SAVEGOALS_SUCCESS":
					Toast.MakeText (activity, "Goals successfully saved", ToastLength.Long).Show ();
					break;

				case "ACTION_SAVEGOALS_FAIL":
					break;

				case "ACTION_CONNECTEDTODEVICE_SUCCESS":
					break;

				case "ACTION_BLUETOOTHSCAN_TIMEOUT":
					var alertBuilder = new Android.App.AlertDialog.Builder(activity);
					alertBuilder.SetTitle("Band not found");
					alertBuilder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alertBuilder.SetMessage("No band found. Please try again.");
					alertBuilder.SetPositiveButton("OK", delegate
						{
						});

					AndHUD.Shared.Dismiss();
					alertBuilder.Show();
					break;
				}
			}
		}
	}
}
