// Stand-in for Android.Util.Log (Xamarin.Android): writes to the console as logcat would.
using System;

namespace Android.Util
{
	public static partial class Log
	{
		public static int Debug(string tag, string msg)
		{
			Console.WriteLine("D/" + tag + ": " + msg);
			return 0;
		}
	}
}
