/*
 * Shows the fourth page of the about pager: inflates its layout and, when the page becomes
 * current, has the host AboutObbeTecActivity show Next and mark the fourth dot.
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
	public class AboutFragment4 : Android.Support.V4.App.Fragment
	{
		public AboutFragment4 () : base ()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			// With false, the inflated view is returned unattached, and the fragment manager adds
			// it to the container.
			return inflater.Inflate (Resource.Layout.AboutFragment4, container, false);
		}

		/// <summary>
		/// Runs only while the host activity is alive. It shows Next with the fourth dot marked.
		/// </summary>
		public override void SetMenuVisibility (bool menuVisible)
		{
			base.SetMenuVisibility (menuVisible);
			// Hiding the page does nothing, so the indicator always reflects the current page.
			if (menuVisible) {
				if ((Activity == null) || (Activity.IsDestroyed || Activity.IsFinishing)) {
					return;
				}
				((AboutObbeTecActivity)Activity).SetDotSatusIndicator (showButtonNext : true, satusDot4 : true);
			}
		}
	}
}
