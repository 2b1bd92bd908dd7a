/*
 * Provides a portrait screen where a member names a new team, sets its privacy, approval and
 * message-board switches, picks and rotates a profile picture, and opens a goals screen. Pressing
 * done checks the name and the network on the UI thread. A background task then registers the team
 * with the service, uploads the picture bytes, registers each goal from the shared GlobalBundle
 * list, and stores a local copy of the team. The picture path runs from the chooser result through
 * SetProfileBitmap, which keeps the current bitmap and its JPEG bytes in fields that the rotate
 * buttons and the upload both read. Cancelling, or a completed save, clears the shared goal lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Analytics;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Provider;
using Android.Views;
using AndroidHUD;
using Pivotal.Core.Droid;
using GalriVel;
using DalveTia.Activities;
using Thread = System.Threading.Thread;

namespace DalveTia
{
    /// <summary>
    /// Keeps the chosen picture in two forms: the Bitmap in _bfinal for rotation and display, and
    /// the JPEG bytes in profileImageBytes for upload. SetProfileBitmap keeps the two in step.
    /// </summary>
    [Activity(Label = "CreateTeamActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class CreateTeamActivity : BaseActivity
    {

        /// <summary>
        /// Request code passed to StartActivityForResult in ProfileImageOnClick; OnActivityResult
        /// acts only on results that carry it.
        /// </summary>
        public static readonly int PickImageId = 1000;
        /// <summary>
        /// JPEG encoding of the current picture. It stays null until a picture is picked, and
        /// OnDoneClick uploads only when it is non-null.
        /// </summary>
        private byte[] profileImageBytes;
        private ImageView profileImage;
        private EditText teamName;
        private ImageView rotateLeftImage;
        private ImageView rotateRightImage;
        /// <summary>
        /// Current full-size picture and the source for both rotations; SetProfileBitmap disposes
        /// the previous one when it replaces it.
        /// </summary>
        private Bitmap _bfinal;

        /// <summary>
        /// Inflates the layout and swaps the action bar for a custom view with cancel and done
        /// buttons. teamName is looked up here because OnDoneClick reads it on every done tap.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.create_team_layout);
            ActionBar.SetCustomView(Resource.Layout.action_bar_done);
            // The mask covers custom, title and home but only custom is set, so title and home are
            // turned off while the custom bar is shown.
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowTitle | ActionBarDisplayOptions.ShowHome);
            FindViewById<TextView>(Resource.Id.actionBarTitle).Text = "Create Team";
            teamName = FindViewById<EditText>(Resource.Id.teamNameEditText);
            SetVariablesAndEvents();
            GoogleAnalyticsHelper.SendAppView(this);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Start activity in Google Analytics.
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Stop activity in Google Analytics.
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        /// <summary>
        /// Keeps the inherited isVisible flag true only between resume and pause.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            isVisible = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            isVisible = false;
        }

        /// <summary>
        /// Looks up views and attaches handlers; both goal layouts open the same goals screen. The
        /// rotate buttons start hidden, and OnActivityResult shows them once a picture exists,
        /// since they do nothing while _bfinal is null.
        /// </summary>
        private void SetVariablesAndEvents()
        {
            profileImage = FindViewById<ImageView>(Resource.Id.groupProfileImgView);
            profileImage.Click += ProfileImageOnClick;
            // Shows the device's current local date in year-month-day form with zero padding.
            FindViewById<TextView>(Resource.Id.teamCreatedDateTextView).Text = "Created on " + DateTime.Now.ToString("yyyy-MM-dd");

            FindViewById<Button>(Resource.Id.actionBarBtnCancel).Click += OnCancelClick;
            FindViewById<ImageView>(Resource.Id.actionBarBtnDone).Click += OnDoneClick;
            FindViewById<RelativeLayout>(Resource.Id.goalsSelectedLayout).Click += OnGoalsSelectedClick;
            FindViewById<RelativeLayout>(Resource.Id.goalsSelectedIconLayout).Click += OnGoalsSelectedClick;


            rotateLeftImage = FindViewById<ImageView>(Resource.Id.rotateLeftImageView);
            rotateRightImage = FindViewById<ImageView>(Resource.Id.rotateRightImageView);
            rotateLeftImage.Visibility = ViewStates.Invisible;
            rotateRightImage.Visibility = ViewStates.Invisible;
            rotateLeftImage.Click += rotateLeftImage_Click;
            rotateRightImage.Click += rotateRightImage_Click;


        }

        /// <summary>
        /// Rotates the current picture by +90 through BitmapHelper and makes the result the new
        /// current picture, so repeated taps add up. Taps before any picture exists are ignored.
        /// </summary>
        void rotateRightImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                var b = BitmapHelper.rotate(_bfinal, 90);
                SetProfileBitmap(b);
            }
        }

        /// <summary>
        /// Works like the right-rotation handler but uses -90, so one tap of each returns the
        /// picture to its earlier orientation.
        /// </summary>
        void rotateLeftImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                var b = BitmapHelper.rotate(_bfinal, -90);
                SetProfileBitmap(b);
            }
        }

        #region Event Handlers
        /// <summary>
        /// Drops any goal choices held in GlobalBundle so the next create or edit starts empty,
        /// then closes without saving. Each list is checked for null because either may never have
        /// been set.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            if (GlobalBundle.editTeamGoalSettings != null)
            {
                GlobalBundle.editTeamGoalSettings.Clear();
            }
            if (GlobalBundle.teamGoalSettings != null)
            {
                GlobalBundle.teamGoalSettings.Clear();
            }
            Finish();
        }

        /// <summary>
        /// Both checks run on the UI thread and return early with an alert. Only when both pass is
        /// the HUD shown and the network work handed to a background task. Every exit from that
        /// task dismisses the HUD, whether through the 409 branch, the success branch or the catch.
        /// </summary>
        private void OnDoneClick(object sender, EventArgs e)
        {
            // Trim makes a name of only spaces count as empty.
            if (teamName.Text.Trim() == string.Empty)
            {
                RunOnUiThread(() =>
                              {
                                  AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                  alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                  alert.SetMessage("Please enter team name!");
                                  alert.SetPositiveButton("OK", (ss, ee) =>
                                  {
                                  });
                                  alert.Show();
                              });
                return;
            }

            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                              {
                                  AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                  alert.SetTitle("No Internet connection");
                                  alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                  alert.SetMessage("Please check your connection and try again");
                                  alert.SetPositiveButton("OK", (ss, ee) =>
                                  {
                                  });
                                  alert.Show();
                              });
                return;
            }

            // A duration of -1 keeps the HUD up until one of the Dismiss calls in the task below.
            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);

            // From here the code runs off the UI thread, so every dialog, toast and HUD change
            // goes through RunOnUiThread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // IsPublic takes the inverse of the public switch's checked state, while the
                    // approve and lock switches map directly.
                    Population population = new Population
                    {
                    Name = FindViewById<EditText>(Resource.Id.teamNameEditText).Text,
                    PopulationAppId = 1,
                    Description = FindViewById<EditText>(Resource.Id.teamDescriptionEditText).Text,
                    IsPublic = !FindViewById<Switch>(Resource.Id.teamPublicSwitch).Checked,
                    ApproveMembers = FindViewById<Switch>(Resource.Id.teamApproveMemberSwitch).Checked,
                    MsgBoardLocked = FindViewById<Switch>(Resource.Id.teamLockMessageBoardSwitch).Checked
                    };

                    // The return value doubles as the new team id and a status code: -1 is a
                    // failure, 409 a taken name, and 403 skips the rest of the work and is
                    // reported as a service error.
                    int populationID = ServiceHandler.Instance.RegisterGroup(GlobalBundle.session.SessionId, population);


                    // Both codes go to the catch below, which shows the message in a dialog and
                    // dismisses the HUD.
                    if (populationID == -1 || populationID == 403)
                    {
                        throw new Exception("Service error, team can not saved!");
                    }

                    // A taken name ends the task with the screen still open, so the member can
                    // edit the name and press done again.
                    if (populationID == 409)
                    {
                        RunOnUiThread(() =>
                                      {
                                          AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                          alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                          alert.SetTitle("We have a problem");
                                          alert.SetMessage("That team name is already taken!");
                                          alert.SetPositiveButton("OK", (ss, ee) =>
                                          {
                                          });
                                          alert.Show();
                                      });
                        RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss();

                        });

                        return;
                    }

                    if (populationID != 403)
                    {
                        // Stays empty when no picture was chosen or its upload failed, and is then
                        // stored as the local thumbnail.
                        var populationPic = string.Empty;
                        string partialError = null;
                        // The team already exists online at this point, so a picture failure is
                        // only recorded in partialError and does not abort the save.
                        if (profileImageBytes != null)
                        {
                            try
                            {
                                populationPic = ServiceHandler.Instance.SetPopulationPicture(GlobalBundle.session.SessionId, populationID, profileImageBytes);
                            }
                            catch (Exception picEx)
                            {
                                partialError = picEx.Message;
                            }
                        }
                        // SaveGoals runs on this background thread and rethrows failures; a goal
                        // error is kept and shown once the team, already registered online, is
                        // stored locally.
                        try
                        {
                            SaveGoals(populationID);
                        }
                        catch (Exception goalEx)
                        {
                            partialError = goalEx.Message;
                        }

                        

                        // Joins the goal type IDs into a comma list for the local record. For
                        // example, IDs 2 and 5 build "2,5," and the Substring trims it to "2,5",
                        // while an empty list leaves an empty string. This runs before the lists
                        // are cleared just below.
                        var goalTypeN = new List<byte>();
                        foreach (var item in GlobalBundle.teamGoalSettings)
                        {
                            goalTypeN.Add(item.GoalTypeID);
                        }

                        string goalType = string.Empty;
                        foreach (var item in goalTypeN)
                        {
                            goalType = goalType + item + ",";
                        }
                        if (goalType != string.Empty)
                            goalType = goalType.Substring(0, goalType.Length - 1);

                        // Cleared only after SaveGoals and the join have read teamGoalSettings, so
                        // the next team starts with no goals.
                        if (GlobalBundle.teamGoalSettings != null)
                        {
                            GlobalBundle.teamGoalSettings.Clear();
                        }

                        if (GlobalBundle.editTeamGoalSettings != null)
                        {
                            GlobalBundle.editTeamGoalSettings.Clear();
                        }

                        // The local insert runs on its own thread and is not awaited, so the HUD
                        // is dismissed and the activity finished without waiting for it.
                        // populationID also serves as the local group id, and the creator is
                        // stored as admin and sole member.
                        var saveTeamThread = new System.Threading.Thread(delegate ()
                                                  {

                                                      DatabaseHelper.InsertTeam(new DbMiniGroup
                                                      {
                                                          GroupId = populationID,
                                                          AdminId = GlobalBundle.localUser.UserId.Value,
                                                          Name = FindViewById<EditText>(Resource.Id.teamNameEditText).Text,
                                                          MembersCount = 1,
                                                          GroupPicThumbnail = populationPic,
                                                          GoalTypes = goalType,
                                                          IsMsgBoardLocked = FindViewById<Switch>(Resource.Id.teamLockMessageBoardSwitch).Checked
                                                      });
                                                  });
                        saveTeamThread.Start();

                        RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss();
                            // A picture or goal error shows as a long toast. If both failed, only
                            // the goal message appears, because it was written last.
                            if (partialError != null)
                                Toast.MakeText(this, partialError, ToastLength.Long).Show();

                        });

                        Finish();

                    }
                    

                }
                catch (Exception ex)
                {
                    // Handles the -1 and 403 service error and any other exception thrown in the
                    // task. A null-reference message is shown as a request for a unique team name;
                    // any other message is shown as it is.
                    RunOnUiThread(() =>
                    {
                        var dlg = new AlertDialog.Builder(this);
                        dlg.SetTitle("Could not complete team creating");
                        dlg.SetIcon(Android.Resource.Drawable.IcDialogAlert);

                        dlg.SetMessage(ex.Message=="Object reference not set to an instance of an object"? "Please enter unique team name" : ex.Message);
                        dlg.SetPositiveButton("OK", (ss, ee) =>
                        {                            
                            });
                        AndHUD.Shared.Dismiss();
                        dlg.Show();

                        return;
                    });
                }
            });
        }

        /// <summary>
        /// Opens SettingTeamGoalsActivity on top of this screen, which stays open behind it.
        /// </summary>
        private void OnGoalsSelectedClick(object sender, EventArgs e)
        {
            var settingsActivity = new Intent(this, typeof(SettingTeamGoalsActivity));
            StartActivity(settingsActivity);
        }

        /// <summary>
        /// Registers each selected goal against the new team. The weight goal carries its single
        /// value on the goal itself; other types get their values set afterwards, either one per
        /// weekday or one shared value.
        /// </summary>
        private void SaveGoals(int populationID)
        {
            // Without a connection this shows an alert and returns normally instead of throwing.
            // OnDoneClick therefore still stores the team locally and finishes, with no goals
            // registered online.
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                              {
                                  AlertDialog.Builder alert = new AlertDialog.Builder(this);
                                  alert.SetTitle("No Internet connection");
                                  alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                  alert.SetMessage("Please check your connection and try again");
                                  alert.SetPositiveButton("OK", (ss, ee) =>
                                  {
                                  });
                                  alert.Show();
                              });
                return;
            }

            try
            {
                // Goals are registered one at a time. An exception on any goal stops the loop, so
                // earlier goals stay registered and later ones are skipped.
                foreach (var item in GlobalBundle.teamGoalSettings)
                {
                    Goal goal = new Goal
                    {
                        GoalTypeId = (int)item.GoalTypeID,
                        GoalTrackingStart = item.GoalTrackingStart,
                        IsDaySpecific = item.IsDaySpecific,
                        PopulationId = populationID
                    };

                    // For the weight goal only the first value is sent, set on the goal itself.
                    if (goal.GoalTypeId == (int)DBEnums.GoalType.Weight)
                    {
                        goal.ValueMetric = item.ValMetric[0];
                    }

                    GoalSettings goalSetting = ServiceHandler.Instance.RegisterGoal(GlobalBundle.session.SessionId, goal);

                    // Other types need the GoalsDefaultID that RegisterGoal returns, so their
                    // value update must follow registration.
                    if (goal.GoalTypeId != (int)DBEnums.GoalType.Weight)
                    {
                        if (item.IsDaySpecific)
                        {
                            // A day-specific goal must carry seven values, ValMetric[0] to
                            // ValMetric[6], each sent as a string. Fewer values throw, and the
                            // catch below turns that into the generic goal error.
                            List<string> valMetrics = new List<string> { item.ValMetric[0].ToString(), item.ValMetric[1].ToString(), item.ValMetric[2].ToString(), item.ValMetric[3].ToString(), item.ValMetric[4].ToString(), item.ValMetric[5].ToString(), item.ValMetric[6].ToString() };

                            ServiceHandler.Instance.UpdateGoalValuePerDay(GlobalBundle.session.SessionId, Convert.ToInt32(goalSetting.GoalsDefaultID), null, valMetrics, item.GoalTrackingStart);
                        }
                        else
                        {
                            // A shared value sends only ValMetric[0], as a string, for every day.
                            ServiceHandler.Instance.UpdateGoalValueAllDays(GlobalBundle.session.SessionId, Convert.ToInt32(goalSetting.GoalsDefaultID), "0", item.ValMetric[0].ToString(), item.GoalTrackingStart);
                        }
                    }

                }
            }
            catch (Exception)
            {
                // The original exception is replaced, so the member only sees this message after
                // OnDoneClick stores the team.
                throw new Exception("Couldn't save team goals.");
            }
        }

        /// <summary>
        /// Builds a chooser for any image type and waits for the result under PickImageId. It
        /// assigns to the activity's own Intent property, replacing the one that started the
        /// activity.
        /// </summary>
        private void ProfileImageOnClick(object sender, EventArgs eventArgs)
        {

            Intent = new Intent();
            Intent.SetType("image/*");
            Intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(Intent, "Select Picture"), PickImageId);
        }

        /// <summary>
        /// Acts only on a successful pick that has data. The stream is decoded, passed to
        /// HelperMethods.getResizedBitmap with 1200, and becomes the current picture, and only then
        /// do the rotate buttons appear. A cancelled pick leaves any earlier picture in place.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == PickImageId && resultCode == Result.Ok && data != null)
            {
                var uri = data.Data;
                var bitmap = BitmapFactory.DecodeStream(ContentResolver.OpenInputStream(uri));
                bitmap = HelperMethods.getResizedBitmap(bitmap, 1200);
                SetProfileBitmap(bitmap);
                rotateLeftImage.Visibility = ViewStates.Visible;
                rotateRightImage.Visibility = ViewStates.Visible;
            }
            
        }

        
        
        /// <summary>
        /// Makes a bitmap the current picture. It disposes the old one, re-encodes the new one as
        /// JPEG at quality 100 into profileImageBytes so the upload matches what is shown after any
        /// rotation, and displays a 150 by 150 rounded copy.
        /// </summary>
        private void SetProfileBitmap(Bitmap newImageBitmap)
        {
            // Cleanup the existing Bitmap if we had one assigned.

            if (_bfinal != null)
                _bfinal.Dispose();

            // The old bitmap is disposed first, so a caller must not pass in the bitmap already
            // held in _bfinal.
            _bfinal = newImageBitmap;


            // convert to byte array
            using (var ms = new System.IO.MemoryStream())
            {
                _bfinal.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
                
                profileImageBytes = ms.ToArray();
            }

            var roundedBitmap = BitmapHelper.getRoundedShape(_bfinal, 150, 150);
            profileImage.SetImageBitmap(roundedBitmap);
        }

        #endregion
    }
}
