// Stand-in for Android.Content.ISharedPreferences, ISharedPreferencesEditor and FileCreationMode
// (Xamarin.Android): string preferences kept in a JSON file in the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Content
{
	public partial interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor Edit ();
		string GetString (string key, string defValue);
	}

	public partial interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutString (string key, string value);
		ISharedPreferencesEditor Remove (string key);
		bool Commit ();
	}

	public enum FileCreationMode
	{
		Private = 0,
	}

	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly object gate = new object ();
		readonly string path;

		internal SharedPreferences (string name)
		{
			path = Path.Combine (Android.App.Host.DataDirectory, "shared_prefs", name + ".json");
		}

		Dictionary<string, string> Read ()
		{
			lock (gate)
				return File.Exists (path) ? JsonSerializer.Deserialize<Dictionary<string, string>> (File.ReadAllText (path)) : new Dictionary<string, string> ();
		}

		public string GetString (string key, string defValue) => Read ().TryGetValue (key, out var value) ? value : defValue;

		public ISharedPreferencesEditor Edit () => new Editor (this);

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, string> changes = new Dictionary<string, string> ();

			internal Editor (SharedPreferences prefs)
			{
				this.prefs = prefs;
			}

			public ISharedPreferencesEditor PutString (string key, string value)
			{
				changes [key] = value;
				return this;
			}

			public ISharedPreferencesEditor Remove (string key)
			{
				changes [key] = null;
				return this;
			}

			public bool Commit ()
			{
				lock (gate) {
					var values = prefs.Read ();
					foreach (var change in changes)
						if (change.Value == null)
							values.Remove (change.Key);
						else
							values [change.Key] = change.Value;
					Directory.CreateDirectory (Path.GetDirectoryName (prefs.path));
					File.WriteAllText (prefs.path, JsonSerializer.Serialize (values));
				}
				// Commit returns true whenever it finishes, unlike Android, which returns false
				// when the write fails; here a failed write throws instead.
				return true;
			}
		}
	}
}
