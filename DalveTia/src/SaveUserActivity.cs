/*
 * Collects age, weight and height for a new user with three seek bars and writes each change
 * straight into the shared GlobalBundle.newUser. When the screen opens, newUser receives default
 * values while all bars start at 0. The weight bar is then moved to the local user's stored weight
 * when one exists. The save menu item accepts the form only when every bar is above 0, and then
 * opens CreateProfileDataActivity, passing on the "address" extra this screen received.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidHUD;

using GalriVel;

using DalveTia.Activities;

using Math = System.Math;

namespace DalveTia
{
	[Activity(Label = "SaveUserActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class SaveUserActivity : BaseActivity
	{
		private SeekBar ageSeekBar;
		private SeekBar weightSeekBar;
		private SeekBar heightSeekBar;
		private TextView ageTextView;
		private TextView weightTextView;
		private TextView heightTextView;

		/// <summary>
		/// Each arrow-key step moves the age and weight bars by one unit.
		/// </summary>
		private const int KEY_PROGESS_INCREMENT = 1;

		private const int AGE_SEEK_BAR_MAX = 120;
		private const int AGE_SEEK_BAR_PROGRESS = 0;

		/// <summary>
		/// Weight is chosen in whole units from 0 to 550; the value is stored as WeightImperial.
		/// </summary>
		private const int WEIGHT_SEEK_BAR_MAX = 550;
		private const int WEIGHT_SEEK_BAR_PROGRESS = 0;

		/// <summary>
		/// Height progress is a number of inches, so the maximum of 120 is 10'0".
		/// </summary>
		private const int HEIGHT_SEEK_BAR_MAX = 120;
		private const int HEIGHT_SEEK_BAR_PROGRESS = 0;
		private const int HEIGHT_SEEK_BAR_KEY_PROGRESS_INCREMENT = 1;
		/// <summary>
		/// Received from the starting intent and passed unchanged to CreateProfileDataActivity.
		/// </summary>
		private string address;
		public SaveUserActivity ()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			address = Intent.GetStringExtra("address");
			SetContentView (Resource.Layout.SaveUserLayout);
			ActionBar.SetCustomView(Resource.Layout.ActionbarWithCancelLayout);
			ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			this.FindViewById<TextView>(Resource.Id.actionbar_custom_views_title).Text = "Your stats";
			// Must run before SetWeightScaleValue, because the progress handlers have to be
			// attached before the weight bar is moved.
			InitializeEvents ();
			SetWeightScaleValue();

			GoogleAnalyticsHelper.SendAppView(this);
		}

		private void SetWeightScaleValue()
		{
			// Setting Progress fires WeightSeekBarProgressChangedEvent when the value changes,
			// which updates the label and newUser.WeightImperial. For example, a stored 150.4
			// moves the bar to 150.
			if (GlobalBundle.localUser != null) 
			{
				if (GlobalBundle.localUser.WeightImperial.HasValue) 
				{
					weightSeekBar.Progress = (int)Math.Round(GlobalBundle.localUser.WeightImperial.Value);
				}
			}
		}

		protected override void OnStart ()
		{
			base.OnStart ();

			Android.Gms.Analytics.GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Clears cached culture data so date strings built later follow the device's current
			// settings.
			CultureInfo.CurrentCulture.ClearCachedData();
		}

		protected override void OnStop ()
		{
			base.OnStop ();

			Android.Gms.Analytics.GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		/******************* Initializing Components *********************/
		private void InitializeComponents ()
		{
			ageSeekBar = this.FindViewById<SeekBar>(Resource.Id.ageSeekBar);
			weightSeekBar = this.FindViewById<SeekBar>(Resource.Id.weightSeekBar);
			heightSeekBar = this.FindViewById<SeekBar>(Resource.Id.heightSeekBar);
			ageTextView = this.FindViewById<TextView>(Resource.Id.ageTextView);
			heightTextView = this.FindViewById<TextView>(Resource.Id.heightTextView);
			weightTextView = this.FindViewById<TextView>(Resource.Id.weightTextView);

			ageSeekBar.KeyProgressIncrement = KEY_PROGESS_INCREMENT;
			ageSeekBar.Max = AGE_SEEK_BAR_MAX;
			ageSeekBar.Progress = AGE_SEEK_BAR_PROGRESS;

			weightSeekBar.KeyProgressIncrement = KEY_PROGESS_INCREMENT;
			weightSeekBar.Max = WEIGHT_SEEK_BAR_MAX;
			weightSeekBar.Progress = WEIGHT_SEEK_BAR_PROGRESS;

			heightSeekBar.Max = HEIGHT_SEEK_BAR_MAX;
			heightSeekBar.Progress = HEIGHT_SEEK_BAR_PROGRESS;
			heightSeekBar.KeyProgressIncrement = HEIGHT_SEEK_BAR_KEY_PROGRESS_INCREMENT;

			if (GlobalBundle.newUser == null) {
				GlobalBundle.newUser = new User ();
			}
			// These defaults (birth date January 1 twelve years back, weight 100, height 66) stay
			// on newUser until a bar is moved, even though the bars themselves start at 0.
			GlobalBundle.newUser.DateOfBirth = new DateTime (DateTime.Now.Year - 12, 1, 1).ToString ("MM/dd/yyyy");
			GlobalBundle.newUser.RegistrationDate = DateTime.Now.ToString ("MM/dd/yyyy");
			GlobalBundle.newUser.WeightImperial = 100M;
			GlobalBundle.newUser.HeightImperial = 66M;

			int age = ageSeekBar.Progress;
			ageTextView.Text = age.ToString();
			weightTextView.Text = weightSeekBar.Progress.ToString();

			int heightProgress = heightSeekBar.Progress;
			// With the bar at its starting value of 0, this shows 0'0".
			string height = (Math.Round((double)heightProgress / 12, 0)).ToString () + "'" + (heightProgress % 12).ToString () + "\"";
			heightTextView.Text = height;
		}

		/******************* Initializing Events *********************/
		private void InitializeEvents ()
		{
			InitializeComponents ();

			// The handlers are attached only after the initial values are set, so those settings
			// do not run them.
			ageSeekBar.ProgressChanged += AgeSeekBarProgressChangedEvent;
			weightSeekBar.ProgressChanged += WeightSeekBarProgressChangedEvent;
			heightSeekBar.ProgressChanged += HeightSeekBarProgressChangedEvent;
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.ProfileProgressMenu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Any other item, including the home/up button enabled in OnCreate, closes the screen
			// without saving.
			if (item.ItemId == Resource.Id.save) {
				SaveUserButtonOnClickEvent ();
			} else {
				Finish ();
			}

			return true;
		}

		private void SaveUserButtonOnClickEvent ()
		{
			// The checks run in the order age, weight, height; only the first bar still at 0
			// raises a warning, and nothing proceeds.
			if (ageSeekBar.Progress <= 0) {
				AlertDialog.Builder alert = new AlertDialog.Builder (this);
				alert.SetTitle ("Warning");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("Please choose age!");
				alert.SetPositiveButton ("OK", (ss, ee) => {
				});
				alert.Show ();
				return;
			}
			if (weightSeekBar.Progress <= 0) {
				AlertDialog.Builder alert = new AlertDialog.Builder (this);
				alert.SetTitle ("Warning");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("Please choose weight!");
				alert.SetPositiveButton ("OK", (ss, ee) => {
				});
				alert.Show ();
				return;
			}
			if (heightSeekBar.Progress <= 0) {
				AlertDialog.Builder alert = new AlertDialog.Builder (this);
				alert.SetTitle ("Warning");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("Please choose height!");
				alert.SetPositiveButton ("OK", (ss, ee) => {
				});
				alert.Show ();
				return;
			}

			AndHUD.Shared.Show(this, "Loading...");
			// The next screen is started from a background task; any exception is shown in a
			// dialog posted back to the UI thread.
			Task.Factory.StartNew(() => 
				{
					try
					{
						AndHUD.Shared.Dismiss();
						Intent intent = new Intent(this, typeof(CreateProfileDataActivity));
						// Passes the address extra on to the next screen.
						intent.PutExtra("address", address);
						this.StartActivity(intent);
					}
					catch (Exception ex)
					{
						RunOnUiThread(() => 
							{
								AndHUD.Shared.Dismiss();
								AlertDialog.Builder alert = new AlertDialog.Builder (this);
								alert.SetTitle (Resource.String.something_went_wrong);
								alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
								alert.SetMessage (ex.Message);
								alert.SetPositiveButton ("OK", (ss, ee) => {
								});
								AndHUD.Shared.Dismiss();
								alert.Show ();
							});
					}
				});
		}

		private void AgeSeekBarProgressChangedEvent (object sender, SeekBar.ProgressChangedEventArgs e)
		{
			int age = e.SeekBar.Progress;
			ageTextView.Text = age.ToString ();
			// Age is stored only as a year. For example, 30 gives a birth date of January 1,
			// thirty years before the current year, in MM/dd/yyyy format.
			GlobalBundle.newUser.DateOfBirth = new DateTime (DateTime.Now.Year - age, 1, 1).ToString ("MM/dd/yyyy");
		}

		private void WeightSeekBarProgressChangedEvent (object sender, SeekBar.ProgressChangedEventArgs e)
		{

			int weight = e.SeekBar.Progress;
			weightTextView.Text = weight.ToString ();
			GlobalBundle.newUser.WeightImperial = (decimal)weight;
			// The automatic-weight flag is cleared only when the chosen weight differs from the
			// local user's rounded stored weight. For example, a stored 150.4 followed by a choice
			// of 151 clears it, and nothing here sets it back.
			if (GlobalBundle.localUser != null && GlobalBundle.localUser.WeightImperial.HasValue) {
				if (weight != (int)Math.Round (GlobalBundle.localUser.WeightImperial.Value)) {
					GlobalBundle.IsGetWeightAuto = false;
				}
			}
		}

		private void HeightSeekBarProgressChangedEvent (object sender, SeekBar.ProgressChangedEventArgs e)
		{

			int heightProgress = e.SeekBar.Progress;
			// Integer division splits inches into feet and inches. For example, 70 gives 70/12 = 5
			// and 70%12 = 10, so the label shows 5'10".
			string height = (heightProgress / 12).ToString () + "'" + (heightProgress % 12).ToString () + "\"";
			heightTextView.Text = height;
			// The stored height is the raw inch count, not the feet-and-inches text.
			GlobalBundle.newUser.HeightImperial = (decimal)heightProgress;

		}
	}
}
