// Stand-in for Android.Support.V4.View.ViewPager (Xamarin.Android.Support.v4): it asks its adapter for the current page
// and its neighbours (InstantiateItem, FinishUpdate) and shows the current page; SetCurrentItem tells the listener.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
	public partial class ViewPager : ViewGroup
	{
		protected internal override string ScreenState => adapter == null ? null : $"page={current}/{adapter.Count}";

		readonly Dictionary<int, Java.Lang.Object> pages = new Dictionary<int, Java.Lang.Object>();
		PagerAdapter adapter;
		IOnPageChangeListener pageChangeListener;
		int current;
		bool firstLayout = true;

		public ViewPager(Context context) : base(context)
		{
		}

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		const int OffscreenPageLimit = 1;

		public PagerAdapter Adapter
		{
			get => adapter;
			set {
				if (adapter != null) {
					adapter.DataSetChanged -= Populate;
					adapter.StartUpdate(this);
					foreach (var page in pages)
						adapter.DestroyItem(this, page.Key, page.Value);
					adapter.FinishUpdate(this);
				}
				pages.Clear();
				RemoveAllViews();
				adapter = value;
				current = 0;
				if (adapter != null) {
					adapter.DataSetChanged += Populate;
					if (firstLayout)
						Post(Layout);
					else
						Populate();
				}
			}
		}

		public int CurrentItem
		{
			get => current;
			set => SetCurrentItem(value, false);
		}

		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (adapter == null || adapter.Count == 0)
				return;
			item = Math.Clamp(item, 0, adapter.Count - 1);
			bool changed = item != current;
			current = item;
			Populate();
			if (!changed)
				return;
			pageChangeListener?.OnPageSelected(item);
		}

		public void SetOnPageChangeListener(IOnPageChangeListener listener) => pageChangeListener = listener;

		/// <summary>Host-facing: the user swipes to the next (+1) or previous (-1) page.</summary>
		public void SwipeByUser(int direction)
		{
			pageChangeListener?.OnPageScrollStateChanged(ScrollStateDragging);
			SetCurrentItem(current + Math.Sign(direction), true);
			pageChangeListener?.OnPageScrollStateChanged(ScrollStateIdle);
		}

		public const int ScrollStateIdle = 0;
		public const int ScrollStateDragging = 1;

		/// <summary>The first layout pass (after the UI thread's current work, as Android's measure pass): the
		/// pages are made only then.</summary>
		void Layout()
		{
			firstLayout = false;
			Populate();
		}

		/// <summary>Keeps the pages from current - limit to current + limit, as Android's pager does.</summary>
		void Populate()
		{
			if (adapter == null || firstLayout)
				return;
			int count = adapter.Count;
			if (count == 0) {
				current = 0;
				return;
			}
			current = Math.Clamp(current, 0, count - 1);
			int first = Math.Max(0, current - OffscreenPageLimit), last = Math.Min(count - 1, current + OffscreenPageLimit);
			adapter.StartUpdate(this);
			foreach (var page in pages.ToArray()) {
				if (page.Key < first || page.Key > last) {
					pages.Remove(page.Key);
					adapter.DestroyItem(this, page.Key, page.Value);
				}
			}
			// The current page first, then those left of it (nearest first), then those right of it, as Android's pager.
			foreach (int i in new[] { current }.Concat(Enumerable.Range(first, current - first).Reverse()).Concat(Enumerable.Range(current + 1, last - current)))
				if (!pages.ContainsKey(i))
					pages[i] = adapter.InstantiateItem(this, i);
			adapter.SetPrimaryItem(this, current, pages[current]);
			adapter.FinishUpdate(this);
		}

		/// <summary>The current page's view.</summary>
		public Android.Views.View CurrentPageView
		{
			get {
				if (adapter == null || !pages.TryGetValue(current, out var page))
					return null;
				for (int i = 0; i < ChildCount; i++)
					if (adapter.IsViewFromObject(GetChildAt(i), page))
						return GetChildAt(i);
				return null;
			}
		}

		internal override IEnumerable<Android.Views.View> ShownChildren
		{
			get {
				var view = CurrentPageView;
				return view == null ? Array.Empty<Android.Views.View>() : new[] { view };
			}
		}

		public partial interface IOnPageChangeListener : IJavaObject
		{
			void OnPageScrollStateChanged(int state);
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageSelected(int position);
		}	}
}
