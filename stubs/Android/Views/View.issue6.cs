// Stand-in for Android.Views.View, ViewGroup and ViewStates (Xamarin.Android): the few members the
// fragment host calls, until the view stand-in brings them.
using System.Collections.Generic;

namespace Android.Views
{
	public partial class View : Java.Lang.Object
	{
		public virtual View FindViewById (int id) => Id == id ? this : null;
	}

	public partial class ViewGroup : View
	{
		readonly List<View> children = new List<View> ();

		public ViewGroup (Android.Content.Context context) : base (context)
		{
		}

		public void AddView (View child) => children.Add (child);

		public void RemoveView (View view) => children.Remove (view);

		public override View FindViewById (int id)
		{
			if (Id == id)
				return this;
			foreach (var child in children) {
				var found = child.FindViewById (id);
				if (found != null)
					return found;
			}
			return null;
		}
	}

}
