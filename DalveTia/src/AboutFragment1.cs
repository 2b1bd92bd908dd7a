/*
 * First walkthrough page: inflates its layout and, once shown, makes the host activity mark dot 1
 * and show the back-to-login button in place of back.
 */
using Android.Views;
using Android.OS;
using Android.Graphics;
using Java.IO;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Widget;
using Android.Gms.Analytics;

namespace DalveTia
{
	public class AboutFragment1 : Android.Support.V4.App.Fragment
	{
		public AboutFragment1 () : base ()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.AboutFragment1, container, false);
		}

		public override void SetMenuVisibility (bool menuVisible)
		{
			base.SetMenuVisibility (menuVisible);
			// The pager passes true for the page it makes current; a detached or closing activity
			// is skipped.
			if (menuVisible) {
				if ((Activity == null) || (Activity.IsDestroyed || Activity.IsFinishing)) {
					return;
				}
				((AboutObbeTecActivity)Activity).SetDotSatusIndicator (showBackToLoginButton : true, satusDot1 : true);
			}
		}
	}
}
