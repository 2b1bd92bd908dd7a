/*
 * Shows the registration-finished screen in portrait. Its OK button leads to the main screen, and
 * the empty OnBackPressed disables back. Screen views, starts and stops are reported to Google
 * Analytics.
 */
using Android.App;
using Android.OS;
using Android.Gms.Analytics;
using DalveTia.Activities;
using Android.Widget;
using Android.Views;
using Android.Content;

namespace DalveTia
{
	[Activity (Label = "RegistrationDoneActivity", Theme = "@style/NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class RegistrationDoneActivity : BaseActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.RegistrationDone);

			FindViewById<Button> (Resource.Id.br_ok_button).Click+= OnNextClick;

			GoogleAnalyticsHelper.SendAppView (this);
		}


		protected override void OnStart ()
		{
			base.OnStart ();
			GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}
		protected override void OnStop ()
		{
			base.OnStop ();
			GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		public override void OnBackPressed(){}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (DalveTia.Resource.Menu.Register, menu);
			return true;
		}

		private void OnNextClick (object sender, System.EventArgs e)
		{
			//when showing registration done dialog, the user is logged in to the app
			//so we should fetch user notifications in case he is going to view waiting notification
			UserDefaultsHelper.SetIsFirstNotification("true");

			// Notifications are fetched on a thread-pool thread, and only when the network is up,
			// so this click does not wait for them.
			if (HelperMethods.IsNetworkConnectionOn (this, false)) {
				System.Threading.ThreadPool.QueueUserWorkItem (o => UserDefaultsHelper.GetNotificationsFromServer ());
			}



			// Goals and goal settings are loaded into GlobalBundle before the main screen starts.
			GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings ();
			GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals ();

			Intent intent = new Intent (this, typeof(MainScreenActivity));
			// ClearTask with NewTask empties the back stack, so the main screen becomes its root
			// and back cannot return to registration.
			intent.SetFlags (ActivityFlags.ClearTask | ActivityFlags.NewTask);
			StartActivity (intent);
			Finish ();
		}
	}
}
