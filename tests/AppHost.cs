using System;
using System.IO;

/// <summary>Loads the app into the Android stand-in once, as the system does when the app's process starts,
/// with its data in a fresh temporary folder.</summary>
public static class AppHost
{
	static AppHost()
	{
		string root = Path.Combine(Path.GetTempPath(), "dalvetia-tests-" + Environment.ProcessId);
		Android.App.Host.DataDirectory = Path.Combine(root, "data");
		Android.App.Host.Load(typeof(DalveTia.Resource).Assembly, AppContext.BaseDirectory);
	}

	public static void Start() { }
}
