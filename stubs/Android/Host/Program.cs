// The host runner (no Android type): loads the app as the system does when its process starts, starts its
// launcher activity (or the one named on the command line, with key=value extras, as for a deep link or a
// notification tap), prints the screen, then runs HostShell's commands from standard input, one a line.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Host
{
	static class Program
	{
		/// <summary>Where the screens go; the app's own console output goes to standard error (Android's log).</summary>
		static TextWriter screen;

		static int Main (string [] args)
		{
			screen = Console.Out;
			Console.SetOut (Console.Error);
			var home = Environment.GetEnvironmentVariable ("HOME") ?? Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);
			Android.App.Host.DataDirectory = Path.Combine (home, "Documents");
			Directory.CreateDirectory (Android.App.Host.DataDirectory);
			Android.App.Host.Load (Assembly.Load ("DalveTia"), AppContext.BaseDirectory);

			Run ("start " + string.Join (" ", args.Select (a => a.Contains (' ') ? "\"" + a + "\"" : a)));
			bool echo = Console.IsInputRedirected;
			string line;
			while (true) {
				if (!echo)
					screen.Write ("> ");
				if ((line = Console.ReadLine ()) == null || line.Trim () == "quit")
					break;
				if (echo)
					screen.WriteLine ("> " + line);
				Run (line);
			}
			return 0;
		}

		static void Run (string command)
		{
			try {
				screen.Write (HostShell.Execute (command));
			} catch (ArgumentException e) {
				screen.WriteLine ("error: " + e.Message);
			}
			screen.WriteLine ();
			screen.Flush ();
		}
	}
}
