// Stand-in for Android.Views.View and ViewStates (Xamarin.Android): visibility and the child views
// found by id.
using System.Collections.Generic;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public partial class View : Java.Lang.Object
	{
		public View(Android.Content.Context context)
		{
			Context = context;
		}

		public Android.Content.Context Context { get; private set; }

		public virtual int Id { get; set; }

		public virtual ViewStates Visibility { get; set; }

		/// <summary>The views inside this one (a ViewGroup's children).</summary>
		public readonly List<View> Children = new List<View>();

		public T FindViewById<T>(int id) where T : View
		{
			if (Id == id)
				return this as T;
			foreach (var child in Children)
			{
				var found = child.FindViewById<T>(id);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
