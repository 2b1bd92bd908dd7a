/*
 * Handles Google Cloud Messaging intents. RunIntentInService, called from a broadcast receiver,
 * takes a shared partial wake lock and forwards the intent to this service, and OnHandleIntent
 * releases the lock when it finishes. Registration intents store or clear the device token or
 * report an error. Message intents are parsed from JSON, stored in the local notification table
 * for most types, and shown as a system notification. What a tap opens depends on whether the
 * app's process counts as running and whether the static activity field is set.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.OS;
using Newtonsoft.Json.Linq;
using Java.IO;
using DalveTia.Models;

namespace DalveTia
{
	[Service]
	public class MyIntentService: IntentService
	{
		/// <summary>
		/// One lock shared by every call. Each RunIntentInService acquires it once, and each
		/// handled intent releases it once in the finally block.
		/// </summary>
		private static PowerManager.WakeLock sWakeLock;
		private static object LOCK = new object();

		/// <summary>
		/// When null, a running app shows nothing for ordinary messages, and HandleErrors only
		/// logs.
		/// </summary>
		public static Activity activity;

		/// <summary>
		/// Last context passed to RunIntentInService; ShowSystemNotification builds its
		/// notification from it.
		/// </summary>
		private static Context _context;

		public MyIntentService ()
		{
		}

		/// <summary>
		/// Creation is guarded by LOCK so concurrent receivers make only one wake lock. SetClass
		/// then retargets the incoming intent at this service before starting it.
		/// </summary>
		public static void RunIntentInService(Context context, Intent intent) {
			lock(LOCK) {
				if (sWakeLock == null) {
					// This is called from BroadcastReceiver, there is no init.
					var pm = PowerManager.FromContext(context);
					sWakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "My WakeLock Tag");
				}
			}
			_context = context;
			sWakeLock.Acquire();
			intent.SetClass(context, typeof(MyIntentService));
			context.StartService(intent);
		}

		protected override void OnHandleIntent (Intent intent)
		{
			try {
				Log.Error ("GCM","On handle intent");
				Context context =  ApplicationContext;
				// A null action throws here, before any branch, though the finally block still
				// releases the wake lock.
				string action = intent.Action;

				if (action.Equals("com.google.android.c2dm.intent.REGISTRATION"))
				{
					string registrationId = string.Empty;
					string unregistration = string.Empty;
					string error = string.Empty;

					registrationId = intent.GetStringExtra("registration_id");
					unregistration = intent.GetStringExtra("unregistered");
					error = intent.GetStringExtra("error");

					// A missing or empty registration_id falls through to the unregistration and
					// error extras.
					if (!string.IsNullOrEmpty(registrationId))
					{
						UserDefaultsHelper.SetDeviceToken(registrationId);
					}
					else if (unregistration != null)
					{
						UserDefaultsHelper.SetDeviceToken(string.Empty);
					}
					else if (!string.IsNullOrEmpty(error))
						HandleErrors(error);
				}
				else if (action.Equals("com.google.android.c2dm.intent.RECEIVE"))
				{
					HandleMessage(intent);
				}

			} finally {
				// Runs for every intent, including ones that throw, so the lock taken in
				// RunIntentInService is given back.
				lock(LOCK) {
					if (sWakeLock != null)
						sWakeLock.Release();
				}
			}


		}

		private void HandleMessage(Intent intent)
		{
			try{
				// The payload arrives as a serializable extra whose string form must be JSON with
				// NotificationTypeID, NotificationID and Title. A missing extra or bad JSON
				// throws, and the catch at the end stops handling with nothing stored or shown.
				var miniNotification = intent.GetSerializableExtra("miniNotification");

					var message = intent.GetStringExtra("alert");

					var inboxModel = new InboxModel() { Message = message};

				Log.Error("GCM", "Notification showed");


				var jsonObj = JObject.Parse(miniNotification.ToString());

				if (jsonObj != null)
				{
					int notificationType = (int)jsonObj.SelectToken("NotificationTypeID");
					inboxModel.NotificationId = (long)jsonObj.SelectToken ("NotificationID");
					inboxModel.Title = (string)jsonObj.SelectToken ("Title");
					inboxModel.MessageType = notificationType;


					// These three types are shown but not stored in the local table.
					if (notificationType != (int)UserDefaultsHelper.NotificationType.res_plan_reminder &&
						notificationType != (int)UserDefaultsHelper.NotificationType.UpdateApplication &&
						notificationType != (int)UserDefaultsHelper.NotificationType.UnknownUserEvent) {
						DatabaseHelper.InsertNotification (new DbNotification(){ 
							Text = inboxModel.Message, 
							NotificationID = inboxModel.NotificationId, 
							NotificationTypeID = (int)jsonObj.SelectToken ("NotificationTypeID"),
							CallbackParams = (string)jsonObj.SelectToken("CallbackParams"),
							AddedOn = Convert.ToString(DateTime.Now)
						});
					}

				}

				Importance processCode = Importance.Empty;
				// processCode receives the importance of the app's process as found by the scan.
				bool appRunning = CheckApplicationRunning(ref processCode);

				Log.Error ("GCM","Checked app running:"+appRunning);

				// When the app is not running, a tap opens MainActivity, and
				// CheckIsNetworkNotification tells it whether to go on to the notification screen.
				if(!appRunning)
				{
					bool needShowActivity = false;
					if (jsonObj != null) {
						needShowActivity =  UserDefaultsHelper.CheckIsNetworkNotification((int)jsonObj.SelectToken("NotificationTypeID"));
					}
						ShowSystemNotification(inboxModel,processCode,needShowActivity,false);

				}
				else if(activity !=null)
				{
					// When the app is running, network notification types go through
					// ShowSystemNotification. All other types get a notification built here that
					// opens MessageDetailsActivity directly.
					if (jsonObj != null && UserDefaultsHelper.CheckIsNetworkNotification((int)jsonObj.SelectToken("NotificationTypeID")))
						ShowSystemNotification(inboxModel,processCode);
					else{
					Notification.Builder builder = new Notification.Builder (this);
					builder.SetAutoCancel(true);
					builder.SetContentTitle("New notification");
					builder.SetContentText(message);
					builder.SetSmallIcon(Resource.Drawable.logo);
					Intent deatilsActivity = new Intent(this,typeof(DalveTia.Activities.MessageDetailsActivity));
					deatilsActivity.PutExtra ("notificationId", inboxModel.NotificationId);
					deatilsActivity.PutExtra ("body", inboxModel.Message);
					deatilsActivity.PutExtra ("title", inboxModel.Title);
					deatilsActivity.PutExtra ("messageType", inboxModel.MessageType);
					deatilsActivity.SetFlags (ActivityFlags.SingleTop|ActivityFlags.ClearTop);
					// OneShot lets the tap fire only once. The request code is the notification id,
					// so each message gets its own PendingIntent.
					builder.SetContentIntent(PendingIntent.GetActivity(this, (int)inboxModel.NotificationId,deatilsActivity , PendingIntentFlags.OneShot));
					var notification = builder.Build();
					var manager = GetSystemService (NotificationService) as NotificationManager;
					var generator = new System.Random();
					// A random id between 200 and 199999 keeps these notifications from usually
					// replacing one another, unlike ShowSystemNotification, which keys by the
					// notification id.
					var number = generator.Next(200, 200000);
						if(manager!=null){
							manager.Notify (number, notification);
						}
					}
				}
				}catch(Exception ex){

				}
		}

		private bool CheckApplicationRunning(ref Android.App.Importance processCode)
		{
			bool result = false;

			ActivityManager activityManager =
				(ActivityManager)GetSystemService(ActivityService);

			var processInfos =
				activityManager.RunningAppProcesses;
			string processName = string.Empty;
			processCode = Android.App.Importance.Empty;

			// Stops at the first process whose name contains the package fragment. If none
			// matches, the result stays false and processCode stays Empty.
			for(int i =0; i< processInfos.Count;i++)
			{
				if (processInfos [i].ProcessName.Contains ("com.obbetec.www")) {
					processName = processInfos [i].ProcessName;
					processCode = processInfos [i].Importance;
					// Running means any importance other than Service or Empty, so a process in
					// either of those states counts as not running.
					result = !(
						processCode == Android.App.Importance.Service
						|| processCode == Android.App.Importance.Empty);
					break;
				}
			}

			return result;



		}

		private void ShowSystemNotification (InboxModel inboxModel, Android.App.Importance processCode, bool needShowActivity = true, bool isApprunning = true)
		{

			Log.Debug ("GCM", "Create Notification to show:"+isApprunning);
			Notification.Builder builder = new Notification.Builder (_context)
				.SetAutoCancel (true)
				.SetContentTitle ("New notification")
				.SetContentText (inboxModel.Message)
				.SetSmallIcon (Resource.Drawable.logo);
			Log.Debug ("GCM", "Create Notification to show");
			// App running: if the notification screen is open, the content intent wraps an empty
			// Intent. Otherwise the details screen is opened only when a session exists, and with
			// no session no content intent is set.
			if (isApprunning) {
				if (MainActivity.NotificationActivityIsOpen) {
					Log.Debug ("GCM", "NotificationActivityIsOpen");
					builder.SetContentIntent (
						PendingIntent.GetActivity (
							this, 
							0, 
							new Intent (), 
							0
						)
					);

				} else {

					if (!MainActivity.NotificationActivityIsOpen&& GlobalBundle.session!=null)
					{
						Log.Debug ("GCM", "Open MessageDetailsActivity");
					Intent deatilsActivity = new Intent (this, typeof(DalveTia.Activities.MessageDetailsActivity));
					deatilsActivity.PutExtra ("notificationId", inboxModel.NotificationId);
					deatilsActivity.PutExtra ("body", inboxModel.Message);
					deatilsActivity.PutExtra ("title", inboxModel.Title);
					deatilsActivity.PutExtra ("messageType", inboxModel.MessageType);
					// The action is the current millisecond, so successive intents differ and
					// their PendingIntents are not merged. UpdateCurrent refreshes the extras when
					// a request code is reused.
					deatilsActivity.SetAction (System.DateTime.Now.Millisecond.ToString ());
					builder.SetContentIntent (
						PendingIntent.GetActivity (
							this, 
							(int)inboxModel.NotificationId, 
							deatilsActivity, 
							PendingIntentFlags.UpdateCurrent
						)
					);}
				}
			} else {
				Log.Debug ("GCM", "Open MainActivity");
				Intent deatilsActivity = new Intent (this, typeof(MainActivity));
				deatilsActivity.PutExtra("NeedOpenNotificationActivity",needShowActivity);
				deatilsActivity.PutExtra ("notificationId", inboxModel.NotificationId);
				deatilsActivity.PutExtra ("body", inboxModel.Message);
				deatilsActivity.PutExtra ("title", inboxModel.Title);
				deatilsActivity.PutExtra ("messageType", inboxModel.MessageType);
				deatilsActivity.SetAction (System.DateTime.Now.Millisecond.ToString ());
				builder.SetContentIntent (
					PendingIntent.GetActivity (
						this, 
						(int)inboxModel.NotificationId, 
						deatilsActivity, 
						PendingIntentFlags.UpdateCurrent
					)
				);
			}

			var notification = builder.Build ();
			var manager = GetSystemService (NotificationService) as NotificationManager;

			if (manager != null)
				manager.Notify ((int)inboxModel.NotificationId, notification);


		}

		private void HandleErrors(string error)
		{
			string errorMessage ="Unknown error";

			// Codes not listed keep the Unknown error text.
			switch (error)
			{
			case "SERVICE_NOT_AVAILABLE":
				errorMessage = "There was a server error returned, or the device cannot understand the response.";
				break;
			case "ACCOUNT_MISSING":
				errorMessage = "There is no Google account on the device.";
				break;
			case "AUTHENTHICATION_FAILED":
				errorMessage = "There is no Google account on the device.";
				break;
			case "INVALID_SENDER":
				errorMessage = "The Android application is sending an invalid sender ID to Google Cloud Messaging.";
				break;
			case "PHONE_REGISTRATION_ERROR":
				errorMessage = "Incorrect phone registration with Google or this device does not support GCM.";
				break;
			case "INVALID_PARAMETERS":
				errorMessage = "The request send by the Android application is invalid, or this device does not support Google Cloud Messaging.";
				break;
			}

			var current = activity;
			// With no live activity, the message is only logged.
			if (current == null || current.IsFinishing) {
				Log.Error ("GCM", errorMessage);
				return;
			}
			AlertDialog.Builder dlgAlert=new AlertDialog.Builder(current);
			dlgAlert.SetTitle("Notification registration failed");
			dlgAlert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
			dlgAlert.SetMessage(errorMessage);
			dlgAlert.SetPositiveButton("OK",(ss,ee)=>
				{
					return;
				});
			// The dialog is shown on the UI thread, and the finishing check is repeated there
			// because the activity may end before the posted action runs.
			current.RunOnUiThread(() => {
				if (!current.IsFinishing)
					dlgAlert.Show();
			});
		}
	}
}
