/*
 * Runs the sign-in screen: on creation it starts and binds the communication service, looks up the
 * views, attaches the button handlers and pre-fills the e-mail from the stored current user. A
 * login tap checks network, e-mail format and empty fields, shows a progress indicator and builds
 * a Login request. If LoginHelper reports a valid login it opens the main screen with no server
 * call. Otherwise a background task calls ServiceHandler.Instance.Login, stores the session and
 * user in GlobalBundle, writes the user, devices, goals, notifications and teams to the local
 * database, starts measurement sync and opens the main screen. The nested connection class keeps
 * IsBound current so OnStop and OnDestroy unbind only while bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Gms.Analytics;
using Android.OS;
using Android.Widget;
using Android.Views;
using GalriVel;
using DalveTia.Activities;
using System.Threading.Tasks;
using System.Threading;
using Pivotal.Core;
using Android.Content.PM;
using Android.Util;
using Newtonsoft.Json;
using Android.Support.V4.View;
using AndroidHUD;

namespace DalveTia
{
    [Activity (Label = "LoginActivity", Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : BaseActivity
    {
        #region Defining components...
        /// <summary>
        /// Assigned in InitializeComponents, which must run before any handler is attached or any
        /// field text is read.
        /// </summary>
        Button loginButton;
        EditText emailEditText, passwordEditText;
        Button forgotPasswordButton;
        Button supportRequest;
        TextView versionNumber;
        /// <summary>
        /// Set only in CommunicationServiceConnection.OnServiceConnected, and only when the binder
        /// it receives is a CommunicationServiceBinder.
        /// </summary>
        private CommunicationServiceBinder commSvcBinder;
        private CommunicationServiceConnection commServiceConnection;
        #endregion

        /// <summary>
        /// Set true on connect, and false on disconnect or after UnbindService, so each binding is
        /// unbound at most once.
        /// </summary>
        public bool IsBound { get; set; }

        #region class constructor and lifecycle events
        /// <summary>
        /// The layout must be set before InitServiceConnection and InitializeEvents, because
        /// InitializeEvents looks up views in it through FindViewById.
        /// </summary>
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            SetContentView(Resource.Layout.login);
            InitServiceConnection();
            InitializeEvents();
            GoogleAnalyticsHelper.SendAppView (this);     

            // Resets shared static state read by other screens: the selecting date becomes the
            // current local time and the picker position becomes -1.
            MeasurementsHelper.selectingDate = DateTime.Now;
            GlobalBundle.datePickerCurrentPosition = -1;
        }

        protected override void OnStart()
        {
            base.OnStart();
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        /// <summary>
        /// Binding happens only in OnCreate, so once stopped the activity stays unbound for the
        /// rest of its life, even if it is restarted.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
            if (IsBound) {
                UnbindService(commServiceConnection);
                IsBound = false;
            }
        }

        /// <summary>
        /// Covers destruction without a prior unbind; the IsBound guard keeps UnbindService from
        /// running twice after OnStop.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (IsBound) {
                UnbindService(commServiceConnection);
                IsBound = false;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Drops cached culture data so date and number formatting picks up any regional
            // settings changed while the activity was in the background.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            // Whenever a device MAC address is stored, every resume deletes all stored device code
            // addresses.
            var macAddress = DatabaseHelper.GetDeviceMacAddress();
            if (macAddress != null && macAddress.Length > 0)
            {
                DatabaseHelper.DeleteAllDeviceCodeAddress();
            }
        }
        #endregion

        #region Initialization...
        void InitializeComponents ()
        {
            loginButton = FindViewById<Button> (Resource.Id.loginButton);
            emailEditText = FindViewById<EditText> (Resource.Id.loginEmailEditText);
            passwordEditText = FindViewById<EditText> (Resource.Id.loginPasswordEditText);
            forgotPasswordButton = FindViewById<Button> (Resource.Id.loginForgotPasswordButton);
            supportRequest = FindViewById<Button> (Resource.Id.loginSupportRequestButton);
            // This button closes the screen without logging in.
            FindViewById<Button>(Resource.Id.CompleteButton).Click += (object sender, EventArgs e) =>
            {
                this.Finish();
            };
            versionNumber = FindViewById<TextView> (Resource.Id.VersionNumber);
            versionNumber.Text = UserDefaultsHelper.GetVersionNumber();

            // Only the e-mail is pre-filled, and only when it is non-empty; the password field
            // starts blank.
            var lastUser = DatabaseHelper.GetCurrentUser();
            if (lastUser != null && lastUser.Email != null && lastUser.Email.Length > 0)
                emailEditText.Text = lastUser.Email;
        }

        /// <summary>
        /// The service is started and then bound with AutoCreate; as a started service it keeps
        /// running after this activity unbinds.
        /// </summary>
        void InitServiceConnection()
        {
            var commserviceIntent = new Intent(this, typeof(CommunicationService));
            commServiceConnection = new CommunicationServiceConnection(this);
            var serviceStarted = StartService(commserviceIntent);
            BindService(commserviceIntent, commServiceConnection, Bind.AutoCreate);
        }

        void InitializeEvents ()
        {
            // Must come first: the three subscriptions below use the buttons that
            // InitializeComponents looks up.
            InitializeComponents ();
            loginButton.Click += LoginButtonOnClickEvent;
            forgotPasswordButton.Click += OnForgotPasswordButtonClick;
            supportRequest.Click += OnSupportRequestButtonClick;
        }
        #endregion


        #region Main methods...
        /// <summary>
        /// Runs on the UI thread. It validates in order (network, e-mail format, empty fields) and
        /// returns after the first failing check's dialog. Then it shows the progress indicator,
        /// builds the Login request and picks one of three paths: a valid-login shortcut to the
        /// main screen, a re-login for the stored user, or a fresh login that resets local data.
        /// Both server paths run on a background task and post dialogs back through RunOnUiThread.
        /// </summary>
        void LoginButtonOnClickEvent (object sender, EventArgs e)
        {
            if (!HelperMethods.IsNetworkConnectionOn(this))
            {
                RunOnUiThread(() => {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();                
                });
                return;
            }

            var userEmail = emailEditText.Text.Trim().ToLower();
            if (!UserDefaultsHelper.IsEmailAddress(userEmail))
            {
                RunOnUiThread(() => {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Login failed");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please enter a valid e-mail address!");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    AndHUD.Shared.Dismiss();
                    builder.Show();
                });
                return;
            }

            // Compares the raw text without trimming, so a password of only spaces passes this
            // check.
            if (emailEditText.Text == string.Empty || passwordEditText.Text == string.Empty) {
                RunOnUiThread (() => {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Login failed");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please enter credentials!");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    AndHUD.Shared.Dismiss();
                    builder.Show();                
                });
                return;
            }

            // Blocks the screen with a progress indicator until a path below dismisses it.
            AndHUD.Shared.Show (this, "Loading...", -1, MaskType.Clear);
            MeasurementsHelper.selectingDate = DateTime.Now;

             

            // Email is normalised the same way as userEmail; OtherTruth is the password exactly as
            // typed; CallerApp is the enum's integer written as a string.
            var login = new Login {
                Email = emailEditText.Text.Trim().ToLower(),
                OtherTruth = passwordEditText.Text,
                CallerApp = ((int)CallerApps.ObbeTec).ToString (),
                AppAccessDeviceType = (byte)Device.DeviceAccessType.Android
            };

            // The device token is attached only when one is stored; otherwise AppAccessDeviceToken
            // keeps its default.
            string deviceToken = UserDefaultsHelper.GetDeviceToken();
            if (deviceToken != string.Empty)
                login.AppAccessDeviceToken = deviceToken;
            
            bool isLastUser = false;

            // Counts as the last user only when both the stored e-mail and the stored password
            // equal the entered values exactly. This sets GlobalBundle.isLastUser to true but
            // never back to false.
            var currentUser = DatabaseHelper.GetCurrentUser();
            if (currentUser != null && currentUser.Email == login.Email && currentUser.Password == login.OtherTruth)
            {
                GlobalBundle.isLastUser = true;
                isLastUser = true;
            }

            // If new login or valid is gone, get login again (for new session info)
            if (LoginHelper.ValidLoginExists()) 
            {
                // Valid-login shortcut: there is no server call. Notifications are refreshed on a
                // pool thread and the goal caches are loaded from the local database before the
                // main screen opens.
                if (HelperMethods.IsNetworkConnectionOn(this))
                {
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        UserDefaultsHelper.GetNotificationsFromServer();
                    });
                }
                GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();
                var mainScreenIntent = new Intent (this, typeof (MainScreenActivity));
                AndHUD.Shared.Dismiss();
                // The analytics success event is sent only if a user from an earlier login is
                // still held in GlobalBundle.
                if (GlobalBundle.localUser != null) 
                    GoogleAnalyticsHelper.SendUserEmail (this, "Success", GlobalBundle.localUser.Email);
                Finish (); 
                StartActivity (mainScreenIntent);
                return;
            } 
            else 
            {
                // Log in is invalid meaning last known good user and password are invalid
                GlobalBundle.login = login;

                // Re-login for the stored user. This code still runs on the UI thread, so the
                // offline dialog is shown directly and the handler returns with nothing sent.
                if (isLastUser)
                {
                    if (!HelperMethods.IsNetworkConnectionOn(this))
                    {
                        AndHUD.Shared.Dismiss();
                        var builder = new AlertDialog.Builder(this);
                        builder.SetTitle("No Internet connection");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Please check your connection and try again");
                        builder.SetPositiveButton("OK", (ss, ee) => { });
                        GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
                        GoogleAnalyticsHelper.SendAppView(this);          
                        builder.Show();
                        return;
                    }

                    // Temporary user holding only the stored registration date, formatted with the
                    // server date format; a successful login replaces it further down.
                    GlobalBundle.localUser = new User()
                        {
                            RegistrationDate = currentUser.RegistrationDate.ToString(UserDefaultsHelper.DATE_FORMAT_FROM_SERVER)
                        };
                    // The server call and the database writes run on a pool thread; every dialog
                    // is posted back through RunOnUiThread.
                    Task.Factory.StartNew (() => {
                        LoginReturn loginReturn = null;
                        try 
                        {
                            // If Login throws, loginReturn stays null.
                            loginReturn = ServiceHandler.Instance.Login(login);
                        } 
                        catch (Exception ex) 
                        {
                            RunOnUiThread (() => {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Login failed");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage(ex.Message);
                                builder.SetPositiveButton("OK", (ss, ee) => { });
                                AndHUD.Shared.Dismiss();
                                builder.Show(); 
                            });
                        } 

                        // A null response is reported as a wrong username or password.
                        if (loginReturn == null) {
                            RunOnUiThread (() => {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Login failed");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage("The username or password is not correct.");
                                builder.SetPositiveButton("OK", (ss, ee) => { });
                                AndHUD.Shared.Dismiss();
                                builder.Show(); 
                            });
                            return;
                        }

                        var session = loginReturn.Session;

                        // A response without a session, a session id or a user is treated as bad
                        // credentials: a failure event is sent and the handler returns.
                        if (session == null || session.SessionId == null 
                            || loginReturn.User == null) {
                            GoogleAnalyticsHelper.SendUserEmail (this, "Fail", userEmail);
                            GoogleAnalyticsHelper.SendAppView (this); 
                            AndHUD.Shared.Dismiss();
                            RunOnUiThread (() => {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Login failed");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage("Please check that you typed your username and password correctly");
                                builder.SetPositiveButton("OK", (ss, ee) => { });
                                builder.Show();
                            });
                            return;
                        }

                        // Saving new session
                        GlobalBundle.session = session;
                        // The whole response is kept in GlobalBundle next to the session so later
                        // screens can read it.
                        GlobalBundle.loginReturn = loginReturn;
                        GlobalBundle.localUser = loginReturn.User;
                        // The stored password is the text in the field now, which can differ from
                        // what was sent if the field was edited during the call.
                        GlobalBundle.localUser.Password = passwordEditText.Text;

                        UserDefaultsHelper.SetUserEmail (userEmail);
                        UserDefaultsHelper.SetUserPassword (passwordEditText.Text);

                        // If new login there is nothing to loose
                        if (!GlobalBundle.isLastUser) 
                        {
                            // Reached only if GlobalBundle.isLastUser is false when checked. It
                            // drops and recreates the local database, clears the sync date and
                            // re-enables the five first-use dialogs.
                            DatabaseHelper.DeleteDatabaseIfItAlreadyExists ();
                            DatabaseHelper.CreateDatabase ();
                            UserDefaultsHelper.SetServiceSyncDate (string.Empty);
                            UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowActivityDialog, "true");
                            UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowSleepDialog, "true");
                            UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowWeightDialog, "true");
                            UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowBandDialog, "true");
                            UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowScaleDialog, "true");            
                        }

                        // Server goals are applied only when local goals are not marked dirty, so
                        // goal edits not yet synced are kept over the server copy.
                        var dirtyFlags = DatabaseHelper.GetDirtyFlags ();

                        // Insert server goals
                        if (loginReturn.GoalSettings != null && !dirtyFlags.IsGoalDirty) {
                            MeasurementsHelper.SaveGoals (loginReturn.GoalSettings);
                            GlobalBundle.goalSettings = loginReturn.GoalSettings;
                        }

                        // Save the user
                        var dbUser = loginReturn.User.ToDBContract ();
                        // The same password text that was sent to the server.
                        dbUser.Password = GlobalBundle.login.OtherTruth;
                        DatabaseHelper.InsertOrUpdateUser (dbUser);

                        // Save all devices for this user
                        var devices = loginReturn.User.Devices;
                        // Devices from the server are upserted; stored devices missing from the
                        // response are left in place on this path.
                        if (devices != null && devices.Count > 0) {
                            foreach (var device in devices) {
                                var dbDevice = device.ToDBContract ();
                                DatabaseHelper.InsertOrUpdateDevice (dbDevice);
                            }
                        }

                        // Useful in the whole ordeal
                        UserDefaultsHelper.SetUserEmail (GlobalBundle.login.Email);
                        UserDefaultsHelper.SetUserPassword (GlobalBundle.login.OtherTruth);

                        // List of goals and goal settings (list of all goals)
                        GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                        GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();
                        if (HelperMethods.IsNetworkConnectionOn(this))
                        {
                            ThreadPool.QueueUserWorkItem(o =>
                                {
                                    UserDefaultsHelper.GetNotificationsFromServer();
                                });
                        }
                        var serviceNotifications = loginReturn.Notifications;

                        // Notifications are replaced as a whole: all stored rows are deleted, then
                        // the server list is converted and inserted.
                        DatabaseHelper.DeleteNotifications();
                        var dbNotifications = serviceNotifications.Select(Converter.ToDbNotification).ToList();
                        DatabaseHelper.InsertNotifications(dbNotifications);

                        // The main screen opens before teams are fetched. Finish runs at the end
                        // of the try below, so it is skipped if fetching or storing teams throws.
                        var mainScreenIntent = new Intent (this, typeof (MainScreenActivity));
                        AndHUD.Shared.Dismiss();
                        StartActivity (mainScreenIntent);

                        // Getting teams
                        var teams = new List<MiniGroup>();
                        var dbMiniGroups = new List<DbMiniGroup>();
                        try
                        {
                            // Uses the session id just received; DeleteAndInsertTeamsInDB replaces
                            // the stored team list with the converted groups.
                            teams = ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
                            foreach (var element in teams)
                            {
                                dbMiniGroups.Add(Converter.ToDbContract(element));
                            }
                            DatabaseHelper.DeleteAndInsertTeamsInDB(dbMiniGroups);

                            // Sync status is the string "True"; any other value starts a sync.
                            // When enableLoadBackground is set it runs SyncDataWithServer on a new
                            // task, otherwise SyncMeasurementsWithLocalDB on this thread.
                            var syncStatus = UserDefaultsHelper.GetMeasurementSyncStatus();
                            if (syncStatus != "True")
                            {
                                if (UserDefaultsHelper.enableLoadBackground)
                                {
                                    Task.Factory.StartNew (() => {
                                        MeasurementsHelper.selectingDate = DateTime.Now;
                                        MeasurementsHelper.SyncDataWithServer (this, DateTime.Now, true);                           
                                    });
                                }
                                else
                                {
                                    MeasurementsHelper.SyncMeasurementsWithLocalDB (this);
                                }
                            }
                            Finish();
                        }
                        catch
                        {
                        }

                    });
                }
                else
                {
                    // Login for a different user, or for changed credentials. Errors thrown in
                    // here end in the outer catch's "Login failed" dialog.
                    Task.Factory.StartNew (() => {

                        // Try to login with new login info
                        try
                        {
                            
                            // The network is checked again inside the task, so this dialog has to
                            // be posted to the UI thread.
                            if (!HelperMethods.IsNetworkConnectionOn(this))
                            {
                                RunOnUiThread(() => {
                                    var builder = new AlertDialog.Builder (this);
                                    builder.SetTitle (Resource.String.loginActivityCannotFindNetworkErrorMsg);
                                    builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                                    builder.SetMessage (Resource.String.loginActivityCheckYourConnectionErrorMsg);
                                    builder.SetPositiveButton (Resource.String.loginActivityCancelErrorMsg, (ss, ee) => { });
                                    AndHUD.Shared.Dismiss();
                                    GoogleAnalyticsHelper.SendUserEmail (this, "Fail", userEmail);
                                    GoogleAnalyticsHelper.SendAppView (this);  
                                    builder.Show();
                                });
                                return;
                            }

                            LoginReturn loginReturn = null;

                            try
                            {
                                loginReturn = ServiceHandler.Instance.Login (login);

                                // A temporary-password login skips all session and data setup. It
                                // opens the reset screen with the e-mail and the trimmed password
                                // as extras, then finishes.
                                if (loginReturn.IsSucessWithTempPassword)
                                {
                                    var resetPassActivityIntent = new Intent(this, typeof(ResetPasswordActivity));
                                    resetPassActivityIntent.PutExtra("resetPasswordUserEmail", userEmail);
                                    resetPassActivityIntent.PutExtra("resetPasswordUserTempPass", passwordEditText.Text.Trim());
                                    AndHUD.Shared.Dismiss();
                                    Finish();
                                    StartActivity(resetPassActivityIntent);
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Handles login errors itself and returns, so the outer catch is
                                // not reached for them.
                                RunOnUiThread(() => {
                                    var builder = new AlertDialog.Builder(this);
                                    builder.SetTitle("Attention!");
                                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    builder.SetMessage(ex.Message);
                                    builder.SetPositiveButton("OK", (ss, ee) => { });
                                    AndHUD.Shared.Dismiss();
                                    builder.Show();
                                });
                                return;
                            }


                            var session = loginReturn.Session;

                            // This failure throws, so the message shown comes from the outer catch
                            // as a "Login failed" dialog.
                            if (session == null || session.SessionId == null 
                                || loginReturn.User == null) {

                                GoogleAnalyticsHelper.SendUserEmail (this, "Fail", userEmail);
                                GoogleAnalyticsHelper.SendAppView (this);   
                                AndHUD.Shared.Dismiss();
                                throw new Exception ("Please check that you typed your username and password correctly");
                            }

                            // Save the user in the singleton
                            GlobalBundle.session = session;
                            GlobalBundle.loginReturn = loginReturn;
                            GlobalBundle.localUser = loginReturn.User;
                            GlobalBundle.localUser.Password = passwordEditText.Text;

                            UserDefaultsHelper.SetUserEmail (userEmail);
                            UserDefaultsHelper.SetUserPassword (passwordEditText.Text);

                            // new user - nothing lost if not last
                            if (!isLastUser) 
                            {
                                // All data initialization
                                DatabaseHelper.DeleteDatabaseIfItAlreadyExists ();
                                // Runs only for a new user (local isLastUser false): the database
                                // is rebuilt empty, the sync date is cleared and the five
                                // first-use dialogs are re-enabled.
                                DatabaseHelper.CreateDatabase ();
                                UserDefaultsHelper.SetServiceSyncDate (string.Empty);
                                UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowActivityDialog, "true");
                                UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowSleepDialog, "true");
                                UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowWeightDialog, "true");
                                UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowBandDialog, "true");
                                UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowScaleDialog, "true");            
                            }

                            // Dirty flags: if set -> don't look at server info.  Keep local data
                            var dirtyFlags = DatabaseHelper.GetDirtyFlags ();

                            // Insert server goals
                            if (loginReturn.GoalSettings != null && !dirtyFlags.IsGoalDirty) {
                                // Same rule as on the re-login path: a dirty local goal flag keeps
                                // server goals from overwriting local ones.
                                MeasurementsHelper.SaveGoals (loginReturn.GoalSettings);
                                GlobalBundle.goalSettings = loginReturn.GoalSettings;
                            }

                            // Save the user
                            var dbUser = loginReturn.User.ToDBContract ();
                            dbUser.Password = passwordEditText.Text;
                            DatabaseHelper.InsertOrUpdateUser (dbUser);

                            // Save all devices for this user
                            var devices = loginReturn.User.Devices;
                            // Stored devices are cleared first, so afterwards the table holds
                            // exactly the devices in this response.
                            DatabaseHelper.DeleteAllDevices();
                            if (devices != null && devices.Count > 0) 
                            {
                                foreach (var dbDevice in devices.Select (Converter.ToDBContract)) {
                                    DatabaseHelper.InsertOrUpdateDevice (dbDevice);
                                }
                            }

                            // GetNotification - Insert into database
                            var serviceNotifications = loginReturn.Notifications;

                            // Replaces every stored notification with the converted server list.
                            DatabaseHelper.DeleteNotifications();
                            var dbNotifications = serviceNotifications.Select(Converter.ToDbNotification).ToList();
                            DatabaseHelper.InsertNotifications(dbNotifications);

                            // List of goals and goal settings (list of all goals)
                            GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                            GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();
                            if (HelperMethods.IsNetworkConnectionOn(this))
                            {
                                ThreadPool.QueueUserWorkItem(o =>
                                    {
                                        UserDefaultsHelper.GetNotificationsFromServer();
                                    });
                            }
                            // A failure while fetching or storing teams is swallowed and login
                            // carries on.
                            try
                            {
                                // Getting team list
                                var teams = ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
                                var dbMiniGroup = teams.Select(Converter.ToDbContract).ToList();
                                DatabaseHelper.DeleteTeams();
                                DatabaseHelper.InsertTeams(dbMiniGroup);
                            }
                            catch
                            {
                            }

                            if (HelperMethods.IsNetworkConnectionOn(this))
                            {
                                ThreadPool.QueueUserWorkItem(o =>
                                    {
                                        UserDefaultsHelper.GetNotificationsFromServer();
                                    });
                            }

                            // Writing "False" here means the check below reads it back and starts
                            // a sync, unless another thread changes the value in between.
                            UserDefaultsHelper.SetMeasurementSyncStatus("False");

                            // Battery level
                            UserDefaultsHelper.SetBatteryLevel("50");

                            // Check if the sync is done, if not - continue syncing...
                            var synced = UserDefaultsHelper.GetMeasurementSyncStatus();
                            // Chooses between a background server sync and a local-database sync,
                            // the same choice as on the re-login path.
                            if (synced != "True")
                            {
                                if (UserDefaultsHelper.enableLoadBackground) {
                                    Task.Factory.StartNew (() => {
                                        MeasurementsHelper.selectingDate = DateTime.Now;
                                        MeasurementsHelper.SyncDataWithServer (this, DateTime.Now, true);
                                    });
                                }
                                else
                                {
                                    MeasurementsHelper.SyncMeasurementsWithLocalDB(this);
                                }
                            }
                            // The main screen opens before this activity finishes, and the success
                            // event follows with the user from the response.
                            var mainScreenIntent = new Intent (this, typeof (MainScreenActivity));
                            AndHUD.Shared.Dismiss();
                            StartActivity (mainScreenIntent);
                            Finish ();
                            GoogleAnalyticsHelper.SendUserEmail (this, "Success", GlobalBundle.localUser.Email);
                        } 
                        catch (Exception ex) 
                        {
                            // Reports any error thrown after the inner try, including the
                            // credential failure above, with the exception's message.
                            RunOnUiThread(() => {
                                var builder = new AlertDialog.Builder (this);
                                builder.SetTitle ("Login failed");
                                builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage (ex.Message);
                                builder.SetPositiveButton ("OK", (ss, ee) => { });
                                AndHUD.Shared.Dismiss();
                                builder.Show();
                            });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Needs network. It clears the typed password before opening the forgot-password screen.
        /// </summary>
        void OnForgotPasswordButtonClick (object sender, EventArgs e)
        {
            if (!HelperMethods.IsNetworkConnectionOn(this))
            {
                RunOnUiThread(() => {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();
                });
                return;
            }
            passwordEditText.Text = string.Empty;
            var forgotPasswordIntent = new Intent (this, typeof (ForgotPasswordActivity));
            StartActivity (forgotPasswordIntent);
        }

        /// <summary>
        /// Needs network, then opens the support request screen.
        /// </summary>
        void OnSupportRequestButtonClick (object sender, EventArgs e)
        {
            if (!HelperMethods.IsNetworkConnectionOn(this))
            {
                RunOnUiThread(() => {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();
                });
                return;
            }

            var supportRequestActivityIntent = new Intent(this, typeof(SupportRequestActivity));
            StartActivity(supportRequestActivityIntent);
        }
        #endregion


        #region ServiceConnection class
        /// <summary>
        /// Holds the owning activity so it can store the binder and keep IsBound current. A binder
        /// of any other type leaves IsBound false, so no unbind is attempted for it.
        /// </summary>
        class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
        {
            readonly LoginActivity activity;
            public CommunicationServiceConnection(LoginActivity activity)
            {
                this.activity = activity;
            }
            public void OnServiceConnected(ComponentName name, Android.OS.IBinder binder)
            {
                var commSvcBinder = binder as CommunicationServiceBinder;
                if (commSvcBinder == null)
                    return;
                activity.commSvcBinder = commSvcBinder;
                activity.IsBound = true;
            }
            public void OnServiceDisconnected(ComponentName name)
            {
                // Clearing the flag here stops OnStop and OnDestroy from calling UnbindService for
                // this connection.
                activity.IsBound = false;
            }
        }
        #endregion
    }
}
