// Stand-in for Android.Content.Intent, IntentFilter and BroadcastReceiver (Xamarin.Android): what the Bluetooth
// adapter's state broadcast needs (issue 4's part).
using System.Collections.Generic;

namespace Android.Content
{
	public partial class Intent : Java.Lang.Object
	{
		private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent(string action)
		{
			Action = action;
		}

		public string Action { get; set; }

		public Intent PutExtra(string name, int value)
		{
			extras[name] = value;
			return this;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			object value;
			return extras.TryGetValue(name, out value) && value is int ? (int)value : defaultValue;
		}
	}

	public partial class IntentFilter : Java.Lang.Object
	{
		private readonly List<string> actions = new List<string>();

		public IntentFilter()
		{
		}

		public IntentFilter(string action)
		{
			AddAction(action);
		}

		public void AddAction(string action)
		{
			actions.Add(action);
		}

		public bool HasAction(string action)
		{
			return actions.Contains(action);
		}
	}

	public abstract partial class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}
}
