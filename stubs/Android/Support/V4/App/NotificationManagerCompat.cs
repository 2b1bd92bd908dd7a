// Stand-in for Android.Support.V4.App.NotificationManagerCompat (Xamarin.Android.Support.v4).
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
	public sealed partial class NotificationManagerCompat : Java.Lang.Object
	{
		/// <summary>
		/// Ignores the context, unlike the library.
		/// </summary>
		public static NotificationManagerCompat From (Context context) => new NotificationManagerCompat ();

		public void Notify (int id, Notification notification) => NotificationManager.Instance.Notify (id, notification);
	}
}
