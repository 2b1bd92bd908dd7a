// Stand-in for Android.OS.PowerManager, PowerManager.WakeLock and WakeLockFlags (Xamarin.Android).
namespace Android.OS
{
	public sealed partial class PowerManager : Java.Lang.Object
	{
		public static PowerManager FromContext (Android.Content.Context context) => new PowerManager ();

		public WakeLock NewWakeLock (WakeLockFlags levelAndFlags, string tag) => new WakeLock { Tag = tag };

		public sealed partial class WakeLock : Java.Lang.Object
		{
			public string Tag { get; internal set; }
			public bool IsHeld { get; private set; }

			public void Acquire () => IsHeld = true;

			/// <summary>
			/// One Release frees it; Android's lock needs one per Acquire.
			/// </summary>
			public void Release () => IsHeld = false;
		}
	}

	public enum WakeLockFlags
	{
		Partial = 1,
	}
}
