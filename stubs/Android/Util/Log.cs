// Stand-in for Android.Util.Log (Xamarin.Android): log lines are kept (and written to the debug output).
using System.Collections.Generic;

namespace Android.Util
{
	public static partial class Log
	{
		static readonly List<string> lines = new List<string>();

		public static int Debug(string tag, string msg) => Write("D", tag, msg);
		public static int Warn(string tag, string msg) => Write("W", tag, msg);
		public static int Error(string tag, string msg) => Write("E", tag, msg);

		/// <summary>Host-facing: the lines logged so far ("D/tag: message").</summary>
		public static IList<string> Lines
		{
			get {
				lock (lines)
					return lines.ToArray();
			}
		}

		static int Write(string level, string tag, string msg)
		{
			var line = level + "/" + tag + ": " + msg;
			lock (lines)
				lines.Add(line);
			System.Diagnostics.Debug.WriteLine(line);
			return line.Length;
		}
	}
}
