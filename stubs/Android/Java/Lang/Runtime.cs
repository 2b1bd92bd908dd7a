// Stand-in for Java.Lang.Runtime and Java.Lang.Process (Xamarin.Android): Exec runs a program of the host; ping
// answers from the phone's simulated network (ConnectivityManager.NetworkAvailable), as nothing leaves the host.
using System.Diagnostics;

namespace Java.Lang
{
	public partial class Runtime : Object
	{
		static readonly Runtime current = new Runtime();

		Runtime()
		{
		}

		public static Runtime GetRuntime() => current;

		/// <summary>Runs the command (split at white space, as Java does); IOException when it can't start.</summary>
		public Process Exec(string command)
		{
			string[] words = command.Split(new[] { ' ', '\t', '\n', '\r', '\f' }, System.StringSplitOptions.RemoveEmptyEntries);
			var info = new ProcessStartInfo(words[0]) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			for (int i = 1; i < words.Length; i++)
				info.ArgumentList.Add(words[i]);
			if (words[0] == "ping")
				return new Process(Android.Net.ConnectivityManager.NetworkAvailable ? 0 : 2);
			try {
				var process = System.Diagnostics.Process.Start(info);
				process.OutputDataReceived += delegate { };
				process.ErrorDataReceived += delegate { };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				return new Process(process);
			} catch (System.ComponentModel.Win32Exception e) {
				throw new Java.IO.IOException("Cannot run program \"" + words[0] + "\": " + e.Message);
			}
		}
	}

	public partial class Process : Object
	{
		readonly System.Diagnostics.Process process;
		readonly int exitCode;

		internal Process(System.Diagnostics.Process process)
		{
			this.process = process;
		}

		internal Process(int exitCode)
		{
			this.exitCode = exitCode;
		}

		/// <summary>Waits for the program to end; its exit code.</summary>
		public int WaitFor()
		{
			if (process == null)
				return exitCode;
			process.WaitForExit();
			return process.ExitCode;
		}
	}
}
