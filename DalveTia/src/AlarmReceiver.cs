/*
 * Posts a reminder notification when a broadcast arrives, choosing its title and text from the
 * "NotificationId" extra, and opens MainActivity when the notification is tapped.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Support.V4.App;

namespace DalveTia
{
	[BroadcastReceiver]
	public class AlarmReceiver : BroadcastReceiver
	{
		public AlarmReceiver ()
		{
		}
		
		public override void OnReceive(Context context, Intent intent) 
		{			
			var resultIntent = new Intent (context, typeof (MainActivity));
			// ClearTop together with SingleTop brings an existing MainActivity forward instead of
			// stacking a new copy of it.
			resultIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
			
			Random random = new Random();
			// The request code is drawn from 200 to 199999, since the upper bound is exclusive, so
			// successive pending intents usually differ; CancelCurrent replaces any matching one.
			var randomId = random.Next(200, 200000);
			
			var pendingIntent = PendingIntent.GetActivity(context, randomId, resultIntent, PendingIntentFlags.CancelCurrent);
			
			string title = string.Empty;
			string message = string.Empty;
			int notificationId;
			
			// A missing or non-numeric extra leaves notificationId at 0, so nothing is posted.
			int.TryParse(intent.GetStringExtra("NotificationId"), out notificationId);
			
			if (notificationId > 0) {
				switch (notificationId) {
				case (int)GlobalStrings.NotificationOption.Both:
					title = "Notification";					
					message = "Don't forget to track your weight!";
					
					break;
				case (int)GlobalStrings.NotificationOption.Hydration:
					title = "Hydration Notification";
					message = "Don't forget to track your weight!";
					
					break;
				case (int)GlobalStrings.NotificationOption.Weight:	
					title = "Weight Notification";					
					message = "Don't forget to track your weight!";
					
					break;
				// Any other positive id still posts a notification, with an empty title and empty
				// text.
				default:
					break;					
				}
				
				Notification.Builder notificationBuilder = new Notification.Builder(context)			
					.SetAutoCancel(true)
					.SetContentIntent(pendingIntent)
					.SetContentTitle(title)
					.SetContentText(message)
					.SetSmallIcon(Resource.Drawable.revive_notification);				
				
				var notification = notificationBuilder.Build();
				var notificationMgr = NotificationManagerCompat.From(context);
				
				UserDefaultsHelper.SetIsFirstNotification("false");
				// The fixed id 1 means each new notification replaces the previous one rather than
				// adding another.
				int notificationOwnId = 1;
				
				notificationMgr.Notify(notificationOwnId, notification);
			}
		}
	}
}
