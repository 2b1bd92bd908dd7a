// Stand-in for Java.Lang.Runtime.Exec and Java.Lang.Process (Xamarin.Android): runs the command on
// the host.
using System.Linq;

namespace Java.Lang
{
	public partial class Runtime : Object
	{
		static readonly Runtime runtime = new Runtime();

		public static Runtime GetRuntime() => runtime;

		public virtual Process Exec(string command)
		{
			var parts = command.Split(' ').Where(p => p.Length > 0).ToArray();
			var start = new System.Diagnostics.ProcessStartInfo(parts[0], string.Join(" ", parts.Skip(1)))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			try
			{
				return new Process(System.Diagnostics.Process.Start(start));
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				throw new System.IO.IOException(e.Message, e);
			}
		}
	}

	public partial class Process : Object
	{
		readonly System.Diagnostics.Process process;

		internal Process(System.Diagnostics.Process process)
		{
			this.process = process;
		}

		public virtual int WaitFor()
		{
			process.WaitForExit();
			return process.ExitCode;
		}
	}
}
