/*
 * Drives the profile setup step where the user types an email address twice. Pressing Next first
 * checks both fields locally, then network availability, then asks the service on a background
 * task whether the address is already taken. If it is free, the address goes onto the shared
 * GlobalBundle.newUser, which also receives the email provider id, and SaveUserActivity starts,
 * carrying on the "address" extra this screen was launched with. The isLoading flag stops repeated
 * taps from starting another check while one is running. Analytics are told when the screen starts
 * and stops.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;
using GalriVel;
using System.Threading.Tasks;
using AndroidHUD;

namespace DalveTia {
	[Activity (Label = "CreateProfilActivity", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class CreateProfileActivity : BaseActivity {

		#region === Private Variables ===
		
		Button nextButton;
		TextView emailTextView;
		TextView retypeEmailTextView;

		/// <summary>
		/// Taken from the launching intent and may be null; it is forwarded only when present.
		/// </summary>
		string address;	
		/// <summary>
		/// Set before the background check starts and cleared on both the success and exception
		/// paths.
		/// </summary>
		bool isLoading;
		#endregion
		
		#region === Event Listeners ===
		
		protected override void OnCreate(Bundle bundle) {
			base.OnCreate(bundle);
			
			address = Intent.GetStringExtra("address");
			
			SetContentView(Resource.Layout.create_profile_layout);
			
			ActionBar.SetCustomView(Resource.Layout.header_layout);
			ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			
			TextView headerTextView = FindViewById<TextView>(Resource.Id.main_header);
			headerTextView.Text = "Set Up Your Profile";
			
			// Runs after SetContentView because it looks up the buttons and fields in the inflated
			// layout.
			InitializeEvents();

			GoogleAnalyticsHelper.SendAppView(this);
		}

		#endregion

		protected override void OnStart() {
			base.OnStart();
			
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);	
		}
		
		protected override void OnStop() {
			base.OnStop();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		#region === Methods ===
		
		void InitializeComponents() {
			nextButton = FindViewById<Button>(Resource.Id.nextButton);
			// These are EditText views held as TextView fields; only their Text is read.
			emailTextView = FindViewById<EditText>(Resource.Id.emailTextView);
			retypeEmailTextView = FindViewById<EditText>(Resource.Id.retypeEmailTextView);
		}
		
		void InitializeEvents() {
			InitializeComponents();
			nextButton.Click += new  EventHandler(NextButtonOnClickEvent);
		}
		
		#endregion
		
		#region === Menu Methods ===
		
		public override bool OnCreateOptionsMenu(IMenu menu)  {
			MenuInflater.Inflate(Resource.Menu.abs__action_bar, menu);
			return true;	
		}
		
		/// <summary>
		/// Any menu selection, including the up arrow, closes this screen.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item) {
			Finish();
			return true;	
		}
		
		#endregion
		
		void NextButtonOnClickEvent(object sender, EventArgs e) {
			if(isLoading) {
				return;
			}
			
			// An empty result means every check passed; otherwise it holds the message of the
			// first check that failed.
			string errorMessage = CheckEmailIsValid();
			if(!string.IsNullOrEmpty(errorMessage)) {
				var dialog = new AlertDialog.Builder(this);
				dialog.SetTitle(Resource.String.GenericError);
				dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
				dialog.SetMessage(errorMessage);
				dialog.SetPositiveButton("OK", (ss, ee) => {});
				dialog.Show();
				
				return;
			}
			
			if(!HelperMethods.IsNetworkConnectionOn(this, false)) {
				AlertDialog.Builder innerDialog = new AlertDialog.Builder(this);
				innerDialog.SetTitle(Resource.String.NoInternetConnectionErrorTitle);
				innerDialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
				innerDialog.SetMessage(Resource.String.NoInternetConnectionErrorMessage);
				innerDialog.SetPositiveButton("OK", (ss, ee) => {});
				innerDialog.Show();
				
				return;
			}
			
			// newUser is static shared state; an existing instance is kept, so fields filled in
			// earlier steps survive.
			if(GlobalBundle.newUser == null) {
				GlobalBundle.newUser = new User();
			}
			
			// The provider id is written before the availability check, so it stays set even if
			// that check rejects the address.
			GlobalBundle.newUser.ProviderId = Global.EmailProviderId;
			// Read on the UI thread before the task starts. The same trimmed, lowercased text
			// that was validated is what gets checked and stored.
			string email = emailTextView.Text.Trim().ToLower();
			
			// The HUD is dismissed on the UI thread in each outcome of the task below.
			AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
			isLoading = true;
			
			// The service call runs off the UI thread; dialogs and navigation are posted back with
			// RunOnUiThread.
			Task.Factory.StartNew(()=> {
				try {
					bool emailTaken = ServiceHandler.Instance.IsEmailTaken(email, CallerApps.ObbeTec);
					if(emailTaken) {
						RunOnUiThread(()=> {
							AndHUD.Shared.Dismiss();
							
							var innerDialog = new AlertDialog.Builder(this);
							innerDialog.SetTitle(Resource.String.ErrorTitle);
							innerDialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
							innerDialog.SetMessage(Resource.String.EmailAddressExistsMessage);
							innerDialog.SetPositiveButton("OK", (ss, ee) => {});
							innerDialog.Show();		
						});
					}else {
						GlobalBundle.newUser.Email = email;
						
						RunOnUiThread(()=> {
							AndHUD.Shared.Dismiss();
							
							Intent i = new Intent(this, typeof(SaveUserActivity));
							if(address != null) {
								i.PutExtra("address", address);
							}
							StartActivity(i);
						});
					}
					
					// Cleared as soon as the service call returns, without waiting for the posted
					// UI work to run.
					isLoading = false;
				}catch(Exception ex) {
					// Any exception from the service call is shown to the user through its message
					// text.
					RunOnUiThread(()=> {
						AndHUD.Shared.Dismiss();
						
						var innerDialog = new AlertDialog.Builder(this);
						innerDialog.SetTitle(Resource.String.ErrorTitle);
						innerDialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						innerDialog.SetMessage(ex.Message);
						innerDialog.SetPositiveButton("OK", (ss, ee) => {});
						innerDialog.Show();			
					});
					
					isLoading = false;
				}
			});
		}
		
		string CheckEmailIsValid() {
			string resultMessage = string.Empty;
			if(string.IsNullOrEmpty(emailTextView.Text.Trim().ToLower())) {
				resultMessage = GetString(Resource.String.PleaseEnterEmailAddress);
				return resultMessage;
			}
			
			if(string.IsNullOrEmpty(retypeEmailTextView.Text.Trim().ToLower())) {
				resultMessage = GetString(Resource.String.PleaseRetypeEmailAddress);
				return resultMessage;
			}
			
			if(!emailTextView.Text.Trim().ToLower().Equals(retypeEmailTextView.Text.Trim().ToLower())) {
				resultMessage = GetString(Resource.String.EmailAddressesDoNotMatch);
				return resultMessage;
			}
			
			// The format check runs last, on the same normalized text, and its message is a
			// literal rather than a string resource.
			bool isEmailValid = UserDefaultsHelper.IsEmailAddress(emailTextView.Text.Trim().ToLower());
			if(!isEmailValid) {
				resultMessage = "Please enter a valid e-mail address!";
				return resultMessage;
			}
			
			return resultMessage;
		}
	}
}
