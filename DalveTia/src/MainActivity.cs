/*
 * Launcher screen that offers login and registration and tries to sign a stored user in
 * automatically. OnCreate copies notification extras into static fields, starts error and
 * analytics reporting, and installs a server certificate check that falls back to a bundled
 * certificate. It then starts and binds the communication service, wires the buttons, configures
 * the image loader, requests a push token and re-arms the daily reminder alarm. OnStart runs
 * LoginIfExistingUser, which either opens MainScreenActivity at once or logs in on a background
 * task, caching the results in GlobalBundle, the database and preferences before handing off.
 * OnResume and OnPause register and unregister the push receiver, and OnStop and OnDestroy unbind
 * the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AndroidHUD;
using Com.Nostra13.Universalimageloader.Cache.Disc.Impl;
using Com.Nostra13.Universalimageloader.Cache.Memory.Impl;
using Com.Nostra13.Universalimageloader.Core;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Com.Nostra13.Universalimageloader.Utils;
using Com.Testfairy;
using Java.IO;
using Xamarin;
using DalveTia;
using DalveTia.Activities;
using Android.Gms.Analytics;
using Newtonsoft.Json;
using Environment = Android.OS.Environment;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace DalveTia {
	
	// Main Activity
	[Activity (Label = "Revive", MainLauncher = true, Icon = "@drawable/ic_launcher", Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class MainActivity : Activity {
		Button loginButton;
		Button registerButton;
		
		/// <summary>
		/// Sender id that GetDeviceToken puts into the push registration intent.
		/// </summary>
		const string SENDERS = "YOUR_GCM_SENDER_ID";
		
		/// <summary>
		/// commSvcConn is created in InitServiceConnection; commSvcBinder is filled only when the
		/// service connects, and the background login in LoginIfExistingUser calls through it.
		/// </summary>
		CommunicationServiceConnection commSvcConn; // Service binding and connection
		CommunicationServiceBinder commSvcBinder;


		/// <summary>
		/// These fields are static, so they outlive this instance and can be read without a
		/// reference to it; OnCreate and OnStart overwrite them from the launch intent, using the
		/// same defaults (-1, 0) as shown here.
		/// </summary>
		public static bool NotificationActivityIsOpen = false;
		public static bool NeedShowNotificationActivity = false;
        public static string NotificationMessage = string.Empty;
        public static string NotificationTitle = string.Empty;
        public static long NotificationId = -1L;
		public static int MessageType = 0;

		/// <summary>
		/// Static because the static CertificateValidationCallBack reads it; ReadCertFile loads it
		/// in OnCreate.
		/// </summary>
		static X509Certificate2 x509CertificateClient;
		/// <summary>
		/// A new receiver is created on every OnResume and unregistered in OnPause and OnDestroy.
		/// </summary>
		MyGCMBroadcastReceiver receiver;

		/// <summary>
		/// Set by the connection callbacks; it guards UnbindService in OnStop and OnDestroy.
		/// </summary>
		public bool IsBound { get; set;}

		/// <summary>
		/// Receives the bind callbacks for CommunicationService and copies the binder and bound
		/// state into the owning activity.
		/// </summary>
		private class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
		{
			readonly MainActivity activity;
			
			public CommunicationServiceConnection (MainActivity activity)
			{
				this.activity = activity;
			}
			
			public void OnServiceConnected (ComponentName name, IBinder binder)
			{
				var svcBinder = binder as CommunicationServiceBinder;
				// A binder of any other type is ignored, so commSvcBinder stays unset and IsBound
				// stays false.
				if (svcBinder == null) {
					return;
				}
				
				activity.commSvcBinder = svcBinder;
				
				activity.IsBound = true;
			}
			
			public void OnServiceDisconnected (ComponentName name)
			{
				// Only the flag is cleared; commSvcBinder still holds the last binder.
				activity.IsBound = false;
			}
		}
		
		private class CommSvcReceiver : BroadcastReceiver
		{
			readonly MainActivity activity;
			
			public CommSvcReceiver (MainActivity activity)
			{
				this.activity = activity;
			}
			
			public override void OnReceive (Context context, Intent intent)			
			{
				string action = intent.Action;
				if (action.Equals ("ACTION_LOGIN_SUCCESS"))
				{
				}
				else if (action.Equals ("ACTION_LOGIN_FAIL"))
				{
				}
			}
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);


			// When an extra is missing, the result is false, -1, null, null or 0.
			NeedShowNotificationActivity = Intent.GetBooleanExtra("NeedOpenNotificationActivity", false); ;
			NotificationId = Intent.GetLongExtra("notificationId", -1);
            NotificationMessage = Intent.GetStringExtra("body");
            NotificationTitle = Intent.GetStringExtra("title");
			MessageType = Intent.GetIntExtra("messageType", 0);

			Insights.Initialize("YOUR_INSIGHTS_API_KEY", Application.Context.ApplicationContext);
			TestFairy.Begin (this, "YOUR_TESTFAIRY_APP_TOKEN");

			// This callback applies to every ServicePointManager connection in the process and
			// reads x509CertificateClient, which the next lines load.
			ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;


			x509CertificateClient = new X509Certificate2();
			x509CertificateClient = ReadCertFile();



			// Reset so that the isExit check in OnStart does not finish the activity right away.
			HelperMethods.isExit = false;
			Resource.UpdateIdValues ();
			// Set our view from the "main" layout resource
			SetContentView (Resource.Layout.Main);
			
			// Binding is asynchronous, so commSvcBinder becomes usable only after
			// OnServiceConnected runs.
			InitServiceConnection();
			// The buttons are looked up here, before OnStart, because LoginIfExistingUser disables
			// them.
			InitComponents ();

			GoogleAnalyticsHelper.SendAppView (this);
			MeasurementsHelper.selectingDate = DateTime.Now;

			GlobalBundle.datePickerCurrentPosition = -1;

			// Runs only when MainScreenActivity already created its static alarm manager. The two
			// flags select the option: both "true" gives Both, hydration only gives Hydration,
			// weight only gives Weight, and both "false" leaves the option and alarm untouched. In
			// each case a first-notification flag of "false" starts from the next-day trigger
			// time, otherwise from the regular trigger time, repeating every
			// AlarmManager.IntervalDay on the wall clock.
			if (MainScreenActivity.alarmManager != null) {
                // The preferences are stored as the strings "true" and "false".
                if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" && UserDefaultsHelper.GetIsDailyWeightNotification() == "true") {
                    UserDefaultsHelper.SetNotificationOption(((int)GlobalStrings.NotificationOption.Both).ToString());
                    if (UserDefaultsHelper.GetIsFirstNotification() == "false")
                        MainScreenActivity.alarmManager.SetRepeating(
                        AlarmType.Rtc,
                        UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis,
                        AlarmManager.IntervalDay,
                        MainScreenActivity.pendingIntent);
                    else
                        MainScreenActivity.alarmManager.SetRepeating(
                        AlarmType.Rtc,
                         UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis,
                        AlarmManager.IntervalDay,
                        MainScreenActivity.pendingIntent);
                } else {
                    if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" && UserDefaultsHelper.GetIsDailyWeightNotification() == "false") {
                        UserDefaultsHelper.SetNotificationOption(((int)GlobalStrings.NotificationOption.Hydration).ToString());
                        if (UserDefaultsHelper.GetIsFirstNotification() == "false")
                            MainScreenActivity.alarmManager.SetRepeating(
                            AlarmType.Rtc,
                            UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis,
                            AlarmManager.IntervalDay,
                            MainScreenActivity.pendingIntent);
                        else
                            MainScreenActivity.alarmManager.SetRepeating(
                            AlarmType.Rtc,
                             UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis,
                            AlarmManager.IntervalDay,
                            MainScreenActivity.pendingIntent);
					} else {
                        if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "false" && UserDefaultsHelper.GetIsDailyWeightNotification() == "true") {
                            UserDefaultsHelper.SetNotificationOption(((int)GlobalStrings.NotificationOption.Weight).ToString());
                            if (UserDefaultsHelper.GetIsFirstNotification() == "false")
                                MainScreenActivity.alarmManager.SetRepeating(
                                AlarmType.Rtc,
                                UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis,
                                AlarmManager.IntervalDay,
                                MainScreenActivity.pendingIntent);
                            else
                                MainScreenActivity.alarmManager.SetRepeating(
                                AlarmType.Rtc,
                                UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis,
                                AlarmManager.IntervalDay,
                                MainScreenActivity.pendingIntent);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Opens reviveservice.cer from the APK assets, reads all of its bytes with ReadFully and
		/// builds the certificate from them; a missing asset throws out of Assets.Open into
		/// OnCreate.
		/// </summary>
		X509Certificate2 ReadCertFile()
		{
			var certFile = "reviveservice.cer";
			X509Certificate2 certificate = new X509Certificate2();

			using (var stream = this.Assets.Open(certFile))
			{
				byte[] data = ReadFully(stream);

				certificate = new X509Certificate2(data);
			}

			return certificate;
		}

		/// <summary>
		/// Copies the stream into memory at most 16 KB per read until Read returns 0. A 40 000-byte
		/// stream that fills each read takes 16384 + 16384 + 7232 bytes; an empty stream gives an
		/// empty array.
		/// </summary>
		public static byte[] ReadFully(System.IO.Stream input)
		{
			byte[] buffer = new byte[16 * 1024];
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Accepts a connection when the platform reports no policy errors. Otherwise it accepts
		/// only when the server's certificate equals the bundled one and has the same thumbprint,
		/// and it rejects every other case.
		/// </summary>
		static bool CertificateValidationCallBack(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}
			// The presented certificate is wrapped as X509Certificate2 so that its Thumbprint can
			// be read.
			var cert = new X509Certificate2(certificate);

			if (x509CertificateClient.Equals(cert) && x509CertificateClient.Thumbprint == cert.Thumbprint)
				return true;
			else
				return false;

		}

		protected override void OnStart ()
		{
			base.OnStart ();
			// Read again because OnStart also runs when the activity returns to view without a new
			// OnCreate.
			NeedShowNotificationActivity = Intent.GetBooleanExtra("NeedOpenNotificationActivity", false); ;
			NotificationId = Intent.GetLongExtra("notificationId", -1);
            NotificationMessage = Intent.GetStringExtra("body");
			NotificationTitle = Intent.GetStringExtra("title"); ;
			MessageType = Intent.GetIntExtra("messageType", 0);
			// When isExit is set, the activity finishes before auto-login and before the analytics
			// start report.
			if (HelperMethods.isExit) {
				Finish();
				return;
			}
			
			LoginIfExistingUser(); // Try to auto-login if an old session exists
			GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}
		
		protected override void OnResume ()
		{
			base.OnResume();
            // The receiver listens for GCMBROADCAST_STARTED only while the activity is in the
            // foreground.
            RegisterBroadcastReceiver();
		}
		protected override void OnPause ()
		{
			base.OnPause ();
			try
			{
				// UnregisterReceiver throws if the receiver is not registered; the empty catch
				// lets the pause continue.
				UnregisterReceiver(receiver);
			}
			catch {
			}
		}

		private void RegisterBroadcastReceiver()
		{
            IntentFilter filter = new IntentFilter();
			filter.AddAction(MyGCMBroadcastReceiver.GCMBROADCAST_STARTED);
			filter.AddCategory(Intent.CategoryDefault);
			receiver = new MyGCMBroadcastReceiver(this);
			RegisterReceiver(receiver, filter);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			
			// The guard avoids unbinding a connection that is not bound, which would throw.
			if (IsBound) {
				UnbindService (commSvcConn);
				IsBound = false;
			}
			GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		/// <summary>
		/// Repeats the unbind and unregister inside try blocks, since OnStop and OnPause usually
		/// did them already.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy();
			if (IsBound) {
				try {
					UnbindService(commSvcConn);
					IsBound = false;
				} catch { }
			}
			try
			{
				if(receiver != null)
				{
					this.UnregisterReceiver (receiver);
				}
			}
			catch {
			}
		}

		public override void OnBackPressed() {
			Finish();
		}
		
		private void InitComponents ()
		{
			InitializeEvents ();
			InitImageLoader();
			GetDeviceToken ();
		}
		
		private void InitializeEvents ()
		{
			loginButton = FindViewById<Button>(Resource.Id.buttonLogin);
			loginButton.Click += LoginButtonOnClickEvent;
			
			registerButton = FindViewById<Button> (Resource.Id.buttonNewAccount);
			registerButton.Click += RegisterButtonOnClickEvent;
		}
		
		void InitServiceConnection ()
		{
			// Starting the service as well as binding it keeps it running after OnStop unbinds;
			// AutoCreate creates it if needed.
			Intent svcIntent = new Intent(this, typeof(CommunicationService));
			
			commSvcConn = new CommunicationServiceConnection(this);
			StartService (svcIntent);
			BindService(svcIntent, commSvcConn, Bind.AutoCreate);
		}
		
		/// <summary>
		/// Returns without acting when there is no stored database user, when the device is offline
		/// (after showing a dialog), or when the saved email and password differ from the database
		/// user. For a matching user it disables both buttons. If LoginHelper reports a valid
		/// login, it opens MainScreenActivity without a network call; otherwise it logs in on a
		/// background task.
		/// </summary>
		void LoginIfExistingUser()
		{
			// Check to see if login information exists

			var dbuser = DatabaseHelper.GetCurrentUser();
			if (dbuser == null) return; 
			
			if (!HelperMethods.IsNetworkConnectionOn (this, false))
			{
				// The dialog is shown only if the activity is not finishing, because showing it on
				// a finishing window would fail.
				RunOnUiThread (() => {
					var noConnDialog = new AlertDialog.Builder (this);
					noConnDialog.SetTitle ("No Internet connection");
					noConnDialog.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					noConnDialog.SetMessage ("Please check your connection and try again");
					noConnDialog.SetPositiveButton ("OK", (ss, ee) => {});
					if(!this.IsFinishing) noConnDialog.Show ();});
				return;
			}
			
			var userEmail = UserDefaultsHelper.GetUserEmail();
			var userPass = UserDefaultsHelper.GetUserPassword();
			
			// The password travels in the OtherTruth field; the caller app and device type are
			// fixed values sent with every login.
			var login = new GalriVel.Login{Email = userEmail, OtherTruth = userPass, CallerApp = ((int)GalriVel.CallerApps.ObbeTec).ToString(), AppAccessDeviceType = (byte)GalriVel.Device.DeviceAccessType.Android};
			
			// The device token is sent only when one has been stored.
			if(UserDefaultsHelper.GetDeviceToken() != string.Empty)
			{
				login.AppAccessDeviceToken = UserDefaultsHelper.GetDeviceToken();
			}
			var isLastUser = false;
			
			// Auto-login continues only when the preferences hold the same email and password as
			// the database user; any mismatch returns with the buttons still enabled.
			if (dbuser != null && dbuser.Email == login.Email && dbuser.Password == login.OtherTruth) {
				GlobalBundle.isLastUser = true;
				isLastUser = true;
				loginButton.Enabled = false;
				registerButton.Enabled = false;
			} else {
				return;
			}

			if (LoginHelper.ValidLoginExists())
			{
				if (HelperMethods.IsNetworkConnectionOn (this, false)) {
					System.Threading.ThreadPool.QueueUserWorkItem (o => {
						UserDefaultsHelper.GetNotificationsFromServer();
					});
				}
				GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings ();
				GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals ();

				// When a device MAC address is stored, all device code addresses are deleted; the
				// successful-login path repeats this step.
				var macAddress = DatabaseHelper.GetDeviceMacAddress();
				if (macAddress != null && macAddress.Length > 0)
				{
					DatabaseHelper.DeleteAllDeviceCodeAddress();
				}
				
				Intent intent = new Intent(this, typeof(MainScreenActivity));
				AndHUD.Shared.Dismiss(null);
				// Finishing before starting the main screen removes this screen from the back
				// stack.
				Finish();
				StartActivity (intent);
				GoogleAnalyticsHelper.SendUserEmail(this, "Success", GlobalBundle.localUser.Email);
			} else {
				// The request is stored in GlobalBundle before the network call.
				GlobalBundle.login = login;
				
				if (isLastUser) 
				{
					// The connection is checked again here; the failure is recorded in analytics
					// before the dialog is shown.
					if (!HelperMethods.IsNetworkConnectionOn (this, false))
					{
						var noConnDialog = new AlertDialog.Builder (this);
						noConnDialog.SetTitle ("No Internet connection");
						noConnDialog.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						noConnDialog.SetMessage ("Please check your connection and try again");
						noConnDialog.SetPositiveButton ("OK", (ss, ee) => {});
						
						AndHUD.Shared.Dismiss(null);
						GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
						GoogleAnalyticsHelper.SendAppView(this);
						if(!this.IsFinishing) noConnDialog.Show ();
						return;
					}
					
					// Temporary user that carries only the database registration date; it is
					// replaced after a successful login.
					GlobalBundle.localUser = new GalriVel.User { 
						RegistrationDate = dbuser.RegistrationDate.ToString(),
					};
					AndHUD.Shared.Show (this, "Loading...", -1, MaskType.Clear);
					// Runs on a worker thread, so all UI work below goes through RunOnUiThread.
					Task.Factory.StartNew (() => {
						GalriVel.LoginReturn loginReturn = null;
						try {
							loginReturn = GalriVel.ServiceHandler.Instance.Login(login);
						} catch (Exception ex) {
							RunOnUiThread (() => {
								var badLoginDialog = new AlertDialog.Builder (this);
								badLoginDialog.SetTitle ("Login failed");
								badLoginDialog.SetIcon (Android.Resource.Drawable.IcDialogAlert);
								badLoginDialog.SetMessage (ex.Message);
								badLoginDialog.SetPositiveButton ("OK", (ss, ee) => {});
								
								AndHUD.Shared.Dismiss(null);
								if(!this.IsFinishing) badLoginDialog.Show ();
								
								loginButton.Enabled = true;
								registerButton.Enabled = true;
							});
						}

						if(loginReturn == null) {
							return;
						}
						
						var session = loginReturn.Session;
						
						// An incomplete response records an analytics failure, dismisses the HUD
						// and re-enables the buttons.
						if (session == null || session.SessionId == null || loginReturn.User == null) {
							GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
							GoogleAnalyticsHelper.SendAppView(this);
							RunOnUiThread (() => {
								AndHUD.Shared.Dismiss(null);
								loginButton.Enabled = true;
								registerButton.Enabled = true;
							});
							return;
						}
						
						GlobalBundle.session = session;

						List<GalriVel.Device> devices = loginReturn.User.Devices;

						// The device table is cleared first, so after this step it holds exactly
						// the server's list; a null or empty list leaves it empty.
						DatabaseHelper.DeleteAllDevices();
						if (devices != null && devices.Count > 0) {
							var dbDevices = devices.Select (device => device.ToDBContract ());
							
							foreach (var device in dbDevices) {
								DatabaseHelper.InsertOrUpdateDevice (device);
							}

						}
						
						GlobalBundle.loginReturn = loginReturn;
						GlobalBundle.localUser = loginReturn.User;
						// The password from the request is copied onto the user the server
						// returned.
						GlobalBundle.localUser.Password = login.OtherTruth;

						UserDefaultsHelper.SetUserEmail(login.Email);
						UserDefaultsHelper.SetUserPassword(login.OtherTruth);
						
						// The goals are saved before the reloads below, so the reloaded database
						// values include the server's goal settings.
						MeasurementsHelper.SaveGoals(loginReturn.GoalSettings);
						
						GlobalBundle.goalSettings = loginReturn.GoalSettings; 

						if (HelperMethods.IsNetworkConnectionOn (this, false)) {
							System.Threading.ThreadPool.QueueUserWorkItem (o => {
								UserDefaultsHelper.GetNotificationsFromServer();
							});
						}
						GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings ();
						GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals ();

						var macAddress = DatabaseHelper.GetDeviceMacAddress();
						if (macAddress != null && macAddress.Length > 0)
						{
							DatabaseHelper.DeleteAllDeviceCodeAddress();
						}

						// This requires the service to have connected; commSvcBinder stays null
						// until OnServiceConnected runs.
						commSvcBinder.Service.Login ();
						
						RunOnUiThread (() => {
							Intent intent = new Intent(this, typeof(MainScreenActivity));
							AndHUD.Shared.Dismiss(null);
							Finish();
							StartActivity (intent);
						});
					});
				}
			}
		}

		/// <summary>
		/// When offline it shows a dialog. When online it sends a C2DM REGISTER intent to the
		/// Google services package, with a broadcast PendingIntent that identifies the app and the
		/// sender id; the token arrives later by broadcast, not as a return value.
		/// </summary>
		void GetDeviceToken()
		{
			if (!HelperMethods.IsNetworkConnectionOn (this, false)) {
				var noConnDialog = new AlertDialog.Builder (this);
				noConnDialog.SetTitle ("No Internet connection");
				noConnDialog.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				noConnDialog.SetMessage ("Please check your connection and try again");
				noConnDialog.SetPositiveButton ("OK", (ss, ee) => {});
				AndHUD.Shared.Dismiss(null);
				noConnDialog.Show ();
			} else {
				try
				{
					Intent registrationIntent = new Intent("com.google.android.c2dm.intent.REGISTER");
					registrationIntent.SetPackage("com.google.android.gsf");
					
					// The PendingIntent wraps an empty Intent and serves only to identify this app
					// to the registration service.
					registrationIntent.PutExtra("app", PendingIntent.GetBroadcast(this, 0, new Intent(), 0));
					registrationIntent.PutExtra("sender", SENDERS);
					this.StartService(registrationIntent);
				}
				catch (Exception ex)
				{
					this.RunOnUiThread (() => {
						var badLoginDialog = new AlertDialog.Builder (this);
						badLoginDialog.SetTitle ("Notification registration failed");
						badLoginDialog.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						badLoginDialog.SetMessage (ex.Message);
						badLoginDialog.SetPositiveButton ("OK", (ss, ee) => {});
						AndHUD.Shared.Dismiss(null);
						badLoginDialog.Show ();
					});
				}
			}
		}
		
		private void LoginButtonOnClickEvent (object sender, EventArgs e)
		{		
			// StartActivity returns without waiting for the new screen, so the HUD is visible only
			// briefly.
			AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
			StartActivity (typeof(LoginActivity));
			AndHUD.Shared.Dismiss(null);
		}
		
		private void RegisterButtonOnClickEvent (object sender, EventArgs e)
		{
			AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
			Intent intent = new Intent (this, typeof(CreateAccountActivity));
			StartActivity (intent);
			AndHUD.Shared.Dismiss(null);
		}
		
		/// <summary>
		/// Creates a hidden .temp_tmp directory on external storage and uses it as an unlimited
		/// disk cache, with a weak-reference memory cache. Images are cached on disk, scaled
		/// exactly and decoded as RGB_565, at 2 bytes per pixel: a 1000×1000 image takes 2 MB
		/// instead of the 4 MB of ARGB_8888.
		/// </summary>
		void InitImageLoader()
		{
			try
			{
				var externalCacheDirectory = Environment.ExternalStorageDirectory.AbsoluteFile + "/.temp_tmp";
				// Mkdirs does nothing if the directory already exists, and its result is ignored.
				new Java.IO.File(externalCacheDirectory).Mkdirs();
				
				File cacheDir = StorageUtils.GetOwnCacheDirectory(this.BaseContext, externalCacheDirectory);
				
				var options = new DisplayImageOptions.Builder()
					.CacheOnDisk (true)
						.ImageScaleType (ImageScaleType.Exactly)
						.BitmapConfig (Bitmap.Config.Rgb565)
						.Build ();
				
				
				var builder = new ImageLoaderConfiguration.Builder (this.BaseContext)
					.DefaultDisplayImageOptions (options)
				.DiscCache(new UnlimitedDiskCache(cacheDir))
				.MemoryCache(new WeakMemoryCache())
				;
				
				ImageLoaderConfiguration config = builder.Build();
				// ImageLoader.Instance is shared by the whole app; Init must run before any image
				// is displayed through it.
				ImageLoader.Instance.Init (config);
				

			}
			catch(Exception)
			{
				throw;
			}

		}
		
	}
}
