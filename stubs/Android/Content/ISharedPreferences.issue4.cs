// Stand-in for Android.Content.ISharedPreferences and its editor (Xamarin.Android), kept in memory (issue 4's part).
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Content
{
	public partial interface ISharedPreferences : IJavaObject
	{
		ISharedPreferencesEditor Edit();

		string GetString(string key, string defValue);
	}

	public partial interface ISharedPreferencesEditor : IJavaObject
	{
		bool Commit();

		ISharedPreferencesEditor PutString(string key, string value);
	}

	public enum FileCreationMode
	{
		Private = 0,
	}

	internal sealed partial class MemorySharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();
		private readonly Dictionary<string, string> pending = new Dictionary<string, string>();

		public ISharedPreferencesEditor Edit()
		{
			return this;
		}

		public string GetString(string key, string defValue)
		{
			lock (values) {
				string value;
				return values.TryGetValue(key, out value) ? value : defValue;
			}
		}

		public ISharedPreferencesEditor PutString(string key, string value)
		{
			lock (values) {
				pending[key] = value;
			}
			return this;
		}

		public bool Commit()
		{
			lock (values) {
				foreach (var entry in pending) {
					values[entry.Key] = entry.Value;
				}
				pending.Clear();
			}
			return true;
		}
	}
}
