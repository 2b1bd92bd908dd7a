// Stand-in for Android.App.Notification, Notification.Builder and NotificationManager (Xamarin.Android):
// posted notifications are kept; the host can tap one (Host.TapNotification), which sends its intent.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
	public partial class Notification : Java.Lang.Object
	{
		public string ContentTitle { get; internal set; }
		public string ContentText { get; internal set; }
		public int SmallIcon { get; internal set; }
		public bool AutoCancel { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }

		public partial class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification ();

			public Builder (Context context)
			{
			}

			public Builder SetContentTitle (string title)
			{
				notification.ContentTitle = title;
				return this;
			}

			public Builder SetContentText (string text)
			{
				notification.ContentText = text;
				return this;
			}

			public Builder SetSmallIcon (int icon)
			{
				notification.SmallIcon = icon;
				return this;
			}

			public Builder SetAutoCancel (bool autoCancel)
			{
				notification.AutoCancel = autoCancel;
				return this;
			}

			public Builder SetContentIntent (PendingIntent intent)
			{
				notification.ContentIntent = intent;
				return this;
			}

			public Notification Build () => notification;
		}
	}

	public partial class NotificationManager : Java.Lang.Object
	{
		internal static readonly NotificationManager Instance = new NotificationManager ();

		readonly List<(int Id, Notification Notification)> posted = new List<(int, Notification)> ();

		/// <summary>The notifications in the status bar, oldest first.</summary>
		public IReadOnlyList<(int Id, Notification Notification)> Posted {
			get { lock (posted) return posted.ToArray (); }
		}

		/// <summary>Posts the notification; one with the same id is replaced.</summary>
		public void Notify (int id, Notification notification)
		{
			// Notify accepts a notification without a small icon in this stub, unlike Android,
			// which rejects posting one that has no valid small icon.
			lock (posted) {
				posted.RemoveAll (p => p.Id == id);
				posted.Add ((id, notification));
			}
		}

		public void Cancel (int id)
		{
			lock (posted)
				posted.RemoveAll (p => p.Id == id);
		}
	}
}
