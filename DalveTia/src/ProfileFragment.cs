/*
 * Shows the signed-in user's profile and sends taps on its rows and buttons to the goal,
 * profile-edit and settings screens, to logout, or to an external page. OnCreateView inflates the
 * layout and calls InitializeEvents, which first runs InitializeComponents to find the views and
 * fill them from GlobalBundle.localUser, then attaches the click handlers. When there is a session
 * but no cached user, the user is fetched in the background and the views are filled again on the
 * UI thread. OnResume fills them again only when GlobalBundle.isProfileChanged is set. Logout
 * clears the shared GlobalBundle state.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;
using GalriVel;
using AndroidHUD;
using System.Threading.Tasks;
using DalveTia.Views;

namespace DalveTia
{
    /// <summary>
    /// Profile tab: shows the user's details and opens goals, profile editing, settings, logout and
    /// the privacy policy.
    /// </summary>
    public class ProfileFragment : Fragment
    {
        /// <summary>
        /// Each InitializeComponents call looks these view fields up again from rootView, so they
        /// point into the layout inflated last.
        /// </summary>
        ImageView userPictureImageView;
        Button goalSettingsButton;
        Button editProfileButton;
        Button settingsButton;
        Button logoutButton;

        TextView UserFullName;
        TextView UserLocation;
        TextView UserPrivacy;
        TextView versionNumberInProfile;
        ImageView UserPrivacyImage;
        TextView UserAbout;
        LinearLayout userDescLayout;
        RelativeLayout editProfileLayout;
        RelativeLayout editGoalsLayout;
        RelativeLayout settingsLayout;

        Button privacyPolicyButton;

        byte[] profileImageBytes = null;

        /// <summary>
        /// The layout's own privacy label and icon, recorded once so a non-public user can get them
        /// back after an earlier fill set them to "Public".
        /// </summary>
        string defaultPrivacyText;
        Android.Graphics.Drawables.Drawable defaultPrivacyImage;

        /// <summary>
        /// Kept so InitializeComponents can find views after OnCreateView has returned, including
        /// the refill posted by the background user fetch.
        /// </summary>
        View rootView;

        public ProfileFragment()
        {
        }

        /// <summary>
        /// The user fetch starts before the layout is inflated. This method runs on the UI thread,
        /// so the posted refill cannot run until it returns, and by then rootView is set.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (GlobalBundle.localUser == null && GlobalBundle.session != null)
            {
                // Fetches the user in the background; the views built below may still see no user,
                // so the result is stored and the views are filled again on the UI thread.
                var activity = Activity;
                // The activity is taken from the Activity property before the task starts, so the
                // background code does not read that property itself.
                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Runs on the worker thread, so a slow reply does not hold up the UI
                            // thread.
                            User user = ServiceHandler.Instance.GetUser(GlobalBundle.session.SessionId);
                            activity.RunOnUiThread(() =>
                                {
                                    // Stored on the UI thread, so InitializeComponents reads the
                                    // new user in the same callback.
                                    GlobalBundle.localUser = user;
                                    // This check guards the refill if the callback runs when no
                                    // layout has been inflated.
                                    if (rootView != null)
                                    {
                                        InitializeComponents();
                                    }
                                });
                        }
                        catch (Exception ex)
                        {
                            // A failed fetch leaves localUser null, and the profile fields stay at
                            // their layout defaults.
                            System.Console.WriteLine("ProfileFragment OnCreateView GetUser failed ");
                        }
                    });


            }

            // Inflated after the fetch starts, and InitializeEvents below fills the views from
            // whatever user is cached at this moment.
            rootView = inflater.Inflate(Resource.Layout.ProfileScreen, container, false);

            InitializeEvents();

            return rootView;
        }

        private void InitializeComponents()
        {
            goalSettingsButton = (Button)rootView.FindViewById(Resource.Id.goalSettingsBtn);
            editProfileButton = (Button)rootView.FindViewById(Resource.Id.EditProfileButton);
            settingsButton = (Button)rootView.FindViewById(Resource.Id.settingsButton);
            logoutButton = (Button)rootView.FindViewById(Resource.Id.logoutButton);
            UserFullName = rootView.FindViewById<TextView>(Resource.Id.UserFullName);
            UserLocation = rootView.FindViewById<TextView>(Resource.Id.UserLocation);
            UserPrivacy = rootView.FindViewById<TextView>(Resource.Id.UserPrivacy);
            UserPrivacyImage = rootView.FindViewById<ImageView>(Resource.Id.UserPrivacyImage);
            // Only the first call records the defaults. A later call could find the views already
            // showing "Public" and would record those values instead.
            if (defaultPrivacyText == null)
            {
                defaultPrivacyText = UserPrivacy.Text;
                defaultPrivacyImage = UserPrivacyImage.Drawable;
            }
            UserAbout = rootView.FindViewById<TextView>(Resource.Id.UserAbout);
            userPictureImageView = rootView.FindViewById<ImageView>(Resource.Id.imageViewUserPicture);
            userDescLayout = rootView.FindViewById<LinearLayout>(Resource.Id.UserDescriptionLayout);
            editProfileLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.editProfileLayout);
            editGoalsLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.editGoalsLayout);
            settingsLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.settingsLayout);
            privacyPolicyButton = rootView.FindViewById<Button>(Resource.Id.privacyPolicyButton);


            versionNumberInProfile = rootView.FindViewById<TextView>(Resource.Id.versionNumberInProfile);

            // The version text is set whether or not a user is loaded.
            versionNumberInProfile.Text = UserDefaultsHelper.GetVersionNumber();


            // With no user, every profile view keeps its layout text or whatever an earlier fill
            // set.
            if (GlobalBundle.localUser != null)
            {
                UserFullName.Text = GlobalBundle.localUser.ProfileName;

                // A location is shown only when both city and state are set; otherwise it reads
                // "Not set".
                if ((GlobalBundle.localUser.City != String.Empty) && (GlobalBundle.localUser.State != String.Empty) && (GlobalBundle.localUser.City != null) && (GlobalBundle.localUser.State != null))
                {
                    // For example, city "Springfield" and state "IL" gives "Springfield, IL".
                    UserLocation.Text = GlobalBundle.localUser.City + ", " + GlobalBundle.localUser.State;
                }
                else
                {
                    UserLocation.Text = "Not set";
                }

                // A null or empty About hides the whole description block, so no empty section is
                // left on screen.
                if ((GlobalBundle.localUser.About == null) || (GlobalBundle.localUser.About == string.Empty))
                {
                    userDescLayout.Visibility = ViewStates.Gone;
                }
                else
                {
                    userDescLayout.Visibility = ViewStates.Visible;
                    UserAbout.Text = GlobalBundle.localUser.About;
                }

                HelperMethods.DisplayImage(GlobalBundle.localUser.UserPic, userPictureImageView, false);
                
                // Only a public flag changes the label; false or null shows the layout defaults.
                if (GlobalBundle.localUser.IsPublic != null && GlobalBundle.localUser.IsPublic.Value == true)
                {
                    UserPrivacy.Text = "Public";
                    UserPrivacyImage.SetImageResource(Resource.Drawable.status_public);
                }
                else
                {
                    // Restores the recorded defaults, because the same views may still show
                    // "Public" from an earlier fill for a public user.
                    UserPrivacy.Text = defaultPrivacyText;
                    UserPrivacyImage.SetImageDrawable(defaultPrivacyImage);
                }


            }

        }

        public override void OnResume()
        {
            base.OnResume();

            // Views are re-read only after another screen marks the profile changed, and the flag
            // is cleared so later resumes skip the work.
            if (GlobalBundle.isProfileChanged)
            {
                InitializeComponents();

                // Cleared after the refill, so the next resume without a change skips it.
                GlobalBundle.isProfileChanged = false;
            }


        }

        private void InitializeEvents()
        {
            // Views must be found first, because the handlers below are attached to them.
            InitializeComponents();

            // The row and its button share one handler, so tapping either opens the same screen.
            editGoalsLayout.Click += GoalSettingsButtonOnClickEvent;
            // The row and its button share one handler here, as do the edit-profile and settings
            // pairs below.
            goalSettingsButton.Click += GoalSettingsButtonOnClickEvent;

            editProfileLayout.Click += EditProfileButtonOnClickEvent;
            editProfileButton.Click += EditProfileButtonOnClickEvent;

            settingsLayout.Click += SettingsButtonOnClickEvent;
            settingsButton.Click += SettingsButtonOnClickEvent;

            logoutButton.Click += LogoutButtonOnClickEvent;
            privacyPolicyButton.Click += OnPrivacyPolicyLinkClick;
        }

        /// <summary>
        /// Opens goal settings directly, without the loading overlay that the edit-profile and
        /// settings paths show first.
        /// </summary>
        private void GoalSettingsButtonOnClickEvent(object sender, System.EventArgs e)
        {
            Intent goalSettingsActivity = new Intent(Activity, typeof(GoalSettingsActivity));
            this.StartActivity(goalSettingsActivity);
            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "GoalSettingsButtonOnClickEvent");
        }

        private void EditProfileButtonOnClickEvent(object sender, System.EventArgs e)
        {
           
            // The loading overlay is not dismissed here and stays until something else closes it.
            AndHUD.Shared.Show(this.Activity, "Loading...", -1, MaskType.Clear);

               
            Intent editProfileActivity = new Intent(Activity, typeof(EditProfileActivity));
            this.StartActivity(editProfileActivity);
            // Set after StartActivity, so the flag is true once the edit screen has been launched.
            EditProfileActivity.isShowing = true;


            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "EditProfileButtonOnClickEvent");

        }

        /// <summary>
        /// Works like the edit-profile path: the overlay goes up before the screen starts, and this
        /// handler does not dismiss it.
        /// </summary>
        private void SettingsButtonOnClickEvent(object sender, System.EventArgs e)
        {
            
            AndHUD.Shared.Show(this.Activity, "Loading...", -1, MaskType.Clear);

                
            Intent settingsActivity = new Intent(Activity, typeof(SettingsActivity));
            this.StartActivity(settingsActivity);
            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "SettingsButtonOnClickEvent");
        }

        private void LogoutButtonOnClickEvent(object sender, System.EventArgs e)
        {
            
            // Clears the session, user and saved credentials before returning to the start screen,
            // so nothing logs the user back in automatically.
            GlobalBundle.session = null;
            // The device type goes back to None, and the new-user and cached-user objects are
            // dropped along with the session.
            GlobalBundle.deviceType = DBEnums.DeviceType.None;
            GlobalBundle.newUser = null;
            GlobalBundle.localUser = null;
            // -1 makes the dashboard reset to the current week on the next login.
            GlobalBundle.datePickerCurrentPosition = -1;

            // Empty strings overwrite the saved email and password, so the start screen finds no
            // stored credentials.
            UserDefaultsHelper.SetUserEmail(string.Empty);
            UserDefaultsHelper.SetUserPassword(string.Empty);

            // The Bluetooth restart counter for registered users is reset to 0 for the next login.
            UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(0);


            Intent logoutActivity = new Intent(this.Activity, typeof(DalveTia.MainActivity));
            // Reuses an existing start screen instead of stacking a new one on top.
            logoutActivity.SetFlags(ActivityFlags.ReorderToFront);
            // The start screen is launched before this activity finishes, so there is something to
            // return to.
            this.StartActivity(logoutActivity);
            // Sent while the fragment is still attached, because the next line finishes the
            // activity that this call needs.
            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "LogoutButtonOnClickEvent");

            // Finishing the host activity removes the logged-in tabs from the back stack.
            Activity.Finish(); //finish MainScreenActivity

        }

        /// <summary>
        /// Opens the device manager screen with a plain intent and records the tap, like the
        /// goal-settings handler.
        /// </summary>
        private void DeviceManagerButtonOnClickEvent(object sender, System.EventArgs e)
        {
            Intent deviceManagerActivity = new Intent(Activity, typeof(DalveTia.Activities.DeviceManagerActivity));
            this.StartActivity(deviceManagerActivity);
            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "DeviceManagerButtonOnClickEvent");
        }

        /// <summary>
        /// Checks for a network connection first. Without one it shows only the alert and never
        /// tries the link.
        /// </summary>
        void OnSupportLinkClick(object sender, EventArgs e)
        {
            // Without a connection the link cannot load, so only the alert is shown.
            if (HelperMethods.IsNetworkConnectionOn(Activity, false) == false)
            {
                // The alert is built through RunOnUiThread, so the same code works whatever thread
                // it is reached from.
                this.Activity.RunOnUiThread(() => 
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);

                        builder.SetTitle("No Internet connection");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Please check your connection and try again");
                        // The OK handler is empty, so pressing it just closes the dialog.
                        builder.SetPositiveButton("OK", delegate
                            {
                            });
                        builder.Show();
                    });

                return;
            }

            // The link comes from a shared constant and opens with a view intent, so the system
            // picks the app that handles it.
            try
            {
                var uri = Android.Net.Uri.Parse(Global.ObbeTecSupportLink);
                var intent = new Intent(Intent.ActionView, uri);
                // StartActivity throws when no app can handle the link, and that is caught below.
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                // The exception is written to the console before the alert, and the alert names
                // the link that failed.
                System.Console.WriteLine(ex.ToString());

                this.Activity.RunOnUiThread(() => 
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);

                        builder.SetTitle("Can not open url");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
                        builder.SetPositiveButton("OK", delegate
                            {
                            });
                        builder.Show();
                    });


            }
        }


        /// <summary>
        /// Same flow as the support link (connection check, view intent, alert on failure), but it
        /// opens the fixed privacy page and does not log the exception.
        /// </summary>
        void OnPrivacyPolicyLinkClick(object sender, EventArgs e)
        {
            if (HelperMethods.IsNetworkConnectionOn(Activity, false) == false)
            {
                this.Activity.RunOnUiThread(() => 
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);

                        builder.SetTitle("No Internet connection");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Please check your connection and try again");
                        builder.SetPositiveButton("OK", delegate
                            {
                            });
                        builder.Show();
                    });

                return;
            }

            try
            {
                // The parsed address is handed to whatever app handles view intents for it.
                var uri = Android.Net.Uri.Parse("http://app.example/privacy-policy.html");
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch (Exception)
            {
                // Shown when StartActivity throws, for example when no installed app can open the
                // page.
                this.Activity.RunOnUiThread(() => 
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);

                        builder.SetTitle("Can not open url");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Can not open url http://app.example/privacy-policy.html");
                        builder.SetPositiveButton("OK", delegate
                            {
                            });
                        builder.Show();
                    });


            }
        }



    }
}
