// Stand-in for Android.Content.Intent (Xamarin.Android): an action with string extras.
using System.Collections.Generic;

namespace Android.Content
{
	public partial class Intent : Java.Lang.Object
	{
		readonly Dictionary<string, string> stringExtras = new Dictionary<string, string>();

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public string Action { get; set; }

		public Intent PutExtra(string name, string value)
		{
			stringExtras[name] = value;
			return this;
		}

		public string GetStringExtra(string name) => stringExtras.TryGetValue(name, out var v) ? v : null;
	}
}
