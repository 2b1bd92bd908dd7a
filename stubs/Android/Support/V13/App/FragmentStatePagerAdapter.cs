// Stand-in for Android.Support.V13.App.FragmentStatePagerAdapter (Xamarin.Android.Support.v13): pages
// are Android.App fragments from GetItem, added when shown and removed when the pager lets them go.
using System.Collections.Generic;
using Android.App;
using Android.Views;

namespace Android.Support.V13.App
{
	public abstract partial class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		readonly FragmentManager manager;

		protected FragmentStatePagerAdapter (FragmentManager fm)
		{
			manager = fm;
		}

		public abstract Fragment GetItem (int position);

		/// <summary>
		/// Adds or removes at once and keeps no saved state, unlike the library, which commits in
		/// FinishUpdate.
		/// </summary>
		void Run (char kind, int containerId, Fragment fragment)
		{
			manager.Host.Enqueue (new List<FragmentHost.Op> { new FragmentHost.Op { Kind = kind, ContainerId = containerId, Fragment = fragment } });
			manager.Host.ExecutePending ();
		}

		public override Java.Lang.Object InstantiateItem (ViewGroup container, int position)
		{
			var fragment = GetItem (position);
			Run ('a', container.Id, fragment);
			return fragment;
		}

		public override void DestroyItem (ViewGroup container, int position, Java.Lang.Object objectValue) => Run ('d', 0, (Fragment)objectValue);

		public override bool IsViewFromObject (Android.Views.View view, Java.Lang.Object objectValue) => ((Fragment)objectValue).View == view;
	}
}
