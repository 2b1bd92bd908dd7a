/*
 * Hosts the seven-page about walkthrough in a portrait ViewPager, with back, next, done and
 * back-to-login buttons and a row of seven dots. The pages drive these controls: each fragment,
 * when it becomes current, calls SetDotSatusIndicator to set button visibility and dot images, so
 * the activity tracks no page index besides the pager's. Back and next move the pager by one page,
 * done opens account creation, and back-to-login closes this activity. Screen views, starts and
 * stops are reported to Google Analytics.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Gms.Analytics;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace DalveTia
{
	[Activity (Label = "AboutObbeTecActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class AboutObbeTecActivity : FragmentActivity
	{
		ViewPager viewPager;
		public ImageView Dot1, Dot2, Dot3, Dot4, Dot5, Dot6, Dot7;
		Button continueAddDevice, backButton, nextButton, backToLoginuButton;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.AboutObbeTecActivity_Layout);

			ActionBar.Hide ();
			InitializeComponentsAndEvents ();

			GoogleAnalyticsHelper.SendAppView (this);
		}

		/// <summary>
		/// Finds every view that SetDotSatusIndicator touches, so this must run before any page
		/// becomes current.
		/// </summary>
		private void InitializeComponentsAndEvents()
		{
			this.viewPager = this.FindViewById <ViewPager> (Resource.Id.viewPager_main);
			this.viewPager.Adapter = new AboutAdapter (this, SupportFragmentManager);

			continueAddDevice = this.FindViewById <Button> (Resource.Id.buttonDone);
			backButton = this.FindViewById <Button> (Resource.Id.buttonBack);
			backButton.Click+= this.BackClick;
			nextButton = this.FindViewById <Button> (Resource.Id.buttonNext);
			nextButton.Click+= this.NextClick;
			continueAddDevice.Click+= this.ShowAddDeviceViewClick;
			backToLoginuButton = this.FindViewById <Button> (Resource.Id.buttonBackToLogin);
			backToLoginuButton.Click+= this.BackToLogin;

			Dot1 = this.FindViewById<ImageView> (Resource.Id.imageViewDot1);
			Dot2 = this.FindViewById<ImageView> (Resource.Id.imageViewDot2);
			Dot3 = this.FindViewById<ImageView> (Resource.Id.imageViewDot3);
			Dot4 = this.FindViewById<ImageView> (Resource.Id.imageViewDot4);
			Dot5 = this.FindViewById<ImageView> (Resource.Id.imageViewDot5);
			Dot6 = this.FindViewById<ImageView> (Resource.Id.imageViewDot6);
			Dot7 = this.FindViewById<ImageView> (Resource.Id.imageViewDot7);
		}

		private void BackToLogin(object sender, System.EventArgs e)
		{
			this.Finish ();
		}

		/// <summary>
		/// Moves one page forward with animation. On the last page this button is hidden, because
		/// AboutFragment7 passes showButtonNext false.
		/// </summary>
		private void NextClick(object sender, System.EventArgs e)
		{
			var currentPos = this.viewPager.CurrentItem;
			var newPos = currentPos + 1;
			this.viewPager.SetCurrentItem(newPos, true);
		}

		/// <summary>
		/// On the first page this button is hidden, because AboutFragment1 shows the back-to-login
		/// button and that hides back.
		/// </summary>
		private void BackClick(object sender, System.EventArgs e)
		{
			var currentPos = this.viewPager.CurrentItem;
			var newPos = currentPos - 1;
			this.viewPager.SetCurrentItem(newPos, true);
		}

		private void ShowAddDeviceViewClick(object sender, System.EventArgs e)
		{
			Intent intent = new Intent (this, typeof (DalveTia.Activities.CreateAccountActivity));
			StartActivity (intent);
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

		/// <summary>
		/// Every argument is applied on each call, so anything a caller leaves out returns to its
		/// default: next visible, done and back-to-login hidden. Back is always the opposite of
		/// back-to-login. Example: AboutFragment7 passes showButtonNext false, showButtonDone true
		/// and satusDot7 true, which leaves done and back visible and next and back-to-login
		/// hidden.
		/// </summary>
		public void SetDotSatusIndicator(bool showBackToLoginButton = false, bool showButtonNext = true, bool showButtonDone = false, bool satusDot1 = false, bool satusDot2 = false, bool satusDot3 = false,
			bool satusDot4 = false, bool satusDot5 = false, bool satusDot6 = false, bool satusDot7 = false)
		{
			continueAddDevice.Visibility = showButtonDone ? ViewStates.Visible : ViewStates.Invisible;
			nextButton.Visibility = showButtonNext ? ViewStates.Visible : ViewStates.Invisible;
			backToLoginuButton.Visibility = showBackToLoginButton ? ViewStates.Visible : ViewStates.Invisible;
			backButton.Visibility = showBackToLoginButton ? ViewStates.Invisible : ViewStates.Visible;

			// The dot whose flag is true gets the ic_dot_inactive drawable, and every other dot
			// gets ic_dot_active.
			Dot1.SetBackgroundResource(satusDot1? Resource.Drawable.ic_dot_inactive : Resource.Drawable.ic_dot_active);
			Dot2.SetBackgroundResource(satusDot2? Resource.Drawable.ic_dot_inactive : Resource.Drawable.ic_dot_active);
			Dot3.SetBackgroundResource(satusDot3? Resource.Drawable.ic_dot_inactive : Resource.Drawable.ic_dot_active);
			Dot4.SetBackgroundResource(satusDot4? Resource.Drawable.ic_dot_inactive : Resource.Drawable.ic_dot_active);
			Dot5.SetBackgroundResource(satusDot5? Resource.Drawable.ic_dot_inactive : Resource.Drawable.ic_dot_active);
			Dot6.SetBackgroundResource(satusDot6? Resource.Drawable.ic_dot_inactive : Resource.Drawable.ic_dot_active);
			Dot7.SetBackgroundResource(satusDot7? Resource.Drawable.ic_dot_inactive : Resource.Drawable.ic_dot_active);
		}
	}
}
