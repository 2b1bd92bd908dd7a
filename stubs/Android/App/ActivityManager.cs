// Stand-in for Android.App.ActivityManager and RunningAppProcessInfo (Xamarin.Android): the app's one
// process, foreground while an activity is resumed.
using System.Collections.Generic;

namespace Android.App
{
	public partial class ActivityManager : Java.Lang.Object
	{
		public IList<RunningAppProcessInfo> RunningAppProcesses => new List<RunningAppProcessInfo> {
			new RunningAppProcessInfo { ProcessName = Host.PackageName, Importance = Host.Importance }
		};

		public partial class RunningAppProcessInfo : Java.Lang.Object
		{
			public string ProcessName { get; set; }
			public Importance Importance { get; set; }
		}
	}
}
