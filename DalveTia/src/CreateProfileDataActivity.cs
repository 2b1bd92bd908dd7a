/*
 * Runs the create-profile screen, where a user sets a username, password, gender, name, city,
 * state and an optional picture, then registers with the service. OnCreate builds the views
 * through InitializeEvents, which calls InitializeComponents and then wires the picture and
 * rotation handlers. A picked image goes through SetProfileBitmap, which keeps the full bitmap and
 * its JPEG bytes and shows a rounded preview. Saving from the menu runs NextButtonOnClickEvent:
 * validation and the network check happen on the UI thread, and registration, local storage and
 * scale setup run in a background task that posts UI work back with RunOnUiThread. State is shared
 * through GlobalBundle, which must already hold newUser.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalriVel;
using DalveTia.Activities;
using DalveTia;
using System.Collections.Generic;
using Android.Util;
using AndroidHUD;
using System.Threading.Tasks;
using Android.Net;
using System.IO;
using Android.Graphics;
using System.Linq;

namespace DalveTia
{
    /// <summary>
    /// This page is used by user to set profile data
    /// </summary>
    [Activity(Label = "CreateProfileDataActivity", ScreenOrientation=ScreenOrientation.Landscape)]
    public class CreateProfileDataActivity : BaseActivity
    {

        /// <summary>
        /// Shows the rounded preview of the chosen picture, and tapping it opens the image chooser.
        /// </summary>
        private ImageView profilePictureButton;

        /// <summary>
        /// The email box is filled from GlobalBundle.newUser and made read-only in
        /// InitializeComponents, so the user cannot edit the email here.
        /// </summary>
        private EditText usernameEditText, emailEditBox, passwordEditBox, retypeEditBox, firstNameProfileDataEditText, lastNameProfileDataEditText, cityProfileDataEditText;
        private Spinner statesProfileDataDropdown;

        private RadioButton maleRadioButton, femaleRadioButton;

        /// <summary>
        /// Content URI of the last image returned by the chooser, set only when the chooser returns
        /// Ok.
        /// </summary>
        private Android.Net.Uri profilePicUri;
        /// <summary>
        /// JPEG bytes of the current full-size bitmap, rebuilt on every pick or rotation so the
        /// upload matches the preview; null until a picture is chosen, in which case no picture is
        /// sent.
        /// </summary>
        private byte[] profileImageBytes;

        /// <summary>
        /// Value of the "address" intent extra, null if the extra is absent; after registration it
        /// is stored under the last device's code and passed with each device saved locally.
        /// </summary>
        private string address;

        /// <summary>
        /// The rotate buttons stay invisible until OnActivityResult loads a picture, so they cannot
        /// be pressed while there is nothing to rotate.
        /// </summary>
        private ImageView rotateLeftImage;

        private ImageView rotateRightImage;

        /// <summary>
        /// Full-size bitmap owned by this activity; SetProfileBitmap disposes the previous one
        /// whenever it is replaced, so no other reference to it should be kept.
        /// </summary>
        private Bitmap _bfinal;

        public CreateProfileDataActivity()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Read before the layout is set so the value is ready for the registration task later.
            address = Intent.GetStringExtra("address");

            // Create your application here
            SetContentView(Resource.Layout.CreateProfileDataLayout);

            // The action bar uses a custom layout, and its title TextView is found through the
            // activity because the custom view becomes part of the window's view tree.
            ActionBar.SetCustomView(Resource.Layout.ActionBarWithTextview);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom,
               ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            FindViewById<TextView>(Resource.Id.actionBarTitleCustom).Text = "Create Profile";

            // Keeps the keyboard closed on entry and pans the window instead of resizing it when a
            // field gains focus.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden | SoftInput.AdjustPan);

            // Must run after SetContentView, because InitializeComponents looks up every view in
            // the inflated layout.
            InitializeEvents();

            GoogleAnalyticsHelper.SendAppView(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Reports the visible period of this screen to Google Analytics, paired with the stop
            // report in OnStop.
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        /// <summary>
        /// Adapter for the states spinner, holding a private copy of the state list whose first
        /// entry is swapped for default text.
        /// </summary>
        private SpinnerAdapter statesAdapter;

        /// <summary>
        /// Binds every view field and sets the initial state of the form; reading
        /// GlobalBundle.newUser.Email throws if newUser has not been set before this activity
        /// starts.
        /// </summary>
        private void InitializeComponents()
        {
            usernameEditText = FindViewById<EditText>(Resource.Id.usernameEditText);
            emailEditBox = FindViewById<EditText>(Resource.Id.createProfileDataEmail);
            passwordEditBox = FindViewById<EditText>(Resource.Id.createProfileDataPassword);
            retypeEditBox = FindViewById<EditText>(Resource.Id.createProfileDataRetype);
            maleRadioButton = FindViewById<RadioButton>(Resource.Id.createProfileDataMaleRadioButton);
            femaleRadioButton = FindViewById<RadioButton>(Resource.Id.createProfileDataFemaleRadioButton);
            profilePictureButton = FindViewById<ImageView>(Resource.Id.ImageViewProfilePicture);
            firstNameProfileDataEditText = FindViewById<EditText>(Resource.Id.firstNameProfileDataEditText);
            lastNameProfileDataEditText = FindViewById<EditText>(Resource.Id.lastNameProfileDataEditText);
            cityProfileDataEditText = FindViewById<EditText>(Resource.Id.cityProfileDataEditText);
            statesProfileDataDropdown = FindViewById<Spinner>(Resource.Id.statesProfileDataDropdown);
            // The list is copied with new List, so the first-entry swap in SpinnerAdapter changes
            // only this copy and not UserDefaultsHelper.stateList.
            statesAdapter = new SpinnerAdapter(this, new List<string> (UserDefaultsHelper.stateList), string.Empty);
            statesProfileDataDropdown.Adapter = statesAdapter;
            // Position 0 holds the adapter's default text (an empty string here) until the
            // dropdown is first opened.
            statesProfileDataDropdown.SetSelection(0);

            // Removing the key listener and disabling the box together stop both typing and focus
            // on the email.
            emailEditBox.KeyListener = null;
            emailEditBox.Enabled = false;
            emailEditBox.Text = GlobalBundle.newUser.Email;

            rotateLeftImage = FindViewById<ImageView>(Resource.Id.rotateLeftImage);
            rotateRightImage = FindViewById<ImageView>(Resource.Id.rotateRightImage);
            rotateLeftImage.Visibility = ViewStates.Invisible;
            rotateRightImage.Visibility = ViewStates.Invisible;
            // Sends the registering user's email to analytics each time the form is set up.
            GoogleAnalyticsHelper.SendUserRegisteredEmail(this, GlobalBundle.newUser.Email);

        }

        /// <summary>
        /// Calls InitializeComponents first, because the handlers below are attached to the fields
        /// it fills.
        /// </summary>
        private void InitializeEvents()
        {
            InitializeComponents();
            rotateLeftImage.Click += rotateLeftImage_Click;
            rotateRightImage.Click += rotateRightImage_Click;
            profilePictureButton.Click += ProfilePictureButtonOnClickEvent;
        }


        /// <summary>
        /// Each click turns the current bitmap a further 90 degrees, so two clicks give 180; the
        /// rotated bitmap replaces the old one through SetProfileBitmap, which also rebuilds the
        /// upload bytes.
        /// </summary>
        void rotateRightImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                Bitmap rotated = BitmapHelper.rotate(_bfinal, 90);
                SetProfileBitmap(rotated);
            }
        }

        /// <summary>
        /// Same as the right rotation with -90 degrees; one left click after one right click
        /// restores the original orientation.
        /// </summary>
        void rotateLeftImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                Bitmap rotated = BitmapHelper.rotate(_bfinal, -90);
                SetProfileBitmap(rotated);
            }
        }

        /// <summary>
        /// Init option menu save, cancel user
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Returning true makes the save and cancel actions from actions_menu appear in the
            // action bar.
            MenuInflater.Inflate(Resource.Menu.actions_menu, menu);
            return true;
        }

        /// <summary>
        /// Only the save item starts registration; any other item, including the home/up arrow
        /// enabled in OnCreate, closes the screen without saving.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_actions_save)
            {
                NextButtonOnClickEvent();
            }
            else
            {
                this.Finish();
            }
            return true;
        }

        

        /// <summary>
        /// A second check run from the background task just before the user data is filled in; it
        /// requires a username, both password fields with an exact, case-sensitive match, and a
        /// chosen gender, and returns false otherwise.
        /// </summary>
        private bool IsValidEntry()
        {
            if (usernameEditText.Text == string.Empty ||
                passwordEditBox.Text == string.Empty ||
                retypeEditBox.Text == string.Empty ||
                (retypeEditBox.Text != passwordEditBox.Text) ||
                (!maleRadioButton.Checked && !femaleRadioButton.Checked))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the system chooser for any image type; the result comes back to OnActivityResult.
        /// </summary>
        private void ProfilePictureButtonOnClickEvent(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);

            // Request code 0 is the only one this activity uses, and OnActivityResult does not
            // check it.
            StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
        }



        /// <summary>
        /// Any Ok result is treated as a picked image; a cancelled chooser leaves the current
        /// picture and the rotate buttons unchanged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Android.App.Result.Ok)
            {
                profilePicUri = data.Data;
                // Decodes the full image from the content resolver, then SetProfileBitmap takes
                // ownership of it.
                Bitmap bitmap = Android.Provider.MediaStore.Images.Media.GetBitmap(ContentResolver, profilePicUri);
                // Becomes the new full-size bitmap, and the rotate buttons are shown only after
                // this succeeds.
                SetProfileBitmap(bitmap);

                rotateLeftImage.Visibility = ViewStates.Visible;
                rotateRightImage.Visibility = ViewStates.Visible;

            }
        }

        /// <summary>
        /// Replaces the held bitmap, disposing the old one first, then refreshes both outputs: the
        /// JPEG bytes kept for upload and the rounded preview shown on the button.
        /// </summary>
        private void SetProfileBitmap(Bitmap newImageBitmap)
        {
            if (_bfinal != null)
            {
                _bfinal.Dispose();
            }
            _bfinal = newImageBitmap;

            using (var stream = new System.IO.MemoryStream())
            {
                // Quality 100 keeps the JPEG as close to the bitmap as the format allows; the
                // bytes are read out before the stream is disposed by the using block.
                _bfinal.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);
                profileImageBytes = stream.ToArray();
            }
            // The preview is a separate 150 by 150 rounded bitmap, while the upload uses the
            // full-size image.
            Bitmap roundedImage = BitmapHelper.getRoundedShape(_bfinal, 150, 150);
            profilePictureButton.SetImageBitmap(roundedImage);
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, showing one alert for
        /// it and returning false; the order is username, gender, password, retype, password match,
        /// first name, then last name. City and state are not checked.
        /// </summary>
        private bool CheckDataValid()
        {
            if (usernameEditText.Text == string.Empty)
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Empty field");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Please enter username");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            // The 50-character limit counts the raw text, spaces included, so 48 letters with two
            // leading spaces still passes at exactly 50.
            if (usernameEditText.Text.Length > 50)
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Invalid username");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Username cannot exceed 50 characters.");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            if(!femaleRadioButton.Checked && !maleRadioButton.Checked) {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Empty field");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Please choose gender");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            if (passwordEditBox.Text == string.Empty)
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Empty field");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Please enter password");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            if (retypeEditBox.Text == string.Empty)
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Empty field");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Please retype password");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            // Both passwords are trimmed and lowercased before comparing, so "Secret " and
            // "secret" count as a match here.
            if (!passwordEditBox.Text.Trim().ToLower().Equals(retypeEditBox.Text.Trim().ToLower()))
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Warning");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Your password do not match. Please try again!");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            if (firstNameProfileDataEditText.Text == string.Empty)
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Empty field");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Please enter first name");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            if (firstNameProfileDataEditText.Text.Length > 50)
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Invalid first name");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("First name cannot exceed 50 characters.");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            // CheckValidName gets the trimmed name, while the length check above uses the
            // untrimmed text.
            if (!UserDefaultsHelper.CheckValidName(firstNameProfileDataEditText.Text.Trim()))
            {

                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Invalid first name");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Your first name may not contain certain special characters such as $, %, \", @. Please retype your first name.");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            if (lastNameProfileDataEditText.Text == string.Empty)
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Empty field");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Please enter last name");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            if (lastNameProfileDataEditText.Text.Length > 50)
            {
                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Invalid last name");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Last name cannot exceed 50 characters.");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }

            if (!UserDefaultsHelper.CheckValidName(lastNameProfileDataEditText.Text.Trim()))
            {

                Android.App.AlertDialog.Builder builder1 = new Android.App.AlertDialog.Builder(this);

                builder1.SetTitle("Invalid last name");

                builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder1.SetMessage("Your last name may not contain certain special characters such as $, %, \", @. Please retype your last name.");
                builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                {
                    return;
                });
                builder1.Show();
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function set setting to scale
        /// </summary>
        public void SetSettingforScale()
        {
            // Finds the first scale among the logged-in user's devices and sends it setup data
            // built from the user's id, height, gender, age and latest weight. The body is posted
            // to the UI thread, so it needs GlobalBundle.loginReturn and localUser to be set
            // before this is called.
            RunOnUiThread(() =>
            {
                List<GalriVel.Device> devices = GlobalBundle.loginReturn.User.Devices;
                if (devices != null && devices.Count > 0)
                {
                    foreach (GalriVel.Device device in devices)
                    {
                        if (device != null && device.DeviceTypeId == (int)DBEnums.DeviceType.Scale)
                        {
                            GalriVel.User user = GlobalBundle.localUser;

                            // Age stays 1 when the date of birth is empty or cannot be parsed.
                            int age = 1;
                            if (!String.IsNullOrEmpty(user.DateOfBirth))
                            {

                                // TryParse sets dateTime to year 1 on failure, so the year check
                                // below passes only for a real parsed date.
                                var dateTime = new DateTime(1, 1, 1);
                                DateTime.TryParse(user.DateOfBirth, out dateTime);
                                if (dateTime.Year > 1)
                                {
                                    age = DateTime.Now.Year - dateTime.Year;
                                    // Subtracts a year if this year's birthday has not come yet;
                                    // for example, a year difference of 34 drops to 33 when the
                                    // birthday is still ahead.
                                    if (dateTime.Date.AddYears(age) > DateTime.Today)
                                        age--;
                                }
                            }

                            // Height in centimetres is truncated to an int, and a positive height
                            // stored in the local user record replaces it below.
                            int heightCm = (int)(user.HeightMetric.Value);
                            // Weight is scaled by 100 before truncation, so 72.5 kg becomes 7250;
                            // when the local weight for today gives 0, the login user's metric
                            // weight is used, scaled the same way.
                            int weightKg = (int)(DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value * 100);
                            if (weightKg == 0)
                            {
                                var weightKgDecimal = GlobalBundle.loginReturn.User.WeightMetric * 100;
                                weightKg = (int)(weightKgDecimal.Value);
                            }
                            DBUser dbUser = DatabaseHelper.GetCurrentUser();
                            if (dbUser != null)
                            {
                                if (dbUser.Height > 0)
                                {
                                    heightCm = (int)dbUser.Height;
                                }
                            }
                            // The two fixed 90 arguments and the false flag are passed as they are
                            // to CommonBusiness.GetDataToSetupScale.
                            byte[] dataToWrite = CommonBusiness.GetDataToSetupScale(user.UserId.Value, heightCm, user.Gender.Value, age, 90, 90, weightKg, false);
                            // The target device code is set on the shared Bluetooth manager before
                            // the write, and the loop breaks so only the first scale found is
                            // configured.
                            BluetoothHelper.GlobalBandBluetoothManager.DeviceId = device.DeviceCode;
                            BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale(dataToWrite);
                            break;
                        }
                    }
                }

            });
        }


        /// <summary>
        /// Registers the new user. It validates the form and checks the network on the UI thread,
        /// then in a background task it checks the username, fills GlobalBundle.newUser, calls the
        /// service, rebuilds the local database, uploads the picture and opens
        /// RegistrationDoneActivity. Any exception in the task ends in one error alert that shows
        /// its message.
        /// </summary>
        private void NextButtonOnClickEvent()
        {
            if (!CheckDataValid())
            {
                return;
            }
            // Without a network connection, registration stops here before the loading overlay is
            // shown.
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {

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
            // The overlay stays up during the background task, and every exit path of the task
            // dismisses it.
            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            // The username is read on the UI thread so the background task uses the value captured
            // at the moment of the tap.
            var username = usernameEditText.Text;
            // The token is cleared first so a stale one is never sent; it is set again only when a
            // non-empty token is stored.
            GlobalBundle.newUser.AppAccessDeviceToken = null;
            var tokenId = UserDefaultsHelper.GetDeviceToken();
            if (tokenId != string.Empty)
            {
                GlobalBundle.newUser.AppAccessDeviceToken = tokenId;
            }
            GlobalBundle.newUser.AppAccessDeviceType = (byte)Device.DeviceAccessType.Android;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A taken username shows an alert and ends the task before any user data is
                    // changed.
                    var isUsernameTaken = ServiceHandler.Instance.IsUsernameTaken(username, CallerApps.ObbeTec);
                    if (isUsernameTaken)
                    {
                        RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss();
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

                    LoginReturn loginReturn;
                    // The exception thrown here is caught by the outer handler, which shows its
                    // message in an alert.
                    if (!IsValidEntry())
                    {
                        AndHUD.Shared.Dismiss();
                        throw new Exception("Plase enter valid data!");
                    }

                    if (GlobalBundle.newUser.WeightImperial.HasValue)
                    {
                        // The imperial weight is saved with format "#.#", which keeps at most one
                        // decimal place, for example 150.0 becomes "150" and 150.46 becomes
                        // "150.5".
                        float weight = (float)GlobalBundle.newUser.WeightImperial.Value;
                        UserDefaultsHelper.SetInitialWeight(weight.ToString("#.#"));
                    }


                    GlobalBundle.newUser.Password = passwordEditBox.Text;
                    GlobalBundle.newUser.ProfileName = usernameEditText.Text;
                    // Gender true means the male button is checked; the earlier checks ensure that
                    // one of the two buttons is checked.
                    GlobalBundle.newUser.Gender = maleRadioButton.Checked ? true : false;
                    GlobalBundle.newUser.UserTypeId = GalriVel.Global.User;
                    GlobalBundle.newUser.FirstName = firstNameProfileDataEditText.Text.Trim();
                    GlobalBundle.newUser.LastName = lastNameProfileDataEditText.Text.Trim();
                    GlobalBundle.newUser.City = cityProfileDataEditText.Text.Trim();
                    // The spinner text is saved as displayed, which is the restored first state
                    // once the dropdown has been opened, or the default text if it never was.
                    GlobalBundle.newUser.State = statesProfileDataDropdown.SelectedItem.ToString().Trim();

                    // Keeps the picture bytes in GlobalBundle for the upload after registration;
                    // with no picture chosen, any earlier value in userImageTemp is left as it is.
                    if (profileImageBytes != null)
                    {
                        GlobalBundle.userImageTemp = profileImageBytes;
                    }
                    try
                    {
                        // Any exception from here to the end of the device loop, including the
                        // null-result one, is caught below and replaced by one generic
                        // registration-failed message.
                        loginReturn = ServiceHandler.Instance.RegisterUserDevice(GlobalBundle.newUser, CallerApps.ObbeTec);
                        if (loginReturn == null)
                        {
                            AndHUD.Shared.Dismiss();
                            throw new Exception("Service error, please check the data again!");
                        }
                        // Existing local devices are removed before the returned ones are
                        // inserted, so the local list matches the server response.
                        DatabaseHelper.DeleteAllDevices();
                        if (loginReturn.User != null && loginReturn.User.Devices != null)
                        {
                            var devices = loginReturn.User.Devices;
                            var dbDevices = devices.Select(Converter.ToDBContract);
                            foreach (var device in dbDevices)
                            {
                                DatabaseHelper.InsertOrUpdateDevice(device);
                            }
                            // The last returned device's code becomes the key under which the
                            // address value is stored.
                            var previousDevice = devices.Last();
                            UserDefaultsHelper.SetStringForKey(previousDevice.DeviceCode,address);
                        }
                    }
                    catch (Exception)
                    {
                        AndHUD.Shared.Dismiss();
                        throw new Exception("User registration failed. Please check internet connection and try again!");
                    }

                    // These globals are filled before the UI work below and before
                    // SetSettingforScale, which both read them.
                    GlobalBundle.loginReturn = loginReturn;
                    GlobalBundle.session = loginReturn.Session;
                    GlobalBundle.localUser = loginReturn.User;
                    // The returned user does not carry the password, so the one typed here is
                    // copied onto it.
                    GlobalBundle.localUser.Password = GlobalBundle.newUser.Password;
                    GlobalBundle.goalSettings = loginReturn.GoalSettings;

                    if (GlobalBundle.IsGetWeightAuto)
                    {
                        Console.WriteLine("true");
                        HelperMethods.SaveAutoWeightScaleToServer();
                    }
                    else
                    {
                        Console.WriteLine("false");
                    }


                    // A failed picture upload is only logged, so registration still succeeds and
                    // the user's picture id stays empty.
                    string imageGuid = string.Empty;

                    if (GlobalBundle.userImageTemp != null)
                    {
                        try
                        {
                            imageGuid = ServiceHandler.Instance.SetPicture(GlobalBundle.session.SessionId,
                                GlobalBundle.userImageTemp);
                        }
                        catch (Exception pictureException)
                        {
                            Console.WriteLine(pictureException.ToString());
                        }
                    }

                    // Saves the credentials, then deletes and recreates the local database and
                    // resets stored defaults before inserting the new user and devices; the user
                    // and devices must be inserted after the reset so the reset does not remove
                    // them.
                    RunOnUiThread(() =>
                    {
                        UserDefaultsHelper.SetUserEmail(GlobalBundle.newUser.Email);
                        UserDefaultsHelper.SetUserPassword(GlobalBundle.newUser.Password);
						UserDefaultsHelper.SetIsDailyHydrationNotification("true");
                        GlobalBundle.localUser = loginReturn.User;
                        GlobalBundle.localUser.UserPic = imageGuid;
                        DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
                        DatabaseHelper.CreateDatabase();

                        UserDefaultsHelper.ResetAllDefaults();

                        var dbUser = loginReturn.User.ToDBContract();
                        dbUser.Password = GlobalBundle.newUser.Password;
                        DatabaseHelper.InsertOrUpdateUser(dbUser);

                        var devices = loginReturn.User.Devices;
                        foreach (var device in devices ?? new List<GalriVel.Device>())
                        {
                            var dbDevice = Converter.ToDBContract(device);
                            DatabaseHelper.InsertOrUpdateDevice(dbDevice,address);
                        }
                    });

                    // Posted after the database work, so it runs after that work on the UI thread,
                    // replacing the overlay and starting the completion screen.
                    RunOnUiThread(() =>
                    {
                        try
                        {
                            AndHUD.Shared.Dismiss();
                            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
                            StartActivity(typeof (RegistrationDoneActivity));
                            AndHUD.Shared.Dismiss();
                        }
                        catch (Exception e)
                        {
                            AndHUD.Shared.Dismiss();
                            var builder1 = new Android.App.AlertDialog.Builder(this);

                            builder1.SetTitle(Resource.String.CreateProfileDataErrorTitle);

                            builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder1.SetMessage(e.Message);
                            builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                            {
                                return;
                            });
                            builder1.Show();
                        }

                    });

                    // Posts its own work to the UI thread after the two blocks above, so the scale
                    // is set up only after the local user record exists.
                    SetSettingforScale();
                }
                catch (Exception exception)
                {
                    // Every failure in the task ends here, including the validation and
                    // registration messages thrown above, and the exception's message is shown to
                    // the user.
                    RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss();
                        var builder1 = new Android.App.AlertDialog.Builder(this);

                        builder1.SetTitle(Resource.String.CreateProfileDataErrorTitle);

                        builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder1.SetMessage(exception.Message);
                        builder1.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
                        {
                            return;
                        });
                        builder1.Show();
                    });
                    
                }
            });


        }
        /// <summary>
        /// This class used to override arf spinner with custom layout
        /// </summary>
        public class SpinnerAdapter : BaseAdapter<string>
        {
            /// <summary>
            /// Working list of items. Position 0 holds the default text until the dropdown first
            /// opens, and the real first item is kept in firstElement.
            /// </summary>
            private List<string> listItem;
            Activity context;
            string firstElement;
            bool isFirstTime;
            /// <summary>
            /// Takes ownership of the passed list and changes its first entry in place, so the list
            /// must contain at least one item or listItem[0] throws.
            /// </summary>
            public SpinnerAdapter(Activity ctx, List<string> objects, string defaultText)
            {
                listItem = objects;
                context = ctx;
                isFirstTime = true;
                SetDefaultText(defaultText);
            }

            /// <summary>
            /// Stores the current first item and shows defaultText in its place; calling it a
            /// second time before the dropdown opens would store the default text as the first
            /// item.
            /// </summary>
            public void SetDefaultText(string defaultText)
            {
                firstElement = listItem[0];
                listItem[0] = defaultText;
            }
            /// <summary>
            /// Get drop down view 
            /// first time it restores the first element
            /// </summary>
            /// <param name="position"></param>
            /// <param name="convertView"></param>
            /// <param name="parent"></param>
            /// <returns></returns>
            public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            {
                // The first dropdown request puts the saved first item back, so the open list
                // shows all real entries; later requests skip this.
                if (isFirstTime)
                {
                    listItem[0] = firstElement;
                    isFirstTime = false;
                }
                return GetCustomView(position, convertView, parent);
            }
            /// <summary>
            /// Shared by the closed and dropdown views: reuses convertView when given, otherwise
            /// inflates spinner_item, and sets its text to the item at position.
            /// </summary>
            public View GetCustomView(int position, View convertView, ViewGroup parent)
            {
                string itemTitle = listItem[position];
                View view = convertView;


                if (view == null)
                    view = context.LayoutInflater.Inflate(Resource.Layout.spinner_item, null);

                var itemTextView = view.FindViewById<TextView>(Resource.Id.spinner_item);
                itemTextView.Text = itemTitle;
                return view;
            }
            /// <summary>
            /// Item ids are the positions themselves, so the same position always gives the same
            /// id.
            /// </summary>
            public override long GetItemId(int position)
            {
                return position;
            }
            /// <summary>
            /// Returns the current entry at position, which is the default text for position 0
            /// until the dropdown first opens.
            /// </summary>
            public override string this[int position]
            {
                get { return listItem[position]; }
            }
            /// <summary>
            /// The count is the full list size in both phases, since the default text replaces the
            /// first entry and is not an extra item.
            /// </summary>
            public override int Count
            {
                get { return listItem.Count; }
            }

            /// <summary>
            /// Get view
            /// </summary>
            /// <param name="position"></param>
            /// <param name="convertView"></param>
            /// <param name="parent"></param>
            /// <returns></returns>

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Notifies observers of a data change on every closed-view request, so the spinner
                // can show the first entry restored by GetDropDownView.
                this.NotifyDataSetChanged();
                return GetCustomView(position, convertView, parent);
            }
        }
    }
}
