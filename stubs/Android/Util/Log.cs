// Stand-in for Android.Util.Log (Xamarin.Android): log lines go to standard error and to Host.Log.
namespace Android.Util
{
	public sealed partial class Log
	{
		static int Write (string level, string tag, string msg)
		{
			var line = level + "/" + tag + ": " + msg;
			System.Console.Error.WriteLine (line);
			Android.App.Host.AddLog (line);
			return line.Length;
		}

		public static int Debug (string tag, string msg) => Write ("D", tag, msg);

		public static int Warn (string tag, string msg) => Write ("W", tag, msg);

		public static int Error (string tag, string msg) => Write ("E", tag, msg);
	}
}
