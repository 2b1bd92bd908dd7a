// Stand-in for Android.Support.V4.View.PagerAdapter (Xamarin.Android.Support.v4): what a ViewPager asks
// its adapter for its pages.
using System;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract partial class PagerAdapter : Java.Lang.Object
	{
		/// <summary>Raised by NotifyDataSetChanged, for the pager that shows this adapter.</summary>
		internal event Action DataSetChanged;

		public abstract int Count { get; }

		public virtual void StartUpdate (ViewGroup container)
		{
		}

		public abstract Java.Lang.Object InstantiateItem (ViewGroup container, int position);

		public abstract void DestroyItem (ViewGroup container, int position, Java.Lang.Object objectValue);

		public virtual void SetPrimaryItem (ViewGroup container, int position, Java.Lang.Object objectValue)
		{
		}

		public virtual void FinishUpdate (ViewGroup container)
		{
		}

		public abstract bool IsViewFromObject (Android.Views.View view, Java.Lang.Object objectValue);

		public void NotifyDataSetChanged () => DataSetChanged?.Invoke ();
	}
}
