// Stand-in for Android.App.PendingIntent (Xamarin.Android): an intent kept for later, sent by the host
// when an alarm fires or a notification is tapped. Equal requests (kind, code, action, data, component)
// give the same PendingIntent, as on Android.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
	public sealed partial class PendingIntent : Java.Lang.Object, Android.OS.IParcelable
	{
		static readonly List<PendingIntent> kept = new List<PendingIntent> ();

		PendingIntent ()
		{
		}

		/// <summary>'a'ctivity, 'b'roadcast or 's'ervice.</summary>
		public char Kind { get; private set; }
		public int RequestCode { get; private set; }
		public Intent Intent { get; private set; }
		public bool Canceled { get; private set; }
		bool oneShot;

		static PendingIntent Get (char kind, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			lock (kept) {
				var found = kept.Find (p => p.Kind == kind && p.RequestCode == requestCode && p.Intent.Action == intent.Action
					&& p.Intent.Component == intent.Component && p.Intent.Data?.ToString () == intent.Data?.ToString ());
				if (found != null && (flags & PendingIntentFlags.CancelCurrent) != 0) {
					found.Cancel ();
					found = null;
				}
				if (found != null) {
					if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
						found.Intent = new Intent (intent);
					return found;
				}
				var made = new PendingIntent { Kind = kind, RequestCode = requestCode, Intent = new Intent (intent), oneShot = (flags & PendingIntentFlags.OneShot) != 0 };
				kept.Add (made);
				return made;
			}
		}

		public static PendingIntent GetActivity (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get ('a', requestCode, intent, flags);

		public static PendingIntent GetBroadcast (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get ('b', requestCode, intent, flags);

		public static PendingIntent GetService (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get ('s', requestCode, intent, flags);

		public void Cancel ()
		{
			lock (kept)
				kept.Remove (this);
			Canceled = true;
		}

		internal static void CancelAll ()
		{
			lock (kept) {
				foreach (var p in kept)
					p.Canceled = true;
				kept.Clear ();
			}
		}

		/// <summary>Performs the kept intent on the UI thread: starts the activity, sends the broadcast or starts the service.</summary>
		public void Send ()
		{
			if (Canceled)
				return;
			var intent = new Intent (Intent);
			switch (Kind) {
			case 'a': Host.StartActivity (intent, null, null); break;
			case 'b': Host.SendBroadcast (intent); break;
			case 's': Host.StartService (intent); break;
			}
			if (oneShot)
				Cancel ();
		}

		public int DescribeContents () => 0;

		public void WriteToParcel (Android.OS.Parcel dest, Android.OS.ParcelableWriteFlags flags)
		{
		}

		public override string ToString () => "PendingIntent{" + Kind + " " + RequestCode + " " + Intent + "}";
	}
}
