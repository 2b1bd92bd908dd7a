// Stand-in for Android.Content.IntentFilter (Xamarin.Android): the actions and categories a receiver takes.
using System.Collections.Generic;

namespace Android.Content
{
	public partial class IntentFilter : Java.Lang.Object
	{
		readonly List<string> actions = new List<string> ();
		readonly List<string> categories = new List<string> ();

		public IntentFilter ()
		{
		}

		public IntentFilter (string action)
		{
			AddAction (action);
		}

		/// <summary>
		/// Duplicate actions are kept here, unlike Android, which adds an action only once.
		/// </summary>
		public void AddAction (string action) => actions.Add (action);

		public void AddCategory (string category) => categories.Add (category);

		public bool HasAction (string action) => actions.Contains (action);
	}
}
