/*
 * Edits an existing team held in GlobalBundle.teamToEditPopulation. OnCreate starts a background
 * load of the team's goal settings and posts SetVariablesAndEvents, which finds the views, fills
 * them from the stored team and wires the click handlers. The picture can be replaced from the
 * gallery or rotated; every change goes through SetProfileBitmap, which keeps the full bitmap in
 * _bfinal and its JPEG bytes in profileImageBytes. Goals and members are edited in other
 * activities through the shared GlobalBundle lists, and OnResume refreshes their counts on return.
 * OnDoneClick sends a copy built from the views to the service on a task, uploads the picture,
 * refreshes the local team database and finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalriVel;
using DalveTia.Activities;
using AndroidHUD;
using Com.Nostra13.Universalimageloader.Core;
using System.IO;
using Java.Lang;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;
using Thread = System.Threading.Thread;
using Uri = Android.Net.Uri;
using System.Threading.Tasks;

namespace DalveTia
{
    [Activity(Label = "EditTeamActivity")]
    public class EditTeamActivity : BaseActivity
    {
        /// <summary>
        /// Request code passed to StartActivityForResult, so OnActivityResult only handles the
        /// result of the picture chooser.
        /// </summary>
        public static readonly int PickImageId = 1000;
        ImageView editTeamPicture;
        ImageView editTeamPictureLayover;
        EditText teamName;
        TextView createdOn;
        EditText teamDescription;
        RelativeLayout teamGoalsRelativeLayout;
        TextView teamGoalsTextView;
        RelativeLayout editMembersRelativeLayout;
        TextView editMembersTextView;
        Android.Widget.Switch teamIsPrivate;
        Android.Widget.Switch msgBoardLocked;
        Android.Widget.Switch approveNewUsers;
        ImageView rotateLeftImage;
        ImageView rotateRightImage;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.EditTeam);
            ActionBar.SetCustomView(Resource.Layout.CustomActionBar);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowTitle | ActionBarDisplayOptions.ShowCustom);
            FindViewById<TextView>(Resource.Id.title).Text = "Edit Team";
            // The HUD covers the screen while loading. It is dismissed by the UI-thread action
            // below, not by the background thread.
            AndHUD.Shared.Show(this, statusText: "Loading...", maskType: MaskType.Black);
            var resetThread = new System.Threading.Thread(() =>
            {
                // Goal settings come from the service off the UI thread. They are kept in
                // GlobalBundle so SettingTeamGoalsActivity and OnResume can read and change the
                // same list.
                GlobalBundle.editTeamGoalSettings = ServiceHandler.Instance.GetPopulationsGoalSettings(GlobalBundle.session.SessionId, GlobalBundle.teamToEditPopulation.PopulationId.ToString());
                // The count must be written on the UI thread; for example, 4 loaded settings show
                // "4 selected".
                RunOnUiThread(() => teamGoalsTextView.Text = GlobalBundle.editTeamGoalSettings.Count.ToString() + " selected");
            });
            resetThread.Start();
            // OnCreate already runs on the UI thread, so this action runs at once and does not
            // wait for the goal-settings load above.
            RunOnUiThread(() =>
            {
                AndHUD.Shared.Dismiss();
                SetVariablesAndEvents();
            });
        }

        /// <summary>
        /// Must run before any handler or OnResume refresh uses the view fields, since they are
        /// only assigned here.
        /// </summary>
        private void SetVariablesAndEvents()
        {
            editTeamPicture = FindViewById<ImageView>(Resource.Id.editTeamPicture);
            editTeamPictureLayover = FindViewById<ImageView>(Resource.Id.editTeamPictureLayover);
            teamName = FindViewById<EditText>(Resource.Id.teamName);
            createdOn = FindViewById<TextView>(Resource.Id.createdOn);
            teamDescription = FindViewById<EditText>(Resource.Id.teamDescription);
            teamGoalsRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.teamGoalsRelativeLayout);
            teamGoalsTextView = FindViewById<TextView>(Resource.Id.teamGoalsTextView);
            editMembersRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.editMembersRelativeLayout);
            editMembersTextView = FindViewById<TextView>(Resource.Id.editMembersTextView);
            teamIsPrivate = FindViewById<Android.Widget.Switch>(Resource.Id.teamIsPrivate);
            msgBoardLocked = FindViewById<Android.Widget.Switch>(Resource.Id.msgBoardLocked);
            approveNewUsers = FindViewById<Android.Widget.Switch>(Resource.Id.approveNewUsers);

            teamName.Text = GlobalBundle.teamToEditPopulation.Name;
            // DateCreated is parsed by Convert.ToDateTime and shown as an abbreviated month, day
            // and four-digit year.
            createdOn.Text = "Created on " + Convert.ToDateTime(GlobalBundle.teamToEditPopulation.DateCreated).ToString("MMM d, yyyy");
            teamDescription.Text = GlobalBundle.teamToEditPopulation.Description == null ? string.Empty : GlobalBundle.teamToEditPopulation.Description;
            // A null member list is shown as "0 members"; for example, three entries show "3
            // members".
            editMembersTextView.Text = GlobalBundle.teamToEditUserGoalMiniStat != null ? GlobalBundle.teamToEditUserGoalMiniStat.Count.ToString() + " members" : "0 members";
            // The switch shows privacy, so it holds the inverse of IsPublic;
            // GetTeamFromCurrentDisplay inverts it back.
            teamIsPrivate.Checked = !GlobalBundle.teamToEditPopulation.IsPublic;
            msgBoardLocked.Checked = GlobalBundle.teamToEditPopulation.MsgBoardLocked;
            approveNewUsers.Checked = GlobalBundle.teamToEditPopulation.ApproveMembers;

            editTeamPictureLayover.Click += ProfileImageOnClick;
            teamGoalsRelativeLayout.Click += OnTeamGoalsClick;
            editMembersRelativeLayout.Click += OnEditMembersClick;
            FindViewById<Button>(Resource.Id.cancelButton).Click += OnCancelClick;
            FindViewById<ImageView>(Resource.Id.doneButton).Click += OnDoneClick;
            rotateLeftImage = FindViewById<ImageView>(Resource.Id.rotateLeftImage);
            rotateRightImage = FindViewById<ImageView>(Resource.Id.rotateRightImage);
            // Rotation buttons stay hidden until a picture exists, either the stored one below or
            // one picked in OnActivityResult.
            rotateLeftImage.Visibility = ViewStates.Invisible;
            rotateRightImage.Visibility = ViewStates.Invisible;
            rotateLeftImage.Click += rotateLeftImage_Click;
            rotateRightImage.Click += rotateRightImage_Click;
            // Both the empty and the null case are excluded before decoding the stored picture.
            if (GlobalBundle.teamToEditPopulation.PopulationPic != string.Empty && GlobalBundle.teamToEditPopulation.PopulationPic != null)
            {
                Bitmap storedPicture = HelperMethods.GetBitmap(GlobalBundle.teamToEditPopulation.PopulationPic);
                // Loading the stored picture also fills profileImageBytes, so on Done that picture
                // is uploaded even if the user did not change it.
                SetProfileBitmap(storedPicture);
                rotateLeftImage.Visibility = ViewStates.Visible;
                rotateRightImage.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Rotates the current full-size bitmap a quarter turn clockwise. Left then right returns
        /// it to its first orientation. Nothing happens while no picture is set.
        /// </summary>
        private void rotateRightImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                // The rotation reads _bfinal before SetProfileBitmap disposes it, so this order
                // must be kept.
                Bitmap tempBitmap = BitmapHelper.rotate(_bfinal, 90f);
                SetProfileBitmap(tempBitmap);
                // Marks the picture as changed so IsSettingsChanged reports a change even when the
                // text fields and switches match.
                isImageChanged = true;
            }
        }
        private void rotateLeftImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                Bitmap tempBitmap = BitmapHelper.rotate(_bfinal, -90f);
                SetProfileBitmap(tempBitmap);
                isImageChanged = true;
            }
        }

        /// <summary>
        /// Runs again after SettingTeamGoalsActivity or AddFriendsToTeam close. It re-reads the
        /// shared lists they may have changed. The null checks cover the time before
        /// SetVariablesAndEvents has run or while the goal load is still pending.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (editMembersTextView != null)
            {
                editMembersTextView.Text = GlobalBundle.teamToEditUserGoalMiniStat != null ? GlobalBundle.teamToEditUserGoalMiniStat.Count.ToString() + " members" : "0 members";
            }

            if (teamGoalsTextView != null && GlobalBundle.editTeamGoalSettings != null)
            {
                teamGoalsTextView.Text = GlobalBundle.editTeamGoalSettings.Count.ToString() + " selected";
            }
            // isVisible is true from OnResume until OnPause.
            isVisible = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            isVisible = false;
        }

        /// <summary>
        /// Both the Cancel path and a successful Done end here. The shared goal lists are emptied
        /// so the next team edit or creation starts from empty lists.
        /// </summary>
        public override void Finish()
        {
            if (GlobalBundle.teamGoalSettings != null)
            {
                GlobalBundle.teamGoalSettings.Clear();
            }

            if (GlobalBundle.editTeamGoalSettings != null)
            {
                GlobalBundle.editTeamGoalSettings.Clear();
            }

            base.Finish();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// A picture change counts as a change without any comparison. Otherwise a copy built from
        /// the current views is compared with the stored team through IsEqualEditTeam.
        /// </summary>
        private bool IsSettingsChanged()
        {
            if (isImageChanged)
            {
                return true;
            }
            Population currentTeam = GetTeamFromCurrentDisplay();
            if (GlobalBundle.teamToEditPopulation.IsEqualEditTeam(currentTeam))
            {
                return false;
            }
            return true;
        }

        private Population GetTeamFromCurrentDisplay()
        {
            // Edits are applied to a clone, so the stored team stays unchanged until the service
            // accepts the update.
            Population tempTeam = GlobalBundle.teamToEditPopulation.Clone();
            tempTeam.Name = teamName.Text;
            // PopulationAppId is always set to 1, whatever the stored team held.
            tempTeam.PopulationAppId = 1;
            tempTeam.Description = teamDescription.Text;
            // IsPublic is the inverse of the private switch; a checked switch gives IsPublic
            // false.
            tempTeam.IsPublic = teamIsPrivate.Checked == false;
            tempTeam.ApproveMembers = approveNewUsers.Checked == true;
            tempTeam.MsgBoardLocked = msgBoardLocked.Checked == true;
            return tempTeam;
        }

        private void OnDoneClick(object sender, EventArgs e)
        {
            // With no connection an alert is shown and nothing is sent.
            if(!HelperMethods.IsNetworkConnectionOn(this))
            {
                RunOnUiThread(() =>
                {
                    var builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();
                });
                return;
            }

            // A name made only of whitespace counts as empty and is rejected before the HUD is
            // shown.
            if (teamName.Text.Trim() == string.Empty)
            {
                RunOnUiThread(() =>
                {
                    var builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please enter team name!");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();
                });
                return;
            }
            AndHUD.Shared.Show(this, statusText: "Loading...", maskType: MaskType.Black);
            // The service calls run on a worker task. Every dialog and HUD change inside is posted
            // back with RunOnUiThread.
            Task.Factory.StartNew(()=>
            {
                try
                {
                    Population team = GetTeamFromCurrentDisplay();
                    // The service result selects the path: -1 throws and reaches the catch dialog,
                    // and 409 reports a taken name.
                    int result = ServiceHandler.Instance.UpdatePopulation(GlobalBundle.session.SessionId, team);
                    if (result == -1)
                    {
                        throw new Exception("Service error, team can not updated!");
                    }
                    if (result == 409)
                    {
                        RunOnUiThread(() =>
                        {
                            var builder = new AlertDialog.Builder(this);
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetTitle("We have a problem");
                            builder.SetMessage("That team name is already taken!");
                            builder.SetPositiveButton("OK", (ss, ee) => { });
                            builder.Show();
                        });
                        RunOnUiThread(() => AndHUD.Shared.Dismiss());
                        return;
                    }

                    // 403 reaches the else branch with a generic failure dialog. Every other
                    // result, including other non-error codes, is treated as success.
                    if (result != 403 && result != 409)
                    {
                        // Only now does the edited copy replace the shared team, so other screens
                        // see the new values.
                        GlobalBundle.teamToEditPopulation = team;
                        string imageUrl = string.Empty;
                        if (profileImageBytes != null)
                        {
                            // Upload needs PopulationId to have a value. The returned URL becomes
                            // the team's picture.
                            imageUrl = ServiceHandler.Instance.SetPopulationPicture(GlobalBundle.session.SessionId, team.PopulationId.Value, profileImageBytes);
                        }
                        // With no bitmap set, PopulationPic becomes the empty string.
                        GlobalBundle.teamToEditPopulation.PopulationPic = imageUrl;
                        if (GlobalBundle.teamGoalSettings != null)
                        {
                            GlobalBundle.teamGoalSettings.Clear();
                        }
                        if (GlobalBundle.editTeamGoalSettings != null)
                        {
                            GlobalBundle.editTeamGoalSettings.Clear();
                        }
                        List<MiniGroup> groups = new List<MiniGroup>();
                        List<DbMiniGroup> groupList = new List<DbMiniGroup>();
                        // The local team table is rebuilt from the server's group list, converted
                        // item by item. Any failure is ignored, so the saved update still
                        // completes and the screen closes.
                        try
                        {
                            groups = ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
                            foreach (var userGroupMiniGoup in groups)
                            {
                                groupList.Add(Converter.ToDbContract(userGroupMiniGoup));
                            }
                            DatabaseHelper.DeleteAndInsertTeamsInDB(groupList);
                        }
                        catch
                        {
                        }
                        RunOnUiThread(() =>
                            {
                                // Both image caches are cleared so team pictures are fetched again
                                // rather than shown from cache.
                                ImageLoader.Instance.ClearMemoryCache();
                                ImageLoader.Instance.ClearDiskCache();
                                AndHUD.Shared.Dismiss();
                            });
                        // Finish is called from the worker task after the UI work is posted. It
                        // also empties the goal lists again, which were already cleared above.
                        Finish();
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            var builder = new AlertDialog.Builder(this);
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetTitle("We have a problem");
                            builder.SetMessage("The team could not be updated!");
                            builder.SetPositiveButton("OK", (ss, ee) => { });
                            AndHUD.Shared.Dismiss();
                            builder.Show();
                        });
                    }
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() =>
                    {
                        var builder = new AlertDialog.Builder(this);
                        builder.SetTitle("Could not complete team creating");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        // Only this exact null-reference message is replaced by the unique-name
                        // prompt; any other exception text is shown as is.
                        if (ex.Message == "Object reference not set to an instance of an object")
                        {
                            builder.SetMessage("Please enter unique team name");
                        }
                        else
                        {
                            builder.SetMessage(ex.Message);
                        }
                        builder.SetPositiveButton("OK", (ss, ee) => { });
                        AndHUD.Shared.Dismiss();
                        builder.Show();
                    });
                }
            });
        }

        private void ProfileImageOnClick(object sender, EventArgs eventArgs)
        {
            // The chooser request is stored in the activity's own Intent property, replacing the
            // intent that started this activity.
            Intent = new Intent();
            Intent.SetType("image/*");
            Intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(Intent, "Select Picture"), PickImageId);
        }

        private void OnTeamGoalsClick(object sender, EventArgs e)
        {
            Intent teamSettigs = new Intent(this, typeof(SettingTeamGoalsActivity));
            // The editTeam extra marks the goals screen as editing an existing team, working on
            // GlobalBundle.editTeamGoalSettings.
            teamSettigs.PutExtra("editTeam", true);
            this.StartActivity(teamSettigs);
        }

        private void OnEditMembersClick(object sender, EventArgs e)
        {
            // Java.Lang.Integer is used because PutIntegerArrayListExtra takes a list of Java
            // integers. The list stays empty when there are no members.
            List<Integer> usersIds = new List<Integer>();
            if (GlobalBundle.teamToEditUserGoalMiniStat != null)
            {
                usersIds = GlobalBundle.teamToEditUserGoalMiniStat.Select(member => (Java.Lang.Integer)member.User.UserId).ToList();
            }
            Intent intent = new Intent(this, typeof(AddFriendsToTeam));
            intent.PutExtra("groupId", GlobalBundle.teamToEditPopulation.PopulationId.Value);
            intent.PutIntegerArrayListExtra("membersList", usersIds);
            // isRemoveFriends is set to true, along with the current member ids and the team id.
            intent.PutExtra("isRemoveFriends", true);
            this.StartActivity(intent);
        }

        /*
         * Call intent to pick image from phone. Image is resized to max 1200 px in height or width.
         */
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancelled pick or a missing result intent leaves the current picture unchanged.
            if (requestCode == PickImageId && resultCode == Result.Ok && data != null)
            {
                Uri uri = data.Data;
                Bitmap bitmap = BitmapFactory.DecodeStream(ContentResolver.OpenInputStream(uri));
                bitmap = HelperMethods.getResizedBitmap(bitmap, 1200);
                SetProfileBitmap(bitmap);
                isImageChanged = true;
                // The overlay is hidden once a new picture is picked.
                editTeamPictureLayover.Visibility = ViewStates.Gone;
                rotateLeftImage.Visibility = ViewStates.Visible;
                rotateRightImage.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Full-size bitmap of the current picture, used for rotation and compression.
        /// SetProfileBitmap disposes any earlier one.
        /// </summary>
        Bitmap _bfinal;
        /// <summary>
        /// JPEG bytes of _bfinal at quality 100. Null until a picture is set, and then nothing is
        /// uploaded.
        /// </summary>
        byte[] profileImageBytes;
        /// <summary>
        /// Set by picking or rotating a picture, never by loading the stored one. IsSettingsChanged
        /// reads it.
        /// </summary>
        bool isImageChanged;

        /// <summary>
        /// Every picture change comes through here. It keeps _bfinal, profileImageBytes and the
        /// displayed image in step.
        /// </summary>
        void SetProfileBitmap(Bitmap newImageBitmap)
        {
            // The previous bitmap is disposed before being replaced. Callers must have finished
            // reading it, as the rotate handlers have.
            if (_bfinal != null) _bfinal.Dispose();
            _bfinal = newImageBitmap;
            using (var stream = new MemoryStream())
            {
                _bfinal.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                profileImageBytes = stream.ToArray();
            }
            // Only a rounded 150 by 150 copy is displayed; the full bitmap and its bytes are what
            // get uploaded.
            Bitmap roundedBitmap = BitmapHelper.getRoundedShape(_bfinal, 150, 150);
            editTeamPicture.SetImageBitmap(roundedBitmap);
        }
    }
}
