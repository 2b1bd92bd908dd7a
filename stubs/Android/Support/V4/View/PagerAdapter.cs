// Stand-in for Android.Support.V4.View.PagerAdapter (Xamarin.Android.Support.v4): the base of the pager adapters.
using System;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract partial class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;

		protected PagerAdapter()
		{
		}

		protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>The pagers showing this adapter refresh on NotifyDataSetChanged.</summary>
		internal event Action DataSetChanged;

		public abstract int Count { get; }
		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
			=> throw new NotSupportedException("Required method instantiateItem was not overridden");

		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
			=> throw new NotSupportedException("Required method destroyItem was not overridden");

		public virtual void StartUpdate(ViewGroup container)
		{
		}

		public virtual void FinishUpdate(ViewGroup container)
		{
		}

		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
		}

		public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

		public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke();
	}
}
