/*
 * Lets a user request a password reset by e-mail. The send handler checks connectivity, then an
 * empty address, then the address format, showing an alert and stopping at the first failure. When
 * all checks pass, it shows a loading overlay and calls the reset service on a background task.
 * Success closes the activity; a false result or any exception becomes an alert with the
 * exception's message on the UI thread.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using System;
using DalveTia.Activities;
using GalriVel;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using AndroidHUD;
using Android.Views.InputMethods;
using Android.Views;
using Java.Util;

namespace DalveTia
{
	[Activity(Label="ForgotPasswordActivity",ScreenOrientation = ScreenOrientation.Portrait, Theme="@style/NoActionBar")]			
	public class ForgotPasswordActivity : BaseActivity
	{
		private EditText emailToSend;
		private Button sendButton;
		private Button backText;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.activity_forgot_password);
			InitializeVariablesAndEvents ();
		}

		private void InitializeVariablesAndEvents(){
			emailToSend = FindViewById<EditText> (Resource.Id.emailAddress);
			sendButton = FindViewById<Button> (Resource.Id.sendButton);
			backText = FindViewById<Button> (Resource.Id.backText);

			backText.Click += (object sender, EventArgs e) => {
				this.Finish();
			};

			sendButton.Click += OnSendButtonClick;
		}

		/// <summary>
		/// All checks run before the task starts, so each early return leaves no background work
		/// behind.
		/// </summary>
		void OnSendButtonClick (object sender, EventArgs e)
		{
			if (!HelperMethods.IsNetworkConnectionOn(this, false))
			{
				RunOnUiThread(() =>
					{
						Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
						alert.SetTitle("No Internet connection");
						alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage("Please check your connection and try again");
						alert.SetPositiveButton("OK", (ss, ee) => {
						});
						alert.Show();
					}
				);
				return;
			}

			if (emailToSend.Text.Trim () == string.Empty) 
			{
				RunOnUiThread(() =>
				              {
					Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
					alert.SetTitle("Forgot password");
					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage("Please enter your e-mail address!");
					alert.SetPositiveButton("OK", (ss, ee) => {
					});
					AndHUD.Shared.Dismiss();
					alert.Show();
				}
				);
				return;
			}

			if (!UserDefaultsHelper.IsEmailAddress (emailToSend.Text.Trim ())) {
				RunOnUiThread (() => {
					Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder (this);
					alert.SetTitle ("Forgot password");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please enter a valid e-mail address!");
					alert.SetPositiveButton ("OK", (ss, ee) => {
						});
					AndHUD.Shared.Dismiss ();
					alert.Show ();
				}
				);
				return;
			}

			AndHUD.Shared.Show(this, "Loading...", maskType: MaskType.Clear);

			Task.Factory.StartNew (() =>
			{
				try 
				{
					// Runs off the UI thread. The address is sent as typed, without the Trim used
					// by the checks above.
					var result = ServiceHandler.Instance.ResetPasswordViaMail(emailToSend.Text, "2");
					// Throwing here sends a false result down the same alert path as real
					// failures, with this text as the message.
					if(result == false)
						throw new Exception ("We were unable to complete your request. Please check your e-mail and try again.");

					AndHUD.Shared.Dismiss();
					this.Finish();
				} catch(Exception ex) {
					// The alert must be built on the UI thread, so the catch block posts it back
					// with RunOnUiThread.
					RunOnUiThread(() => {
						Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder (this);
						alert.SetTitle ("We have a problem");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage (ex.Message);
						alert.SetPositiveButton ("OK", (ss, ee) => {
						});
						AndHUD.Shared.Dismiss ();
						alert.Show ();
					});
				}
			});
		}
	}
}
