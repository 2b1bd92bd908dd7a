using System;
using Android.App;
using Android.Content;
using Android.Util;

namespace DalveTia
{
	/// <summary>
	/// Receives the push registration result and the push messages and hands them to
	/// MyIntentService, which stores the token or the message and notifies. The activity that
	/// registers it (MainActivity, NotificationsActivity) is the screen MyIntentService treats as
	/// the running app.
	/// </summary>
	[BroadcastReceiver(Enabled = true, Permission = "com.google.android.c2dm.permission.SEND")]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "@PACKAGE_NAME@" })]
	public class MyGCMBroadcastReceiver : BroadcastReceiver
	{
		public const string GCMBROADCAST_STARTED = "GCMBROADCAST_STARTED";

		/// <summary>
		/// Null for the instance the system creates from the manifest.
		/// </summary>
		readonly Activity activity;

		public MyGCMBroadcastReceiver()
		{
		}

		public MyGCMBroadcastReceiver(Activity activity)
		{
			this.activity = activity;
			MyIntentService.activity = activity;
		}

		/// <summary>
		/// Only the two push actions go on to the intent service; any other action, such as
		/// GCMBROADCAST_STARTED, only records the activity.
		/// </summary>
		public override void OnReceive(Context context, Intent intent)
		{
			Log.Debug("GCM", "Received " + intent.Action);

			if (activity != null)
			{
				MyIntentService.activity = activity;
			}

			if (intent.Action == "com.google.android.c2dm.intent.REGISTRATION" ||
				intent.Action == "com.google.android.c2dm.intent.RECEIVE")
			{
				MyIntentService.RunIntentInService(context, intent);
			}
		}
	}
}
