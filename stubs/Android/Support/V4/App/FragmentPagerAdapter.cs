// Stand-in for Android.Support.V4.App.FragmentPagerAdapter (Xamarin.Android.Support.v4): each page is a
// fragment from GetItem, added to the pager once and kept; only the current page shows its menu.
using Android.Views;

namespace Android.Support.V4.App
{
	public abstract partial class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		readonly FragmentManager manager;
		Fragment primary;

		protected FragmentPagerAdapter (FragmentManager fm)
		{
			manager = fm;
		}

		public abstract Fragment GetItem (int position);

		public override Java.Lang.Object InstantiateItem (ViewGroup container, int position)
		{
			var tag = "android:switcher:" + container.Id + ":" + position;
			var fragment = manager.FindFragmentByTag (tag);
			if (fragment == null) {
				fragment = GetItem (position);
				if (fragment != primary)
					fragment.SetMenuVisibility (false);
				manager.AddNow (container.Id, fragment, tag);
			}
			return fragment;
		}

		/// <summary>
		/// Empty here, so the page keeps its view; the library detaches the fragment, dropping its
		/// view but keeping it in the manager.
		/// </summary>
		public override void DestroyItem (ViewGroup container, int position, Java.Lang.Object objectValue)
		{
		}

		public override void SetPrimaryItem (ViewGroup container, int position, Java.Lang.Object objectValue)
		{
			var fragment = (Fragment)objectValue;
			if (fragment == primary)
				return;
			primary?.SetMenuVisibility (false);
			fragment?.SetMenuVisibility (true);
			primary = fragment;
		}

		public override bool IsViewFromObject (Android.Views.View view, Java.Lang.Object objectValue) => ((Fragment)objectValue).View == view;
	}
}
