// Stand-in for Android.OS.Bundle's values (Xamarin.Android): a map from keys to values.
using System.Collections;
using System.Collections.Generic;

namespace Android.OS
{
	public sealed partial class Bundle
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object> ();

		public Bundle ()
		{
		}

		public Bundle (Bundle other)
		{
			if (other != null)
				foreach (var pair in other.values)
					values [pair.Key] = pair.Value;
		}

		internal void Put (string key, object value) => values [key] = value;

		internal object Get (string key) => values.TryGetValue (key, out var value) ? value : null;

		internal T Get<T> (string key, T defaultValue) => values.TryGetValue (key, out var value) && value is T t ? t : defaultValue;

		public string GetString (string key) => Get<string> (key, null);
		public int GetInt (string key) => Get (key, 0);
		public bool GetBoolean (string key) => Get (key, false);
		public double GetDouble (string key) => Get (key, 0.0);
		public long GetLong (string key) => Get (key, 0L);
		public void PutLong (string key, long value) => Put (key, value);
		public IList<Java.Lang.Integer> GetIntegerArrayList (string key) => Get<IList<Java.Lang.Integer>> (key, null);
		public IList GetParcelableArrayList (string key) => Get<IList> (key, null);

		/// <summary>
		/// Pairs print as [key, value] here; Android prints Bundle[{key=value}].
		/// </summary>
		public override string ToString () => "Bundle[" + string.Join (", ", values) + "]";
	}
}
