/*
 * Lets a user set a new password after a reset request, then signs them in and rebuilds the local
 * data for that account. OnCreate reads the email and temporary token from the launching intent's
 * extras, wires the two password fields and the buttons, and starts and binds the communication
 * service; the nested connection class hands the binder back later. The reset button is enabled
 * only while both fields match after trimming, and a click checks the input again before running
 * the server reset on a background task. On success it stores session, user, goals, devices,
 * friends, notifications and teams, asks the bound service for measurements, and opens the main
 * screen once the user confirms.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalriVel;
using SQLite;
using System.Linq;
using System.Collections.Generic;
using Android.Graphics;
using Android.Provider;
using Android.Graphics.Drawables;
using DalveTia.Activities;
using Android.Content.PM;
using AndroidHUD;

namespace DalveTia
{
    /// <summary>
    /// Portrait-only screen that browsable view intents for the reset-password http path can also
    /// open.
    /// </summary>
    [Activity(Label = "Reset Pivotal Password", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/NoActionBar")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
            Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
            DataScheme = "http",
            DataPathPattern = ".*",
            DataHost = "www.fitnessapp.example",
            DataPath = "/resetpassword")]
    public class ResetPasswordActivity : DalveTia.Activities.BaseActivity
    {

        // Empty rather than null so the comparison before the reset call can use string equality;
        // if the extra is missing, a valid click passes every check and then does nothing.
        private string userEmail = string.Empty;
        private string userToken = string.Empty;

        private EditText newPassword;
        private EditText newPassword2;
        private Button resetButton;
        private Button cancelButton;

        // Written only by CommunicationServiceConnection after BindService completes
        // asynchronously, so commSvcBinder stays null until OnServiceConnected runs.
        private bool isBound;
        private CommunicationServiceBinder commSvcBinder;
        private CommunicationServiceConnection commServiceConnection;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set our view from the reset password layout resource
            SetContentView(Resource.Layout.ResetPasswordLayout);

            // Must follow SetContentView, because FindViewById searches only the inflated layout
            // and would return null before it.
            InitializeVariablesAndEvents();

            // The extras are read after wiring; a missing extra falls back to an empty string.
            userEmail = Intent.GetStringExtra("resetPasswordUserEmail") ?? string.Empty;
            userToken = Intent.GetStringExtra("resetPasswordUserTempPass") ?? string.Empty;
        }


        /// <summary>
        /// Initializes component variables and post event create constructors
        /// </summary>
        private void InitializeVariablesAndEvents()
        {
            //Get list of UI components

            newPassword = FindViewById<EditText>(Resource.Id.newPasswordEditText);
            newPassword2 = FindViewById<EditText>(Resource.Id.newPassword2EditText);
            resetButton = FindViewById<Button>(Resource.Id.resetButton);
            cancelButton = FindViewById<Button>(Resource.Id.cancelButton);

            //CommunicationService Related Stuff            
            //Start communication service
            InitServiceConnection();

            //disable reset button
            resetButton.Enabled = false;

            //subscribe to event handlers
            newPassword2.TextChanged += TextChanged;
            // Only the second field is watched, so the button state is recomputed when the second
            // field changes, not when the first one does.
            resetButton.Click += OnResetButtonClick;
            cancelButton.Click += OnCancelButtonClick;
        }

        /// <summary>
        /// Start Communication Service and prepare for binding. set connection references
        /// </summary>
        private void InitServiceConnection()
        {
            Intent communicationServiceIntent = new Intent(this, typeof(DalveTia.CommunicationService));

            // The connection keeps a back-reference to this activity so its callbacks can set the
            // binder fields here.
            commServiceConnection = new CommunicationServiceConnection(this);

            //start service
            var commServiceComponentName = this.StartService(communicationServiceIntent);

            //bind service
            this.BindService(communicationServiceIntent, commServiceConnection, Bind.AutoCreate);
        }


        /// <summary>
        /// Handles the reset password button click event
        /// </summary>
        /// <param name="sender">Source</param>
        /// <param name="e">EventArgs</param>
        void OnResetButtonClick(object sender, EventArgs e)
        {

            // This compares the raw text, while TextChanged compares trimmed text: with "abc" and
            // "abc " the button is enabled, but this check still shows the mismatch dialog.
            if (newPassword.Text != newPassword2.Text)
            {
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder;
                    builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Passwords do not match");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check and retype passwords");
                    // The OK handler only closes the dialog; the outer return is what stops the
                    // click handling.
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                        return;
                    });
                    builder.Show();
                });
                return;
            }

            // Reached only when both texts are equal, so either both are empty or neither is; a
            // whitespace-only pair such as "  " passes this check.
            if (newPassword.Text == string.Empty || newPassword2.Text == string.Empty)
            {
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder;
                    builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Passwords can not be empty");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please fill both fields");
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                        return;
                    });
                    builder.Show();
                });
                return;
            }


            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder;
                    builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                        return;
                    });
                    builder.Show();
                });
                return;
            }

            // With no email from the intent, nothing happens after validation and no message is
            // shown.
            if (userEmail != string.Empty)
            {
                // The overlay is dismissed in each outcome below: the null-session dialog, the
                // success dialog and the error dialog.
                AndroidHUD.AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);

                // Network and database work runs off the UI thread, so every dialog and overlay
                // change below is posted back with RunOnUiThread.
                Task.Factory.StartNew(() =>
                {
                    // Any exception thrown by the server calls or the database steps below lands
                    // in the catch, which shows the exception message.
                    try
                    {
                        //get session, user information from the cloud
                        var loginReturn = ServiceHandler.Instance.ResetPassword(userEmail, userToken, newPassword.Text.Trim(), 1.ToString(), UserDefaultsHelper.GetDeviceToken(), "2");

                        // A null reply or a reply without a session counts as failure, and no
                        // local state has been changed yet at this point.
                        if (loginReturn == null || loginReturn.Session == null)
                        {
                            RunOnUiThread(() =>
                            {
                                AlertDialog.Builder builder;
                                builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Reset password");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage("Unexpected result: Device code cannot identified.");
                                builder.SetCancelable(false);
                                builder.SetPositiveButton("OK", (ss, ee) =>
                                {
                                    return;
                                });
                                AndroidHUD.AndHUD.Shared.Dismiss();
                                builder.Show();
                            });
                            return;
                        }

                        // Only Email is read from this object, in the comparison with the stored
                        // user below.
                        var loginInformation = new GalriVel.Login()
                        {
                            Email = userEmail,
                            OtherTruth = newPassword.Text,
                            CallerApp = ((int)CallerApps.ObbeTec).ToString(),
                            AppAccessDeviceType = (byte)Device.DeviceAccessType.Android
                        };

                        //check whether the last user is the same as the current user
                        bool isLastUser = false;
                        // The current user is read before any database deletion, so a different
                        // email than the stored one leads to the wipe below.
                        var lastUser = DatabaseHelper.GetCurrentUser();
                        if (lastUser != null && lastUser.Email == loginInformation.Email)
                        {
                            GlobalBundle.isLastUser = true;
                            isLastUser = true;
                        }

                        //register user                        
                        GlobalBundle.session = loginReturn.Session;
                        GlobalBundle.loginReturn = loginReturn;
                        GlobalBundle.localUser = loginReturn.User;
                        GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                        GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();
                        // The email and the new password are saved to user defaults whether or not
                        // the database is recreated.
                        UserDefaultsHelper.SetUserEmail(userEmail);
                        UserDefaultsHelper.SetUserPassword(newPassword.Text);

                        // For a different user the database is deleted and recreated and the
                        // stored sync date is set to empty.
                        if (!isLastUser)
                        {
                            //delete old database and create new
                            DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
                            DatabaseHelper.CreateDatabase();
                            UserDefaultsHelper.SetServiceSyncDate(string.Empty);
                        }

                        //register user
                        DBDirtyFlags dirtyFlags = DatabaseHelper.GetDirtyFlags();
                        // Server goals are saved only when the local flags show no unsent goal
                        // edits, so local edits are not overwritten.
                        if (loginReturn.GoalSettings != null && !dirtyFlags.IsGoalDirty)
                        {
                            MeasurementsHelper.SaveGoals(loginReturn.GoalSettings);
                            GlobalBundle.goalSettings = loginReturn.GoalSettings;
                        }

                        // last user saved in database
                        var dbUser = Converter.ToDBContract(loginReturn.User);
                        // The stored user row is given the password from the field before it is
                        // upserted.
                        dbUser.Password = newPassword.Text;
                        DatabaseHelper.InsertOrUpdateUser(dbUser);

                        //save and insert user devices
                        var devices = loginReturn.User.Devices;
                        // Each device is converted and upserted; if Devices were null, Select
                        // would throw and the catch would show the message.
                        foreach (var device in devices.Select(Converter.ToDBContract))
                        {
                            DatabaseHelper.InsertOrUpdateDevice(device);
                        }

                        //get and delete/insert friends in database
                        var friends = ServiceHandler.Instance.GetFriends(loginReturn.Session.SessionId);
                        var dbFriends = friends.Select(friend => new DbFriend
                        {
                            UserId = friend.UserId,
                            ProfileName = friend.ProfileName,
                            UserPicThumbnail = friend.UserPicThumbnail,
                            About = friend.About,
                            Score = friend.Score,
                            RelationshipToUser = friend.RelationshipToUser
                        }).ToList();
                        // The stored friends are replaced with this list.
                        DatabaseHelper.DeleteAndInsertFriendsInDB(dbFriends);

                        //get and delete/insert notifications from the cloud
                        var notifications = loginReturn.Notifications;
                        // Delete then insert, so the stored notifications match this reply.
                        DatabaseHelper.DeleteNotifications();
                        List<DbNotification> dbNotifications = notifications.Select(Converter.ToDbNotification).ToList();
                        DatabaseHelper.InsertNotifications(dbNotifications);

                        //get and save teams of the user
                        try
                        {
                            // Teams have their own try with an empty catch: a failed fetch leaves
                            // the stored teams untouched and the sign-in continues.
                            List<MiniGroup> teams = ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
                            List<DbMiniGroup> dbTeams = teams.Select(Converter.ToDbContract).ToList();
                            DatabaseHelper.DeleteTeams();
                            DatabaseHelper.InsertTeams(dbTeams);
                        }
                        catch
                        {
                        }

                        //get notifications from the cloud if network is available
                        if (HelperMethods.IsNetworkConnectionOn(this, false))
                        {
                            // Queued on the thread pool and not awaited, so the steps below do not
                            // wait for it.
                            ThreadPool.QueueUserWorkItem(o => { UserDefaultsHelper.GetNotificationsFromServer(); });
                        }

                        UserDefaultsHelper.SetMeasurementSyncStatus("False");
                        UserDefaultsHelper.SetBatteryLevel("50");

                        // Relies on OnServiceConnected having run; if it has not, commSvcBinder is
                        // null, the call throws, and the catch shows an error although the local
                        // data is already saved. A null UserId is sent as 0.
                        commSvcBinder.Service.GetMeasurements(loginReturn.User.UserId.GetValueOrDefault(0),
                            loginReturn.Session.SessionId);

                        GoogleAnalyticsHelper.SendUserEmail(this, "Success", GlobalBundle.localUser.Email);

                        RunOnUiThread(() => { AndroidHUD.AndHUD.Shared.Dismiss(); });

                        // The intent is built here but started only from the dialog's OK handler.
                        var userActivity = new Intent(this, typeof(MainScreenActivity));
                        RunOnUiThread(() =>
                        {
                            AlertDialog.Builder builder;
                            builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Reset password");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage("Reset password successful!");
                            // Not cancelable, so OK is the only way out of this dialog, and OK
                            // finishes this screen and opens the main screen.
                            builder.SetCancelable(false);
                            builder.SetPositiveButton("OK", (ss, ee) =>
                            {
                                Finish();
                                StartActivity(userActivity);
                            });
                            AndroidHUD.AndHUD.Shared.Dismiss();
                            builder.Show();
                        });
                    }
                    catch (Exception ex)
                    {
                        //If error occured show a message
                        RunOnUiThread(() =>
                        {
                            AlertDialog.Builder builder;
                            builder = new AlertDialog.Builder(this);
                            builder.SetTitle("We have a problem");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            // The raw exception message is shown and also sent to analytics with
                            // the "Fail" label.
                            builder.SetMessage(ex.Message);
                            builder.SetPositiveButton("OK", (ss, ee) =>
                            {
                                return;
                            });
                            AndroidHUD.AndHUD.Shared.Dismiss();
                            builder.Show();
                            GoogleAnalyticsHelper.SendUserEmail(this, "Fail", ex.Message);
                        });

                    }


                });
            }
        }


        /// <summary>
        /// Handles the cancel button click event
        /// </summary>
        /// <param name="sender">Source</param>
        /// <param name="e">EventArgs</param>
        void OnCancelButtonClick(object sender, EventArgs e)
        {
            // The main activity is started without finishing this one, so this screen stays on the
            // back stack.
            var secondAct = new Intent(this, typeof(MainActivity));
            StartActivity(secondAct);
        }

        /// <summary>
        /// Tracks every change text in the newPassword2 entry.
        /// Activate the reset button if the passwords match.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // e.Text holds the second field's new text. The button is enabled only when both
            // trimmed texts are non-empty and equal; for example "abc" and "abc " enable it, while
            // "abc" and an empty field disable it.
            if ((newPassword.Text.Trim() == string.Empty || e.Text.ToString().Trim() == string.Empty) || (newPassword.Text.Trim() != e.Text.ToString().Trim()))
            {
                resetButton.Enabled = false;
            }
            else
            {
                resetButton.Enabled = true;
            }
        }


        // Receives the bind callbacks for the communication service and writes the binder and
        // isBound back into the owning activity.
        private class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private readonly ResetPasswordActivity activity;

            public CommunicationServiceConnection(ResetPasswordActivity activity)
            {
                this.activity = activity;
            }

            public void OnServiceConnected(ComponentName name, Android.OS.IBinder binder)
            {
                // A binder of any other type is ignored, which leaves isBound false and
                // commSvcBinder null.
                var svcBinder = binder as CommunicationServiceBinder;
                if (svcBinder == null)
                {
                    return;
                }

                activity.commSvcBinder = svcBinder;
                activity.isBound = true;
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Only isBound is cleared; commSvcBinder keeps its last reference.
                activity.isBound = false;
            }
        }
    }

}
