/*
 * Provides a base Activity that handles session expiry and crashes for its subclasses. While the
 * activity is resumed, it subscribes SessionExpiredErrorHandlerCenter to
 * ServiceHandler.Instance.ErrorHandeler and a crash handler to
 * AndroidEnvironment.UnhandledExceptionRaiser, and it removes both on pause. An expiry event
 * triggers a relogin attempt and a dialog. If relogin fails, forceLogout clears the shared
 * GlobalBundle state and the stored credentials and returns to MainActivity. A receiver registered
 * in OnCreate for locale changes finishes the activity and is unregistered in OnDestroy.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalriVel;
using Xamarin;
using AndroidHUD;
using Android.Webkit;
using System.Threading;
using Android.Bluetooth;
using Java.Util;
using Java.IO;
using System.Security;
using Android.Views.InputMethods;
using System.Security.Cryptography;
using System.Globalization;
using Android.Graphics;

namespace DalveTia.Activities
{
	[BroadcastReceiver (Enabled = true)]
	[IntentFilter(new[]{ "android.intent.action.BOOT_COMPLETED" })]
	public class LanguageChangeReceiver : BroadcastReceiver
	{
		// Only BaseActivity.OnCreate sets this. An instance created by the system for the boot
		// broadcast keeps it null, so OnReceive then does nothing.
		public Activity _activity;
		public LanguageChangeReceiver(){
		}

		public override void OnReceive (Context context, Intent intent)
		{
			try {
				if (_activity != null) {
					_activity.Finish ();
				}
			} catch {
			}
		}
	}

	[Activity (Label = "BaseActivity")]			
	public class BaseActivity : Activity
	{
		public bool isShowingExpiredDialog=false;
		public bool isVisible=false;
		public ProgressDialog progressDialog;
		LanguageChangeReceiver languageChangeReceiver;

		public BaseActivity ()
		{
		}

		public void SessionExpiredErrorHandlerCenter (object sender, EventArgs e)
		{
			
			Console.WriteLine ("++++++++++++ ErrorHandlerCenter +++++++++++++++");
			handleTokenWasExpired ();

			// After the expiry handling, stored device code addresses are deleted only when a
			// device MAC address is on record. A null or empty address leaves them untouched.
			var mac = DatabaseHelper.GetDeviceMacAddress ();

			if (mac != null && mac.Length > 0) {
				
				DatabaseHelper.DeleteAllDeviceCodeAddress ();

			}
		}

		public void handleTokenWasExpired ()
		{
			// Several failing requests can report expiry at once, so this flag allows only one
			// dialog and one relogin attempt. It is cleared by the dialogs' OK buttons, by
			// forceLogout, and when the dialog cannot be shown.
			if (isShowingExpiredDialog) {
				return;
			}

			// When isVisible is false, the event is dropped without setting the flag, so a later
			// event while visible can still show a dialog.
			if (isVisible) {
				isShowingExpiredDialog = true;
				// tryRelogin runs on the calling thread before any UI work, and its result picks
				// which of the two dialogs is posted.
				if (HelperMethods.tryRelogin ()) {
					RunOnUiThread (() => {
						var alert = new Android.App.AlertDialog.Builder (this);
						alert.SetTitle ("Warning");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetCancelable (false);
						alert.SetMessage ("Your session was expired! It is refreshed now! Please try again!");
						alert.SetPositiveButton ("OK", (ss, ee) => {
							isShowingExpiredDialog = false;
							AndHUD.Shared.Dismiss ();
							CloseProgressBar ();
						});
						// This is checked again on the UI thread, because the activity may have
						// finished or been hidden after the dialog was posted. Clearing the flag
						// in that case lets a later expiry try again.
						if (!IsFinishing && isVisible) {
							AndHUD.Shared.Dismiss ();
							alert.Show ();
						} else {
							isShowingExpiredDialog = false;
						}
					});
				} else {
					RunOnUiThread (() => {
						var alert = new Android.App.AlertDialog.Builder (this);
						alert.SetTitle ("Error");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetCancelable (false);
						alert.SetMessage ("Your session is expired! It is failed when trying to refresh yours! Please retry to login again!");
						alert.SetPositiveButton ("OK", (ss, ee) => {
							isShowingExpiredDialog = false;
							// forceLogout runs only if a session still exists. If the session is
							// already null, OK just clears the flag and the dialog closes.
							if (GlobalBundle.session != null) {
								AndHUD.Shared.Dismiss ();
								CloseProgressBar ();
								forceLogout ();
							}
						});
								
						if (!IsFinishing && isVisible) {
							AndHUD.Shared.Dismiss ();
							alert.Show ();
						} else {
							isShowingExpiredDialog = false;
						}
					});
				}
			}
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			Android.Content.IntentFilter filter = new Android.Content.IntentFilter (Android.Content.Intent.ActionLocaleChanged);
			languageChangeReceiver = new LanguageChangeReceiver ();
			languageChangeReceiver._activity = this;
			this.RegisterReceiver (languageChangeReceiver, filter);
		}

		protected override void  OnResume ()
		{
			base.OnResume ();

			CultureInfo.CurrentCulture.ClearCachedData ();

			// Subscribing on resume and unsubscribing on pause means only the foreground activity
			// reacts. Removing a new EventHandler works because delegates compare equal by target
			// and method.
			ServiceHandler.Instance.ErrorHandeler += new EventHandler (SessionExpiredErrorHandlerCenter);


			AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
		}

		protected override void  OnPause ()
		{
			base.OnPause ();
			ServiceHandler.Instance.ErrorHandeler -= new EventHandler (SessionExpiredErrorHandlerCenter);

			AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			try {
				if (languageChangeReceiver != null) {
					this.UnregisterReceiver (languageChangeReceiver);
				}
			} catch (Exception e) {
				Console.WriteLine (e.ToString ());
			}
		}


		public void AndroidEnvironment_UnhandledExceptionRaiser (object sender, RaiseThrowableEventArgs e)
		{
			Insights.Report (e.Exception, Insights.Severity.Critical);

			// Marking the exception handled stops the runtime from terminating at once; the
			// process exits only when the user taps OK.
			e.Handled = true;
			RunOnUiThread (() => {
				var alert = new Android.App.AlertDialog.Builder (this);
				alert.SetCancelable (false);
				alert.SetTitle ("We have a problem");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("Yikes! We’re sorry, things crashed!");
				alert.SetPositiveButton ("OK", (ss, ee) => {
					
					System.Environment.Exit (0);
				});

				AndHUD.Shared.Dismiss ();
				alert.Show ();
			});
		}

		public void CloseProgressBar ()
		{

			if (progressDialog != null && progressDialog.IsShowing) {

				// This blocks the calling thread for 250 ms before the dismissal is posted to the
				// UI thread. If it is called on the UI thread, the UI freezes for that time.
				Thread.Sleep (250);

				RunOnUiThread (() => {
					progressDialog.Progress = 0;
					progressDialog.Dismiss ();
				});
			}
		}

		public void forceLogout ()
		{
			GlobalBundle.session = null;
			GlobalBundle.deviceType = DBEnums.DeviceType.None;
			GlobalBundle.newUser = null;
			GlobalBundle.localUser = null;
			GlobalBundle.datePickerCurrentPosition = -1;
			UserDefaultsHelper.SetUserEmail ("");
			UserDefaultsHelper.SetUserPassword ("");
			UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (0);
			isShowingExpiredDialog = false;

			var i = new Intent (this, typeof(MainActivity));
			// ReorderToFront brings an existing MainActivity to the front instead of stacking a
			// new one, and Finish then removes this activity.
			i.SetFlags (ActivityFlags.ReorderToFront);
			StartActivity (i);
			Finish ();
		}

	}
}
