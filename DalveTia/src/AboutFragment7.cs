/*
 * Last walkthrough page: inflates its layout and wires a button that opens the support link in
 * whatever app handles a view intent. Once it is the current page, it hides next, shows done and
 * marks dot 7.
 */
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.Graphics;
using System;
using Java.IO;
using Android.App;
using Android.Support.V4.App;
using Android.Content;
using Android.Gms.Analytics;
using GalriVel;

namespace DalveTia
{
	public class AboutFragment7 : Android.Support.V4.App.Fragment
	{
		Button supportLink;

		public AboutFragment7 () : base ()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			var view = inflater.Inflate (Resource.Layout.AboutFragment7, container, false);

			supportLink = view.FindViewById <Button> (Resource.Id.buttonGoToSupportPage);
			supportLink.Click += this.GoToSupportPageClick;

			return view;
		}

		/// <summary>
		/// If parsing the link or starting the activity throws, for instance when no app can handle
		/// the link, the error is logged and an alert naming the link is shown instead.
		/// </summary>
		private void GoToSupportPageClick(object sender, System.EventArgs e)
		{
			try {
				Android.Net.Uri uri = Android.Net.Uri.Parse (Global.ObbeTecSupportLink);
				var intent = new Intent (Intent.ActionView, uri);
				StartActivity (intent);
			} catch (Exception ex) {
				System.Console.WriteLine(ex.ToString());
				// The alert is posted to the UI thread, and its OK button only closes it.
				this.Activity.RunOnUiThread(() => {
					AlertDialog.Builder alert = new AlertDialog.Builder(this.Activity);
					alert.SetTitle("Can not open url");
					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage("Can not open url "+Global.ObbeTecSupportLink);
					alert.SetPositiveButton("OK", (ss, ee) => {});									
					alert.Show();
				});
			}
		}

		public override void SetMenuVisibility (bool menuVisible)
		{
			base.SetMenuVisibility (menuVisible);
			if (menuVisible) {
				if ((Activity == null) || (Activity.IsDestroyed || Activity.IsFinishing)) {
					return;
				}
				((AboutObbeTecActivity)Activity).SetDotSatusIndicator (showButtonNext : false, showButtonDone : true, satusDot7 : true);
			}
		}
	}
}
