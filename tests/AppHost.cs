using System;
using System.IO;

/// <summary>Loads the app into the Android stand-in once, as the system does when the app's process starts,
/// with its data in a fresh temporary folder: the app keeps its database and preferences in its documents
/// folder (HOME/Documents here).</summary>
public static class AppHost
{
	static AppHost()
	{
		string root = Path.Combine(Path.GetTempPath(), "dalvetia-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("HOME", root);
		Android.App.Host.DataDirectory = Path.Combine(root, "Documents");
		Directory.CreateDirectory(Android.App.Host.DataDirectory);
		Android.App.Host.Load(typeof(DalveTia.Resource).Assembly, AppContext.BaseDirectory);
	}

	public static void Start() { }
}
