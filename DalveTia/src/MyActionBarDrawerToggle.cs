/*
 * Each drawer callback first raises its matching event for any attached handlers and then calls
 * the base toggle, so the base toggle's own handling still runs. When no handler is attached, only
 * the base runs.
 */
using System;
using Android.App;
using Android.Support.V4.Widget;
using Android.Views;

namespace DalveTia
{
	/// <summary>
	/// Drawer toggle for MainScreenActivity's drawer that passes the drawer's callbacks on as
	/// events, so the screen can react without subclassing the toggle itself.
	/// </summary>
	public class MyActionBarDrawerToggle : Android.Support.V4.App.ActionBarDrawerToggle
	{
		public event ActionBarDrawerChangedEventHandler DrawerClosed;
		public event ActionBarDrawerChangedEventHandler DrawerOpened;
		public event ActionBarDrawerChangedEventHandler DrawerSlide;
		public event ActionBarDrawerChangedEventHandler DrawerStateChanged;

		/// <summary>
		/// All five values go unchanged to the base toggle.
		/// </summary>
		public MyActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
			: base(activity, drawerLayout, drawerImageRes, openDrawerContentDescRes, closeDrawerContentDescRes)
		{
		}

		public override void OnDrawerClosed(View drawerView)
		{
			if (DrawerClosed != null)
			{
				// Handlers run before the base handling of the same callback.
				DrawerClosed(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
			}
			base.OnDrawerClosed(drawerView);
		}

		public override void OnDrawerOpened(View drawerView)
		{
			if (DrawerOpened != null)
			{
				DrawerOpened(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
			}
			base.OnDrawerOpened(drawerView);
		}

		public override void OnDrawerSlide(View drawerView, float slideOffset)
		{
			if (DrawerSlide != null)
			{
				// Only the slide event fills SlideOffset; the other events leave it at its
				// default.
				DrawerSlide(this, new ActionBarDrawerEventArgs { DrawerView = drawerView, SlideOffset = slideOffset });
			}
			base.OnDrawerSlide(drawerView, slideOffset);
		}

		public override void OnDrawerStateChanged(int newState)
		{
			if (DrawerStateChanged != null)
			{
				// The state change carries no drawer view, only the new state.
				DrawerStateChanged(this, new ActionBarDrawerEventArgs { NewState = newState });
			}
			base.OnDrawerStateChanged(newState);
		}
	}
}
