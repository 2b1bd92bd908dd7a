// Stand-in for Android.Support.V4.Widget.DrawerLayout (Xamarin.Android.Support.v4): its content and drawers (children
// with layout_gravity start/left/end/right); an open drawer is shown, a closed one is not.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
	public partial class DrawerLayout : ViewGroup
	{
		public const int LockModeUnlocked = 0;
		public const int LockModeLockedClosed = 1;
		public const int LockModeLockedOpen = 2;

		readonly HashSet<Android.Views.View> open = new HashSet<Android.Views.View>();
		IDrawerListener drawerListener;

		public DrawerLayout(Context context) : base(context)
		{
		}

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public int DrawerLockMode { get; private set; }

		public void SetDrawerLockMode(int lockMode)
		{
			DrawerLockMode = lockMode;
			// The support library also opens the drawers for LockModeLockedOpen, while this stub
			// only records that mode.
			if (lockMode == LockModeLockedClosed)
				foreach (var drawer in open.ToArray())
					CloseDrawer(drawer);
		}

		public void SetDrawerListener(IDrawerListener listener) => drawerListener = listener;

		public bool IsDrawerOpen(Android.Views.View drawerView) => open.Contains(drawerView);

		public void OpenDrawer(Android.Views.View drawerView)
		{
			if (!open.Add(drawerView))
				return;
			// The callbacks come at once here, unlike the support library's animated slide, and
			// OnDrawerStateChanged is never called.
			drawerListener?.OnDrawerSlide(drawerView, 1f);
			drawerListener?.OnDrawerOpened(drawerView);
		}

		public void CloseDrawer(Android.Views.View drawerView)
		{
			if (!open.Remove(drawerView))
				return;
			drawerListener?.OnDrawerSlide(drawerView, 0f);
			drawerListener?.OnDrawerClosed(drawerView);
		}

		internal static bool IsDrawer(Android.Views.View child)
		{
			var gravity = (child.Attributes as LayoutAttributeSet)?.Android("layout_gravity") ?? "";
			return gravity.Contains("start") || gravity.Contains("left") || gravity.Contains("end") || gravity.Contains("right");
		}

		internal override IEnumerable<Android.Views.View> ShownChildren => base.ShownChildren.Where(c => !IsDrawer(c) || open.Contains(c));

		public partial interface IDrawerListener : IJavaObject
		{
			void OnDrawerClosed(Android.Views.View drawerView);
			void OnDrawerOpened(Android.Views.View drawerView);
			void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}
	}
}
