/*
 * Builds the form, fills it from GlobalBundle.localUser and waits for the user. Picking a picture
 * goes through the system chooser to OnActivityResult, and SetProfileBitmap keeps the full bitmap
 * in _bfinal and its JPEG bytes in profileImageBytes; the rotate buttons replace both. The save
 * menu item validates the form, copies the user with the edits and compares the copy with the
 * stored user. A background task then sends the picture before the profile, so the profile carries
 * the new picture's value. Only after the server accepts both is the local user replaced on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using GalriVel;
using DalveTia.Activities;

namespace DalveTia
{
    /// <summary>
    /// Shows the signed-in user's profile and saves the changes: the picture through SetPicture,
    /// the profile fields through UpdateProfile, then GlobalBundle.localUser and the local
    /// database, as CreateProfileDataActivity does after sign-up.
    /// </summary>
    [Activity(Label = "EditProfileActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditProfileActivity : BaseActivity
    {
        /// <summary>
        /// True while this screen is open; MainScreenActivity reads it when it pauses.
        /// </summary>
        public static bool isShowing;

        /// <summary>
        /// Tapping it opens the picture chooser; it only ever shows the rounded copy, never the
        /// bitmap that is uploaded.
        /// </summary>
        private ImageView profilePictureImage;

        private EditText usernameEditText, firstNameEditText, lastNameEditText, cityEditText, aboutEditText;
        private Spinner statesDropdown;

        private RadioButton maleRadioButton, femaleRadioButton;

        private Switch publicSwitch;

        private ImageView rotateLeftImage;

        private ImageView rotateRightImage;

        private CreateProfileDataActivity.SpinnerAdapter statesAdapter;

        /// <summary>
        /// Stays null until a new picture is chosen, so an unchanged picture is not uploaded.
        /// </summary>
        private byte[] profileImageBytes;

        /// <summary>
        /// The full-size picture last chosen or rotated. Each rotation starts from it, and
        /// SetProfileBitmap disposes it when it is replaced.
        /// </summary>
        private Bitmap _bfinal;

        public EditProfileActivity()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Set before the early return below, so it is true even when the missing-profile alert
            // closes the screen; OnDestroy clears it.
            isShowing = true;

            SetContentView(Resource.Layout.edit_profile);

            ActionBar.SetCustomView(Resource.Layout.ActionBarWithTextview);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom,
               ActionBarDisplayOptions.ShowCustom);
            // The home button has no branch of its own in OnOptionsItemSelected, so it falls into
            // the one that closes without saving.
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            FindViewById<TextView>(Resource.Id.actionBarTitleCustom).Text = "Edit Profile";

            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden | SoftInput.AdjustPan);

            // Must run before SetUserValues, which writes into the views InitializeComponents
            // looks up.
            InitializeEvents();

            // The Profile tab shows a loading overlay before starting this screen and leaves it
            // up; it is closed once the profile is on the screen.
            AndHUD.Shared.Dismiss();

            // With no user the form stays empty and the alert closes the screen on OK; the app
            // view is then not sent to analytics.
            if (GlobalBundle.localUser == null)
            {
                ShowAlert("Error", "Your profile is not loaded yet. Please try again!", true);
                return;
            }
            SetUserValues(GlobalBundle.localUser);

            GoogleAnalyticsHelper.SendAppView(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            isShowing = false;
            // The save task may still have the shared "Saving..." overlay up when the screen
            // closes; dismissing it here keeps it from outliving the screen.
            AndHUD.Shared.Dismiss();
        }

        private void InitializeComponents()
        {
            profilePictureImage = FindViewById<ImageView>(Resource.Id.editProfilePicture);
            usernameEditText = FindViewById<EditText>(Resource.Id.editProfileUsername);
            firstNameEditText = FindViewById<EditText>(Resource.Id.editProfileFirstName);
            lastNameEditText = FindViewById<EditText>(Resource.Id.editProfileLastName);
            cityEditText = FindViewById<EditText>(Resource.Id.editProfileCity);
            aboutEditText = FindViewById<EditText>(Resource.Id.editProfileAbout);
            maleRadioButton = FindViewById<RadioButton>(Resource.Id.editProfileMale);
            femaleRadioButton = FindViewById<RadioButton>(Resource.Id.editProfileFemale);
            publicSwitch = FindViewById<Switch>(Resource.Id.editProfilePublic);
            statesDropdown = FindViewById<Spinner>(Resource.Id.editProfileStates);
            // Works on a copy of stateList, and entry 0 is selected until SetUserValues finds the
            // user's state.
            statesAdapter = new CreateProfileDataActivity.SpinnerAdapter(this, new List<string>(UserDefaultsHelper.stateList), string.Empty);
            statesDropdown.Adapter = statesAdapter;
            statesDropdown.SetSelection(0);

            rotateLeftImage = FindViewById<ImageView>(Resource.Id.editProfileRotateLeft);
            rotateRightImage = FindViewById<ImageView>(Resource.Id.editProfileRotateRight);
            // Hidden until OnActivityResult gets a picture; before that _bfinal is null and the
            // rotate handlers do nothing.
            rotateLeftImage.Visibility = ViewStates.Invisible;
            rotateRightImage.Visibility = ViewStates.Invisible;
        }

        private void InitializeEvents()
        {
            InitializeComponents();
            profilePictureImage.Click += ProfilePictureButtonOnClickEvent;
            rotateLeftImage.Click += rotateLeftImage_Click;
            rotateRightImage.Click += rotateRightImage_Click;
        }

        /// <summary>
        /// Fills the form from the user; a state that is not in the list leaves the first entry
        /// selected.
        /// </summary>
        private void SetUserValues(User user)
        {
            usernameEditText.Text = user.ProfileName;
            firstNameEditText.Text = user.FirstName;
            lastNameEditText.Text = user.LastName;
            cityEditText.Text = user.City;
            aboutEditText.Text = user.About;
            // Gender true checks male and false checks female; any other value leaves both
            // unchecked, and CheckDataValid then asks for a gender.
            maleRadioButton.Checked = user.Gender == true;
            femaleRadioButton.Checked = user.Gender == false;
            publicSwitch.Checked = user.IsPublic == true;

            // IndexOf gives -1 for a missing state, which the test below skips. A state at index 3
            // selects entry 3; index 0 is already selected.
            int stateIndex = new List<string>(UserDefaultsHelper.stateList).IndexOf(user.State);
            if (stateIndex > 0)
            {
                statesDropdown.SetSelection(stateIndex);
            }

            HelperMethods.DisplayImage(user.UserPic, profilePictureImage, false);
        }

        void rotateRightImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                // SetProfileBitmap re-encodes profileImageBytes from the rotated bitmap. Rotating
                // back to the start still leaves bytes set, so the picture is uploaded on save.
                Bitmap rotated = BitmapHelper.rotate(_bfinal, 90);
                SetProfileBitmap(rotated);
            }
        }

        void rotateLeftImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                // Same as rotating right, turning the other way by 90 degrees.
                Bitmap rotated = BitmapHelper.rotate(_bfinal, -90);
                SetProfileBitmap(rotated);
            }
        }

        /// <summary>
        /// Init option menu save, cancel user
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.actions_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the save item saves; every other item closes the screen and drops the edits.
            if (item.ItemId == Resource.Id.menu_actions_save)
            {
                SaveButtonOnClickEvent();
            }
            else
            {
                this.Finish();
            }
            return true;
        }

        private void ProfilePictureButtonOnClickEvent(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);

            // OnActivityResult does not check this request code; it acts on the result code alone.
            StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A cancelled pick keeps the current picture and its bytes.
            if (resultCode == Android.App.Result.Ok)
            {
                Bitmap bitmap = Android.Provider.MediaStore.Images.Media.GetBitmap(ContentResolver, data.Data);
                SetProfileBitmap(bitmap);

                rotateLeftImage.Visibility = ViewStates.Visible;
                rotateRightImage.Visibility = ViewStates.Visible;
            }
        }

        private void SetProfileBitmap(Bitmap newImageBitmap)
        {
            if (_bfinal != null)
            {
                // The previous full-size bitmap is released so only one is held.
                _bfinal.Dispose();
            }
            _bfinal = newImageBitmap;

            using (var stream = new System.IO.MemoryStream())
            {
                // Re-encoded at each change, so the bytes always match the last picture or
                // rotation; these are the bytes SetPicture uploads.
                _bfinal.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
                profileImageBytes = stream.ToArray();
            }
            // The 150 by 150 rounded copy is only for display.
            Bitmap roundedImage = BitmapHelper.getRoundedShape(_bfinal, 150, 150);
            profilePictureImage.SetImageBitmap(roundedImage);
        }

        /// <summary>
        /// The same rules as sign-up: a username and both names are required, at most 50
        /// characters, and the names may not hold the special characters CheckValidName rejects.
        /// </summary>
        private bool CheckDataValid()
        {
            // The checks run in order and the first failure shows its alert. A username of only
            // spaces trims to empty and gets "Please enter username".
            if (usernameEditText.Text.Trim() == string.Empty)
            {
                ShowAlert("Empty field", "Please enter username");
                return false;
            }
            if (usernameEditText.Text.Trim().Length > 50)
            {
                ShowAlert("Invalid username", "Username cannot exceed 50 characters.");
                return false;
            }
            // Needed because SaveButtonOnClickEvent stores the male radio's state, so an unchecked
            // pair would save as female.
            if (!femaleRadioButton.Checked && !maleRadioButton.Checked)
            {
                ShowAlert("Empty field", "Please choose gender");
                return false;
            }
            if (firstNameEditText.Text.Trim() == string.Empty)
            {
                ShowAlert("Empty field", "Please enter first name");
                return false;
            }
            if (firstNameEditText.Text.Trim().Length > 50)
            {
                ShowAlert("Invalid first name", "First name cannot exceed 50 characters.");
                return false;
            }
            // The name is trimmed before CheckValidName sees it.
            if (!UserDefaultsHelper.CheckValidName(firstNameEditText.Text.Trim()))
            {
                ShowAlert("Invalid first name", "Your first name may not contain certain special characters such as $, %, \", @. Please retype your first name.");
                return false;
            }
            if (lastNameEditText.Text.Trim() == string.Empty)
            {
                ShowAlert("Empty field", "Please enter last name");
                return false;
            }
            if (lastNameEditText.Text.Trim().Length > 50)
            {
                ShowAlert("Invalid last name", "Last name cannot exceed 50 characters.");
                return false;
            }
            if (!UserDefaultsHelper.CheckValidName(lastNameEditText.Text.Trim()))
            {
                ShowAlert("Invalid last name", "Your last name may not contain certain special characters such as $, %, \", @. Please retype your last name.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works on a copy of localUser, so nothing changes locally until the server accepted the
        /// change. With no new picture and no changed field the screen just closes.
        /// </summary>
        private void SaveButtonOnClickEvent()
        {
            // A missing user or session returns with no message; only a failed validation shows
            // one, from CheckDataValid.
            if (GlobalBundle.localUser == null || GlobalBundle.session == null || !CheckDataValid())
            {
                return;
            }
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                // The edits stay on the form, so the user can save again once connected.
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle(Resource.String.AlertFailHeader);

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage(Resource.String.AlertLocationFailMessage);
                builder1.SetPositiveButton(Resource.String.AlertPositiveButton, delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return;
            }

            // Every edit goes into the clone; GlobalBundle.localUser stays untouched until the
            // server has accepted the change.
            User editedUser = GlobalBundle.localUser.Clone();
            editedUser.ProfileName = usernameEditText.Text.Trim();
            editedUser.FirstName = firstNameEditText.Text.Trim();
            editedUser.LastName = lastNameEditText.Text.Trim();
            editedUser.City = cityEditText.Text.Trim();
            editedUser.About = aboutEditText.Text.Trim();
            // The state is stored as the selected entry's text, trimmed.
            editedUser.State = statesDropdown.SelectedItem.ToString().Trim();
            // Validation ensured one radio is checked, so false here means female.
            editedUser.Gender = maleRadioButton.Checked;
            editedUser.IsPublic = publicSwitch.Checked;

            // IsEqualEditProfile parses the birth dates in the current culture and throws when it
            // cannot; the profile then counts as changed.
            bool isProfileChanged = true;
            try
            {
                isProfileChanged = !editedUser.IsEqualEditProfile(GlobalBundle.localUser);
            }
            catch (FormatException)
            {
            }
            // Copied into a local so the task uploads the bytes from the moment of saving, even if
            // another picture is picked meanwhile.
            byte[] pictureBytes = profileImageBytes;
            // With no field edited and no picture chosen, nothing is sent.
            if (!isProfileChanged && pictureBytes == null)
            {
                Finish();
                return;
            }

            // Every path out of the task below dismisses this overlay.
            AndHUD.Shared.Show(this, "Saving...", -1, MaskType.Clear);
            // Read on the UI thread before the task starts, so the whole save uses one session.
            string sessionId = GlobalBundle.session.SessionId;

            // Network calls run off the UI thread; anything touching views or local state is
            // posted back through RunOnUiThread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The picture goes first so that its returned value is in editedUser.UserPic.
                    // With only the picture changed, UpdateProfile is skipped, but the new value
                    // is still stored locally.
                    if (pictureBytes != null)
                    {
                        string picture = ServiceHandler.Instance.SetPicture(sessionId, pictureBytes);
                        // SetPicture does not raise ErrorHandeler; an expired session comes back as
                        // "403" and is handled like the other calls' expiry.
                        if (picture == "403")
                        {
                            RunOnUiThread(() =>
                            {
                                AndHUD.Shared.Dismiss();
                                handleTokenWasExpired();
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(picture))
                        {
                            // Thrown exceptions reach the catch below, which shows their message
                            // and leaves the screen open for another try.
                            throw new Exception("Your picture could not be saved. Please try again!");
                        }
                        editedUser.UserPic = picture;
                    }

                    if (isProfileChanged)
                    {
                        // 409, 403 and -1 are handled below; any other result counts as success.
                        int result = ServiceHandler.Instance.UpdateProfile(sessionId, editedUser);
                        // The username belongs to another account; nothing is stored locally and
                        // the form stays open.
                        if (result == 409)
                        {
                            RunOnUiThread(() =>
                            {
                                AndHUD.Shared.Dismiss();
                                var builder1 = new Android.App.AlertDialog.Builder(this);
                                builder1.SetTitle(Resource.String.CreateProfileDataErrorTitle);
                                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder1.SetMessage(Resource.String.UserNameTakenMessage);
                                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                                {
                                    return;
                                });
                                builder1.Show();
                            });
                            return;
                        }
                        // On 403 ErrorHandeler has already run, and BaseActivity relogs in or
                        // signs out.
                        if (result == 403)
                        {
                            RunOnUiThread(() => { AndHUD.Shared.Dismiss(); });
                            return;
                        }
                        if (result == -1)
                        {
                            throw new Exception("Your profile could not be saved. Please try again!");
                        }
                    }

                    // Runs only when every server call succeeded, so the local user and the
                    // database change together.
                    RunOnUiThread(() =>
                    {
                        GlobalBundle.localUser = editedUser;

                        // The stored password is kept: the profile copy may not carry one.
                        var dbUser = editedUser.ToDBContract();
                        DBUser currentDbUser = DatabaseHelper.GetCurrentUser();
                        if (currentDbUser != null)
                        {
                            dbUser.Password = currentDbUser.Password;
                        }
                        // Writes the profile into the local database that
                        // DatabaseHelper.GetCurrentUser reads.
                        DatabaseHelper.InsertOrUpdateUser(dbUser);

                        // Left set on GlobalBundle, so code that reads isProfileChanged sees the
                        // profile was edited.
                        GlobalBundle.isProfileChanged = true;

                        if (pictureBytes != null)
                        {
                            // Clears the cached picture, so the new one is loaded wherever it is
                            // shown next.
                            HelperMethods.DisplayImage(editedUser.UserPic, profilePictureImage, true);
                        }

                        AndHUD.Shared.Dismiss();
                        Toast.MakeText(this, "Your profile has been saved.", ToastLength.Long).Show();
                        Finish();
                    });
                }
                catch (Exception exception)
                {
                    // The local user and database are unchanged here, since they are replaced only
                    // on success.
                    RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss();
                        ShowAlert("Error", exception.Message);
                    });
                }
            });
        }

        /// <summary>
        /// Used by the validation alerts, which keep the screen open; OnCreate passes finishOnOk
        /// when there is no profile to edit.
        /// </summary>
        private void ShowAlert(string title, string message, bool finishOnOk = false)
        {
            Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

            builder1.SetTitle(title);

            builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            builder1.SetMessage(message);
            builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
            {
                // Only the missing-profile alert closes the screen on OK.
                if (finishOnOk)
                {
                    Finish();
                }
            });
            builder1.Show();
        }
    }
}
