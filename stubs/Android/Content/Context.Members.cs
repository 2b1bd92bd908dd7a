// Stand-in for the members of Android.Content.Context and ContextWrapper (Xamarin.Android). Activities,
// services, broadcasts and bindings go through the stand-in host (Android.App.Host).
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
	public abstract partial class Context
	{
		public const string ActivityService = "activity";
		public const string AlarmService = "alarm";
		public const string BluetoothService = "bluetooth";
		public const string ConnectivityService = "connectivity";
		public const string LayoutInflaterService = "layout_inflater";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string SensorService = "sensor";

		public virtual Resources Resources => Resources.System;
		public virtual AssetManager Assets => AssetManager.Instance;
		public virtual string PackageName => Host.PackageName;
		public virtual Context ApplicationContext => Application.Context;
		public virtual ContentResolver ContentResolver => new ContentResolver ();
		public virtual PackageManager PackageManager => PackageManager.Instance;

		public virtual void StartActivity (Intent intent) => Host.StartActivity (intent, this as Activity, null);

		public void StartActivity (Type type) => StartActivity (new Intent (this, type));

		public virtual ComponentName StartService (Intent intent) => Host.StartService (intent);

		public virtual bool BindService (Intent service, IServiceConnection conn, Bind flags) => Host.BindService (service, conn, flags);

		public virtual void UnbindService (IServiceConnection conn) => Host.UnbindService (conn);

		/// <summary>Registers a receiver for the filter's actions; returns null (no sticky broadcasts).</summary>
		public virtual Intent RegisterReceiver (BroadcastReceiver receiver, IntentFilter filter)
		{
			Host.RegisterReceiver (this, receiver, filter);
			return null;
		}

		public virtual void UnregisterReceiver (BroadcastReceiver receiver) => Host.UnregisterReceiver (receiver);

		public virtual void SendBroadcast (Intent intent) => Host.SendBroadcast (intent);

		/// <summary>
		/// The receiverPermission argument is ignored and the intent goes out as a plain broadcast,
		/// unlike Android, which enforces the permission and delivers an ordered broadcast to one
		/// receiver at a time by priority.
		/// </summary>
		public virtual void SendOrderedBroadcast (Intent intent, string receiverPermission) => Host.SendBroadcast (intent);

		public string GetString (int resId) => Resources.GetString (resId);

		public virtual ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode) => new SharedPreferences (name);

		/// <summary>
		/// Only the attributes written on the set are read here, unlike Android, which also fills
		/// attributes from the theme and style defaults.
		/// </summary>
		public TypedArray ObtainStyledAttributes (Android.Util.IAttributeSet set, int[] attrs) => new TypedArray (set, attrs);

		public virtual Java.Lang.Object GetSystemService (string name)
		{
			switch (name) {
			case ActivityService: return new ActivityManager ();
			case AlarmService: return AlarmManager.Instance;
			case ConnectivityService: return new Android.Net.ConnectivityManager ();
			case LayoutInflaterService: return Android.Views.LayoutInflater.From (this);
			case NotificationService: return NotificationManager.Instance;
			case PowerService: return new Android.OS.PowerManager ();
			case SensorService: return Android.Hardware.SensorManager.Instance;
			case BluetoothService: return new Android.Bluetooth.BluetoothManager ();
			}
			return null;
		}
	}

	public partial class ContextWrapper
	{
		public ContextWrapper ()
		{
		}

		public ContextWrapper (Context baseContext)
		{
			BaseContext = baseContext;
		}

		public Context BaseContext { get; internal set; }
	}
}
