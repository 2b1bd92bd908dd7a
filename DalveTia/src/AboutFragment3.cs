/*
 * Third walkthrough page: inflates its layout and, once it is the current page, marks dot 3 with
 * the next and back buttons shown.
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
	public class AboutFragment3 : Android.Support.V4.App.Fragment
	{
		public AboutFragment3 () : base ()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.AboutFragment3, container, false);
		}

		public override void SetMenuVisibility (bool menuVisible)
		{
			base.SetMenuVisibility (menuVisible);
			// Passing only showButtonNext and satusDot3 leaves the other arguments at their
			// defaults, so the back button is visible and done is hidden.
			if (menuVisible) {
				if ((Activity == null) || (Activity.IsDestroyed || Activity.IsFinishing)) {
					return;
				}
				var aboutObbeTecActivity = ((AboutObbeTecActivity)Activity);
				if (aboutObbeTecActivity != null) {
					((AboutObbeTecActivity)Activity).SetDotSatusIndicator (showButtonNext : true, satusDot3 : true);
				}
			}
		}
	}
}
