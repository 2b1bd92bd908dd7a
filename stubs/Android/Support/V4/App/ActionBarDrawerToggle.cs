// Stand-in for Android.Support.V4.App.ActionBarDrawerToggle (Xamarin.Android.Support.v4): listens to a DrawerLayout;
// the home button opens or closes the drawer.
using Android.App;
using Android.Support.V4.Widget;
using Android.Views;

namespace Android.Support.V4.App
{
	public partial class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		const int HomeId = 0x0102002c;
		readonly DrawerLayout drawerLayout;

		/// <summary>
		/// Ignores the image and description resources, which the library uses for the drawer
		/// indicator.
		/// </summary>
		public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			Activity = activity;
			this.drawerLayout = drawerLayout;
		}

		public Activity Activity { get; }

		public virtual void OnDrawerClosed(Android.Views.View drawerView)
		{
		}

		public virtual void OnDrawerOpened(Android.Views.View drawerView)
		{
		}

		public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset)
		{
		}

		public virtual void OnDrawerStateChanged(int newState)
		{
		}

		/// <summary>
		/// Empty here; the library syncs the indicator with the drawer's state.
		/// </summary>
		public void SyncState()
		{
		}

		/// <summary>The home button (android.R.id.home) opens the first drawer, or closes the open ones.</summary>
		public bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item == null || item.ItemId != HomeId)
				return false;
			Android.Views.View drawer = null;
			for (int i = 0; i < drawerLayout.ChildCount && drawer == null; i++)
				if (DrawerLayout.IsDrawer(drawerLayout.GetChildAt(i)))
					drawer = drawerLayout.GetChildAt(i);
			if (drawer == null)
				return false;
			if (drawerLayout.IsDrawerOpen(drawer))
				drawerLayout.CloseDrawer(drawer);
			else
				drawerLayout.OpenDrawer(drawer);
			return true;
		}
	}
}
