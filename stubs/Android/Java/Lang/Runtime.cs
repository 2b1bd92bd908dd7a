// Stand-in for Java.Lang.Runtime and Java.Lang.Process (Xamarin.Android): Exec runs a program of the device's
// shell. The one program the app runs is ping, which here answers from the device's simulated network
// (Android.Net.ConnectivityManager.NetworkAvailable) and sends nothing.
namespace Java.Lang
{
	public partial class Runtime : Object
	{
		static readonly Runtime current = new Runtime();

		Runtime()
		{
		}

		public static Runtime GetRuntime() => current;

		/// <summary>Runs the command (split at white space, as Java does); IOException when there is no such program.</summary>
		public Process Exec(string command)
		{
			string[] words = command.Split(new[] { ' ', '\t', '\n', '\r', '\f' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0] != "ping")
				throw new Java.IO.IOException("Cannot run program \"" + (words.Length > 0 ? words[0] : "") + "\": error=2, No such file or directory");
			return new Process(Android.Net.ConnectivityManager.NetworkAvailable ? 0 : 2);
		}
	}

	public partial class Process : Object
	{
		readonly int exitCode;

		internal Process(int exitCode)
		{
			this.exitCode = exitCode;
		}

		/// <summary>Waits for the program to end; its exit code.</summary>
		public int WaitFor() => exitCode;
	}
}
