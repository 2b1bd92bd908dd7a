/*
 * Shows the details of one team. NewInstance starts background loads of the team record and its
 * goal list. For member statuses, OnCreate waits for the goal load, and OnCreateView waits for the
 * team load before the view is returned. Each OnResume fills the views from
 * GlobalBundle.teamToEditPopulation and puts a FlowerFragment built from the goals into the
 * container view. The membership status passed in decides which rows stay visible and what the
 * leave/join button does. Team actions call ServiceHandler off the UI thread and post their
 * results back through Activity.RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Android.Views;
using GalriVel;
using Java.Lang;
using AndroidHUD;
using System.Globalization;

namespace DalveTia
{
	public class TeamDetailsFragment : Android.App.Fragment
	{
		View rootView;
		/// <summary>
		/// NewInstance sets groupId, userStatus and isPublic before InitializeComponents, because
		/// both background loads read them when they start.
		/// </summary>
		public int groupId;
		public int userStatus;
		public bool isPublic;
		/// <summary>
		/// Filled by the background load in OnCreate, for member statuses only. It stays an empty
		/// list otherwise, or when that load fails, and OnInviteFriendsClick then sends an empty id
		/// list.
		/// </summary>
		List<UserGoalMiniStat> members = new List<UserGoalMiniStat>();
        /// <summary>
        /// Replaced by the loaded team on success. If the load throws, this default instance stays
        /// in place while GlobalBundle.teamToEditPopulation is set to null.
        /// </summary>
        Population group = new Population();
		/// <summary>
		/// Stays an empty list when the goal fetch is not started or throws. FillGoals also accepts
		/// null here.
		/// </summary>
		List<GoalDisplay> goals = new List<GoalDisplay>();
		/// <summary>
		/// Comma-separated codes built by FillGoals. The join and accept paths copy this value into
		/// the local team row, so it is empty if FillGoals has not yet run.
		/// </summary>
		string goalTypes = string.Empty;
		/// <summary>
		/// Progress built by the last FillGoals call that found goals, and passed to the flower
		/// fragment.
		/// </summary>
		DbDailyProgress dbProgress;

		ImageView teamPictureImageView;
		TextView teamMembersTextView;
		TextView adminNicknameTextView;
		TextView messageBoardTextView;
		TextView privacyTextView;
		ImageView messageBoardImageView;
		ImageView privacyImageView;
		TextView teamDescriptionTextView;
		LinearLayout teamDescriptionDetailsLayout;
		View teamDescriptionLine;
		Switch notificationsSwitch;
		ImageView useTeamGoals;
		ImageView leaveGroup;
		TextView leaveGroupText;
		RelativeLayout inviteFriendsLayout;
		RelativeLayout deleteTeamLayout;
		ImageView deleteTeamImageView;
		/// <summary>
		/// Read only by OnCreate to decide whether to skip waiting on goalsLoadTask.
		/// </summary>
		bool dontWait = false;
        /// <summary>
        /// Saved in OnAttach and passed to MeasurementsHelper.SaveGoalsOnCloud from a background
        /// task.
        /// </summary>
        Activity mActivity;

		/// <summary>
		/// Created by InitializeComponents when a session exists. OnCreateView waits on it, so a
		/// fragment built without NewInstance leaves it null.
		/// </summary>
		Task groupLoadTask;
		Task goalsLoadTask;

		/// <summary>
		/// Starts no loads. NewInstance is the path that fills the id fields and creates the load
		/// tasks.
		/// </summary>
		public TeamDetailsFragment ()
		{
		}

		/// <summary>
		/// Builds the fragment and starts its loads before the fragment is attached, so the network
		/// work overlaps with the fragment transaction.
		/// </summary>
		public static TeamDetailsFragment NewInstance(int _groupId, int _userStatus, bool _isPublic)
		{
			TeamDetailsFragment fragment = new TeamDetailsFragment ();
			fragment.groupId = _groupId;
			fragment.userStatus = _userStatus;
			fragment.isPublic = _isPublic;
			fragment.InitializeComponents ();

			return fragment;
		}

		/// <summary>
		/// Starts up to two pool-thread fetches that run in parallel. When GlobalBundle.session is
		/// null, neither task is created. Any exception thrown while scheduling is swallowed by the
		/// outer catch.
		/// </summary>
		public void InitializeComponents()
		{
			try
			{
				if (GlobalBundle.session != null)
				{
					groupLoadTask = Task.Factory.StartNew (delegate {
						try {
							group = ServiceHandler.Instance.GetPopulationData (GlobalBundle.session.SessionId, groupId.ToString ());
							// The team is published globally so OnResume and FillData can read it
							// after the wait in OnCreateView.
							GlobalBundle.teamToEditPopulation = group;
						} catch (System.Exception ex) {
							System.Console.WriteLine (ex.Message);
							// A null global makes OnResume skip FillData and FillGoals, so the
							// inflated layout keeps its default content.
							GlobalBundle.teamToEditPopulation = null;
						}
					});

					// Goals are fetched only when the team is public or the user is admin,
					// confirmed member or creator; otherwise goalsLoadTask stays null and
					// goals stays an empty list.
					if (isPublic || (byte)userStatus == (byte)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Creator) {
						// A failed goals fetch sets dontWait so OnCreate skips waiting on goalsLoadTask; the
						// flag is written on a pool thread and read without synchronization, so it
						// is only seen if the fetch has already failed.
						goalsLoadTask = Task.Factory.StartNew (delegate {
							try {
								goals = ServiceHandler.Instance.GetPopulationAllGoalData (GlobalBundle.session.SessionId, groupId.ToString (), DateTime.Now.ToString ());
							} catch(System.Exception) {
								dontWait = true;
							}
						});
					}
				}
			}
			catch (System.Exception) { }
		}

		/// <summary>
		/// For admin, confirmed and creator statuses, this starts the member-score load without
		/// waiting for it. It then blocks on the goal fetch, so goals is filled before OnResume
		/// calls FillGoals.
		/// </summary>
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			// This member-status test leaves out the isPublic case used in InitializeComponents,
			// so for a public team viewed by a non-member goalsLoadTask can exist but is not waited on here.
			if ((byte)userStatus == (byte)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Creator)
			{
				Task.Factory.StartNew (delegate {
					try
					{
						// Runs on a pool thread. members is replaced only when the call returns,
						// so the invite screen may see the empty list if it opens first.
						members = ServiceHandler.Instance.GetPopulationMembersAvgScored (GlobalBundle.session.SessionId, groupId.ToString ());
						GlobalBundle.teamToEditUserGoalMiniStat = members;
					}
					catch (System.Exception)
					{
						// The alert is posted to the UI thread because the failure is caught on a
						// pool thread.
						Activity.RunOnUiThread (delegate {
							AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
							alert.SetTitle ("Warning!");
							alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
							alert.SetMessage ("Get team everage score failed, please try again later.");
							alert.SetPositiveButton ("OK", (sender, e) => {
							});
							alert.Show ();
						});
					}
				});

				// goalsLoadTask is only created for the statuses tested in this same condition, and
				// InitializeComponents only creates it when a session exists; without a session, goalsLoadTask
				// is null here.
				if(!dontWait)
					goalsLoadTask.Wait ();
			}
		}

		/// <summary>
		/// Keeps the activity reference given at attach time for the use-team-goals flow.
		/// </summary>
		public override void OnAttach(Android.App.Activity activity)
		{
			base.OnAttach(activity);
			this.mActivity = activity;
		}

		/// <summary>
		/// Inflates without a parent, wires the view fields, then waits for the team load so the
		/// global team record is set before OnResume runs.
		/// </summary>
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate (Resource.Layout.TeamDetails, null);
			rootView = view;

			SetVariablesAndEvents ();

			// Must follow SetVariablesAndEvents, which assigns deleteTeamImageView.
			deleteTeamImageView.SetColorFilter (new Color (255, 0, 0));

			// Blocks the calling thread until the team fetch finishes or fails. The fetch never
			// throws out of the task because its body catches every exception.
			groupLoadTask.Wait ();

			// This is the negation of the goal-fetch condition. Viewers of a private team who are
			// not admin, confirmed or creator lose the goal, invite and notification rows and
			// their divider lines.
			if (!isPublic && (byte)userStatus != (byte)DBEnums.MembershipStatus.Admin && userStatus != (int)DBEnums.MembershipStatus.Confirmed && userStatus != (int)DBEnums.MembershipStatus.Creator)
			{
				view.FindViewById<RelativeLayout>(Resource.Id.useTeamGoalsLayout).Visibility = ViewStates.Gone;
				view.FindViewById<RelativeLayout>(Resource.Id.inviteFriendsLayout).Visibility = ViewStates.Gone;
				view.FindViewById<RelativeLayout>(Resource.Id.notificationsLayout).Visibility = ViewStates.Gone;
				view.FindViewById<View>(Resource.Id.notificationsLine).Visibility = ViewStates.Gone;
				view.FindViewById<View>(Resource.Id.inviteFriendsLine).Visibility = ViewStates.Gone;
				view.FindViewById<View>(Resource.Id.groupPageLine).Visibility = ViewStates.Gone;
			}
			return view;
		}

        /// <summary>
        /// Runs every time the fragment resumes, so FillData and FillGoals must tolerate repeated
        /// calls.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            // Drops cached culture data so that number and date formatting done after resume picks
            // up the current system settings.
            CultureInfo.CurrentCulture.ClearCachedData();
            if (GlobalBundle.teamToEditPopulation != null)
            {
                FillData();
                FillGoals();
            }

        }

		/// <summary>
		/// Looks up every view used later, then configures the leave/join button from userStatus.
		/// Runs once per OnCreateView, so the click handlers added here are added once for each
		/// view created.
		/// </summary>
		void SetVariablesAndEvents()
		{
			teamPictureImageView = rootView.FindViewById<ImageView> (Resource.Id.profile_pic);
			teamMembersTextView = rootView.FindViewById<TextView> (Resource.Id.tvMemberCount);
			adminNicknameTextView = rootView.FindViewById<TextView> (Resource.Id.adminNickname);
			messageBoardTextView = rootView.FindViewById<TextView> (Resource.Id.messageBoardTv);
			privacyTextView = rootView.FindViewById<TextView> (Resource.Id.privacyTextView);
			messageBoardImageView = rootView.FindViewById<ImageView> (Resource.Id.lockIcon);
			privacyImageView = rootView.FindViewById<ImageView> (Resource.Id.privacyImage);
			teamDescriptionTextView = rootView.FindViewById<TextView> (Resource.Id.descriptionTextView);
			teamDescriptionDetailsLayout = rootView.FindViewById<LinearLayout> (Resource.Id.descriptionDetailsLayout);
			teamDescriptionLine = rootView.FindViewById<View> (Resource.Id.line2);
			notificationsSwitch = rootView.FindViewById<Switch> (Resource.Id.notificationsSwitch);
			leaveGroup = rootView.FindViewById<ImageView> (Resource.Id.leaveGroup);
			leaveGroupText = rootView.FindViewById<TextView> (Resource.Id.leaveGroupText);
			inviteFriendsLayout = rootView.FindViewById<RelativeLayout> (Resource.Id.inviteFriendsLayout);
			useTeamGoals = rootView.FindViewById<ImageView> (Resource.Id.useTeamGoals);
			deleteTeamLayout = rootView.FindViewById<RelativeLayout> (Resource.Id.deleteTeamLayout);
			deleteTeamImageView = rootView.FindViewById<ImageView> (Resource.Id.deleteTeamImageView);

			SetLeaveGroupParameters ();

			useTeamGoals.Click += OnUseTeamGoalsClick;
			inviteFriendsLayout.Click += OnInviteFriendsClick;
		}

		/// <summary>
		/// Copies the loaded team into the views. The team-level fields come from
		/// GlobalBundle.teamToEditPopulation, and the admin checks use group; after a successful
		/// load both refer to the same object.
		/// </summary>
		void FillData()
		{
			// Only a count of exactly 1 uses the singular. For example, 0 gives "0 members" and 3
			// gives "3 members".
			if (GlobalBundle.teamToEditPopulation.MemberCount == 1)
				teamMembersTextView.Text = "1 member";
			else
				teamMembersTextView.Text = GlobalBundle.teamToEditPopulation.MemberCount.ToString () + " members";

			// The nickname keeps its layout default when the team has no admin or the admin has no
			// profile name.
			if (group.Admin != null && group.Admin.ProfileName != null)
				adminNicknameTextView.Text = group.Admin.ProfileName;

			if (GlobalBundle.teamToEditPopulation.MsgBoardLocked) {
				messageBoardTextView.Text = "Message board locked";
				messageBoardImageView.SetImageResource (Resource.Drawable.lock1);
			} else {
				messageBoardTextView.Text = "Message board unlocked";
				messageBoardImageView.SetImageResource(Resource.Drawable.unlock);
			}

			if (GlobalBundle.teamToEditPopulation.IsPublic) {
				privacyTextView.Text = "Public";
				privacyImageView.SetImageResource (Resource.Drawable.public1);
			}
			else {
				privacyTextView.Text = "Private";
				privacyImageView.SetImageResource (Resource.Drawable.private1);
			}

			// An empty or null description hides the description block. The line2 divider is made
			// visible on that path.
			if (GlobalBundle.teamToEditPopulation.Description != null && GlobalBundle.teamToEditPopulation.Description != string.Empty) {
				teamDescriptionTextView.Text = GlobalBundle.teamToEditPopulation.Description;
			} else {
				teamDescriptionDetailsLayout.Visibility = ViewStates.Gone;
				teamDescriptionLine.Visibility = ViewStates.Visible;
			}

			// FillData runs on every OnResume, so the handler is removed before the loaded value
			// is set and added after it: setting Checked sends no request, one toggle sends one.
			notificationsSwitch.CheckedChange -= OnNotificationsCheckedChange;
			// Without a stored flag, the switch keeps whatever state it already shows.
			if (GlobalBundle.teamToEditPopulation.UsersReceiveMsgNotfFlag.HasValue)
				notificationsSwitch.Checked = GlobalBundle.teamToEditPopulation.UsersReceiveMsgNotfFlag.Value;

			notificationsSwitch.CheckedChange += OnNotificationsCheckedChange;

			// A team with no admin hides the delete button. The delete button handler is removed
			// before it is added, so one tap after several resumes asks once.
			if (group.Admin == null || group.Admin.UserId != GlobalBundle.localUser.UserId)
			{
				deleteTeamLayout.Visibility = ViewStates.Gone;
			}
			else
			{
				deleteTeamImageView.Click -= OnDeleteGroupClick;
				deleteTeamImageView.Click += OnDeleteGroupClick;
			}

			// The last argument is passed through to HelperMethods.DisplayImage unchanged.
			HelperMethods.DisplayImage (GlobalBundle.teamToEditPopulation.PopulationPic, teamPictureImageView, false);
		}

		/// <summary>
		/// Sends only a toggle request with the team id, not the switch's new value. Server and
		/// switch stay in step only while every change reaches the server, and failures are
		/// silently dropped.
		/// </summary>
		void OnNotificationsCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback (v => {

				// Save toggle change every time the user toggles the switch
				try
				{
				// group.PopulationId is used here, while most other calls use groupId.
				ServiceHandler.Instance.ToggleReceiveNotifications (GlobalBundle.session.SessionId, group.PopulationId.ToString ());
				} catch { }

			}));
		}


		/// <summary>
		/// For each of six goal types, this takes the first goal of that type. A nonzero
		/// ValueMetric counts as set: it appends the type's code, gives 100 percent, and stores the
		/// value (cast to int, and to float for weight). For example, steps 10000 plus hydration 8
		/// gives goalTypes "4,2", StepsValue 10000 and HydrationValue 8. All other values are 0.
		/// </summary>
		public void FillGoals()
		{
			Fragment flowerFragment = null;
			goalTypes = string.Empty;

			if (goals != null && goals.Count > 0)
			{
				// The codes are appended in a fixed order (activity, calories, steps, sleep,
				// weight, hydration), so goalTypes keeps that order whatever order the goals list
				// has.
				var activityGoal = goals.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Activity);
				if(activityGoal != null && activityGoal.ValueMetric != 0)
					goalTypes += "6,";
				var caloriesGoal = goals.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn);
				if(caloriesGoal != null && caloriesGoal.ValueMetric != 0)
					goalTypes += "1,";
				var stepsGoal = goals.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Steps);
				if(stepsGoal != null && stepsGoal.ValueMetric != 0)
					goalTypes += "4,";
				var sleepGoal = goals.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Sleep);
				if(sleepGoal != null && sleepGoal.ValueMetric != 0)
					goalTypes += "3,";
				var weightGoal = goals.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Weight);
				if(weightGoal != null && weightGoal.ValueMetric != 0)
					goalTypes += "5,";
				var waterGoal = goals.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Hydration);
				if(waterGoal != null && waterGoal.ValueMetric != 0)
					goalTypes += "2,";

				// The trailing comma is removed only when something was appended; on an empty
				// string, Substring with length -1 would throw.
				if (goalTypes != string.Empty)
					goalTypes = goalTypes.Substring(0, goalTypes.Length - 1);

				dbProgress = new DbDailyProgress
				{
					HydrationPercent = (waterGoal != null && waterGoal.ValueMetric != 0) ? 100 : 0,
					HydrationValue = (waterGoal != null && waterGoal.ValueMetric != 0) ? (int)waterGoal.ValueMetric : 0,
					ActivityPercent = (activityGoal != null && activityGoal.ValueMetric != 0) ? 100 : 0,
					ActivityValue = (activityGoal != null && activityGoal.ValueMetric != 0) ? (int)activityGoal.ValueMetric : 0,
					StepsPercent = (stepsGoal != null && stepsGoal.ValueMetric != 0) ? 100 : 0,
					StepsValue = (stepsGoal != null && stepsGoal.ValueMetric != 0) ? (int)stepsGoal.ValueMetric : 0,
					SleepTimePercent = (sleepGoal != null && sleepGoal.ValueMetric != 0) ? 100 : 0,
					SleepTimeValue = (sleepGoal != null && sleepGoal.ValueMetric != 0) ? (int)sleepGoal.ValueMetric : 0,
					WeightPercent = (weightGoal != null && weightGoal.ValueMetric != 0) ? 100 : 0,
					WeightValue = (weightGoal != null && weightGoal.ValueMetric != 0) ? (float)weightGoal.ValueMetric : 0,
					CaloriesPercent = (caloriesGoal != null && caloriesGoal.ValueMetric != 0) ? 100 : 0,
					CaloriesBurnedValue = (caloriesGoal != null && caloriesGoal.ValueMetric != 0) ? (int)caloriesGoal.ValueMetric : 0,
				};

				// Reached only when the list is non-empty, even if every goal has a zero value. In
				// that case every field below is 0.
				flowerFragment = FlowerFragment.NewInstance(new FlowerProgress(dbProgress));
			}

			// Null or empty goal lists still get a flower, with every percent and value at zero.
			if (flowerFragment == null)
				flowerFragment = FlowerFragment.NewInstance (new FlowerProgress (new DbDailyProgress{
					HydrationPercent = 0,
					HydrationValue = 0,
					ActivityPercent = 0,
					ActivityValue = 0,
					StepsPercent = 0,
					StepsValue = 0,
					SleepTimePercent = 0,
					SleepTimeValue = 0,
					WeightPercent = 0,
					WeightValue = 0,
					CaloriesPercent = 0,
					CaloriesBurnedValue = 0
				}));

			// Replace, rather than add, keeps a single flower fragment in the container across
			// repeated resumes. CommitAllowingStateLoss lets the commit go through even after the
			// activity has saved its state.
			FragmentManager.BeginTransaction().Replace(Resource.Id.container, flowerFragment)
					.CommitAllowingStateLoss();
		}

		/// <summary>
		/// Picks one of four button setups. Admin, confirmed and creator get the red leave action.
		/// Requested gets a grey clock and a handler that does nothing. Invited gets an accept
		/// action. Any other status gets a join action.
		/// </summary>
		void SetLeaveGroupParameters()
		{
			if ((byte)userStatus == (byte)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Creator) {
				leaveGroup.SetColorFilter (new Color (255, 0, 0));
				leaveGroup.Click += OnLeaveGroupClick;
			} else if (userStatus == (int)DBEnums.MembershipStatus.Requested) {
				leaveGroupText.Text = "Request to join sent";
				leaveGroupText.SetTextColor (new Color (189, 189, 195));
				leaveGroup.SetImageResource (Resource.Drawable.ic_clock);
				leaveGroup.SetColorFilter (new Color (189, 189, 195));
				leaveGroup.Click += (sender, e) => {
					return;
				};
			} else if (userStatus == (int)DBEnums.MembershipStatus.Invited) {
				leaveGroupText.Text = "Accept invitation";
				leaveGroup.SetImageResource (Resource.Drawable.add_icon);
				leaveGroup.SetColorFilter (new Color (61, 216, 76));
				leaveGroup.Click += OnAcceptInvitationClick;
			} else {
				leaveGroupText.Text = "Join team";
				leaveGroup.SetImageResource (Resource.Drawable.ic_clock);
				leaveGroup.SetColorFilter (new Color (61, 216, 76));
				leaveGroup.Click += OnJoinTeamClick;
			}
		}

		/// <summary>
		/// The admin test reads group.UsersStatus from the loaded team, not the userStatus passed
		/// to NewInstance. When the loaded team is absent, group is the default instance.
		/// </summary>
		void OnLeaveGroupClick (object sender, EventArgs e)
		{
			if (group.UsersStatus == (byte)DBEnums.MembershipStatus.Admin)
			{
				AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
				alert.SetTitle ("Can not leave the team");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("You are the creator of this group");
				alert.SetPositiveButton ("OK", (ss, ee) => {
				});

				alert.Show ();
			}
			else
			{
				// With no connection, this returns before the click event is sent below, so only
				// the app-view event is recorded.
				if(!HelperMethods.IsNetworkConnectionOn(Activity, false))
				{
					AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
					alert.SetTitle ("No Internet connection");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please check your connection and try again");
					alert.SetPositiveButton ("OK", (ss, ee) => {
					});
					GoogleAnalyticsHelper.SendAppView(Activity);
					alert.Show();
					return;
				}

				Activity.RunOnUiThread (delegate
				{
					AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
					alert.SetTitle ("Leaving the group");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Are you sure you want to leave the group?");
					// The leave request is queued on the pool, and the activity finishes at once
					// without waiting for it. The result is never shown to the user.
					alert.SetPositiveButton ("Yes", (ss, ee) => {

						ThreadPool.QueueUserWorkItem (new WaitCallback (v => {
							LeaveTeam ();
						}));
						Activity.Finish ();
					});

					alert.SetNegativeButton ("No", (ss, ee) => {
					});

					alert.Show ();
				});
			}
			// Sent for the admin path and the confirmation path, whether or not the user then
			// confirms.
			GoogleAnalyticsHelper.SendUXClickEvent(Activity, "LeaveGroupClick");

		}

		/// <summary>
		/// The local team row is deleted only when the server reports success. Exceptions are
		/// swallowed, so a failed leave leaves the local data unchanged with no message.
		/// </summary>
		void LeaveTeam()
		{
			try {
				var response = ServiceHandler.Instance.LeaveGroup (GlobalBundle.session.SessionId, groupId.ToString ());

				if (response) {
					DatabaseHelper.DeleteTeam (groupId.ToString ());
				}
			} catch {

			}
		}

		/// <summary>
		/// The HUD is shown before the worker thread starts, and every outcome of the service call
		/// dismisses it on the UI thread. The notification cleanup runs after that whatever the
		/// response was.
		/// </summary>
		void OnAcceptInvitationClick(object sender, EventArgs e)
		{
			if(!HelperMethods.IsNetworkConnectionOn(Activity, false))
			{
				Activity.RunOnUiThread (delegate {
					AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
					alert.SetTitle ("No Internet connection");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please check your connection and try again");
					alert.SetPositiveButton ("OK", (ss, ee) => {
					});

					alert.Show();
				});
				return;
			}

			AndHUD.Shared.Show (Activity, "Loading...");


			var thread = new System.Threading.Thread (delegate () {
				bool response = false;

				try {
					// A thrown exception leaves response false, so the button is not switched; on
					// that path only the HUD is dismissed.
					response = ServiceHandler.Instance.AcceptInvitation (GlobalBundle.session.SessionId, groupId.ToString () );
				} catch {

				}
				if (response) {
					Activity.RunOnUiThread (delegate {

						AndHUD.Shared.Dismiss ();

						leaveGroupText.Text = "Leave team";
						leaveGroup.SetImageResource (Resource.Drawable.close_icon);
						leaveGroup.SetColorFilter (new Color (255, 0, 0));
						// Swapping handlers means the next tap on the same button leaves the team
						// instead of accepting again.
						leaveGroup.Click -= OnAcceptInvitationClick;
						leaveGroup.Click += OnLeaveGroupClick;
					});

					// The row is written only when the loaded team has an admin id. goalTypes is
					// only filled once FillGoals has run.
					if (group.AdminId.HasValue) {
						DatabaseHelper.InsertTeam (new DbMiniGroup {
							GroupId = groupId,
							AdminId = group.AdminId.Value,
							Name = group.Name,
							MembersCount = group.MemberCount,
							GroupPicThumbnail = group.PopulationPic,
							GoalTypes = goalTypes,
							IsMsgBoardLocked = (group.MsgBoardLocked)
						});
					}
				} else {
					Activity.RunOnUiThread (delegate {
						AndHUD.Shared.Dismiss ();
					});
				}

				//Remove from notifications list in case it's there too...
				List<DbNotification> existingNotifications = DatabaseHelper.GetNotifications ();
				// Only notifications of one type id are checked for this team.
				List<DbNotification> filtered = existingNotifications.Where (item => item.NotificationTypeID == 15).ToList ();

				if (filtered != null && filtered.Count > 0) {
					
					// Matches a notification through the group id parsed from its CallbackParams.
					// The first match is the only one removed.
					DbNotification currentNotification = filtered.FirstOrDefault (item => GetTargetGroupId (item) == groupId);

					if (currentNotification != null) {
							
							try {
								var deleteNotificationRes = ServiceHandler.Instance.DeleteNotification (GlobalBundle.session.SessionId, currentNotification.NotificationID.ToString ());

						if (deleteNotificationRes) {

							// The local list is rewritten only after the server confirms the
							// delete, so a failed delete keeps the notification locally.
							existingNotifications.Remove (currentNotification);

							DatabaseHelper.DeleteAndInsertNotificationsInDB (existingNotifications);
						}
						} catch { }
					}
				}
			});
			thread.Start ();
		}

		/// <summary>
		/// Mirrors the accept flow: the HUD is shown, a worker thread calls JoinGroup, and success
		/// stores the local row and rewires the button to the leave handler. Any failure, including
		/// an exception, only dismisses the HUD.
		/// </summary>
		void OnJoinTeamClick(object sender, EventArgs e)
		{
			if(!HelperMethods.IsNetworkConnectionOn(Activity, false))
			{
				Activity.RunOnUiThread (delegate {
					AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
					alert.SetTitle ("No Internet connection");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please check your connection and try again");
					alert.SetPositiveButton ("OK", (ss, ee) => {
					});

					alert.Show();
				});
				return;
			}

			AndHUD.Shared.Show (Activity, "Loading...");

			var thread = new System.Threading.Thread (delegate () {
				bool isMember = false;

				try {
					isMember = ServiceHandler.Instance.JoinGroup (GlobalBundle.session.SessionId, GlobalBundle.localUser.UserId.ToString(), groupId.ToString ());
				} catch {
				}

				// The local team row is written before the UI switches to the leave state. On
				// failure only the HUD is dismissed.
				if (isMember) {
					if (group.AdminId.HasValue) {
						DatabaseHelper.InsertTeam (new DbMiniGroup {
							GroupId = groupId,
							AdminId = group.AdminId.Value,
							Name = group.Name,
							MembersCount = group.MemberCount,
							GroupPicThumbnail = group.PopulationPic,
							GoalTypes = goalTypes,
							IsMsgBoardLocked = (group.MsgBoardLocked)
						});
					}

					Activity.RunOnUiThread (delegate {

						AndHUD.Shared.Dismiss ();

						leaveGroupText.Text = "Leave team";
						leaveGroup.SetImageResource (Resource.Drawable.close_icon);
						leaveGroup.SetColorFilter (new Color (255, 0, 0));
						leaveGroup.Click -= OnJoinTeamClick;
						leaveGroup.Click += OnLeaveGroupClick;
					});
				} else {
					Activity.RunOnUiThread (delegate {
						AndHUD.Shared.Dismiss ();
					});
				}
			});
			thread.Start ();
		}

		void OnInviteFriendsClick(object sender, EventArgs e)
		{
			// Converts the member ids to Java Integer because PutIntegerArrayListExtra takes a
			// list of that type.
			var membersList = members.Select (member => (Integer)member.User.UserId).ToList ();

			Intent intent = new Intent (Activity, typeof(AddFriendsToTeam));
			// Falls back to the requested id if the team data did not load.
			intent.PutExtra ("groupId", group.PopulationId ?? groupId);
			intent.PutIntegerArrayListExtra ("membersList", membersList);
			// Opens the friends screen in add mode, with the current member ids passed for its
			// use.
			intent.PutExtra ("isRemoveFriends", false);
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent(Activity, "InviteFriendsClick");

		}

		/// <summary>
		/// Asks for confirmation, then runs the delete on a task. Whether the server returns true
		/// or false, the HUD is dismissed and the activity finishes. Only an exception keeps the
		/// screen open and shows an error alert.
		/// </summary>
		void OnDeleteGroupClick(object sender, EventArgs e)
		{
			if(!HelperMethods.IsNetworkConnectionOn(Activity, false))
			{
				AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
				alert.SetTitle ("No Internet connection");
				alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				alert.SetMessage ("Please check your connection and try again");
				alert.SetPositiveButton ("OK", (ss, ee) => {
				});
				GoogleAnalyticsHelper.SendAppView(Activity);
				alert.Show();
				return;
			}

			AlertDialog.Builder builder = new AlertDialog.Builder (Activity);
			builder.SetTitle ("Deleting the group");
			builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
			builder.SetMessage ("Are you sure you want to delete the group?");
			builder.SetPositiveButton ("Yes", (ss, ee) => {
				Task.Factory.StartNew (delegate {
					AndHUD.Shared.Show (Activity, "Loading...");
					try
					{
						var deleted = ServiceHandler.Instance.DeletePopulation (GlobalBundle.session.SessionId, group.PopulationId.ToString ());

						if (deleted)
						{
							// The local row is deleted on its own thread and not awaited, so the
							// activity may finish before the deletion completes.
							System.Threading.Thread thread = new System.Threading.Thread (delegate () {
								DatabaseHelper.DeleteTeam (groupId.ToString ());
							});
							thread.Start ();
							
							AndHUD.Shared.Dismiss (Activity);
						}
						else
						{
							AndHUD.Shared.Dismiss (Activity);
						}

						
						Activity.Finish ();
					}
					catch (System.Exception)
					{
						Activity.RunOnUiThread (delegate {
							AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
							alert.SetTitle ("Can not delete the team");
							alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
							alert.SetMessage ("Something went wrong");
							alert.SetPositiveButton ("OK", (ss1, ee1) => {
							});

							alert.Show ();
						});
					}
				});
			});

			builder.SetNegativeButton ("No", (ss, ee) => {
			});

			builder.Show ();
		}

		/// <summary>
		/// After confirmation, this fetches the team's goal settings, saves them locally, reads
		/// back the settings and all eleven goal types, and pushes them to the cloud. A null
		/// settings result does nothing beyond dismissing the HUD.
		/// </summary>
		void OnUseTeamGoalsClick(object sender, EventArgs e)
		{
			AlertDialog.Builder alert1 = new AlertDialog.Builder (Activity);
			alert1.SetTitle ("Use team goals");
			alert1.SetIcon (Android.Resource.Drawable.IcDialogAlert);
			alert1.SetMessage ("Your goals will be replaced with selected team goals. Do you want to proceed?");
			alert1.SetPositiveButton ("Ok", (ss, ee) => {
				List<GoalSettings> goalSettings = null;
				Task.Factory.StartNew (delegate {
					AndHUD.Shared.Show (Activity, "Processing...");
					try
					{
						goalSettings = ServiceHandler.Instance.GetPopulationsGoalSettings (GlobalBundle.session.SessionId, groupId.ToString ());

						if (goalSettings != null)
						{
							// The local save comes first because the values pushed to the cloud
							// are read back from the database below.
							MeasurementsHelper.SaveGoals (goalSettings);
							DBDirtyFlags dbDirtyFlags = DatabaseHelper.GetDirtyFlags ();
							DbGoalSettings dbGoalSettings = DatabaseHelper.GetGoalSettings ();
							DbGoal stepsGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.Steps);
							DbGoal hydrationGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.Hydration);
							DbGoal caloriesBurnGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.CalorieBurn);
							DbGoal activityGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.Activity);
							DbGoal sleepGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.Sleep);
							DbGoal weightGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.Weight);
							DbGoal nutritionGrainGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.NutritionGrain);
							DbGoal nutritionFruitGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.NutritionFruit);
							DbGoal nutritionDairyGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.NutritionDairy);
							DbGoal nutritionVegetableGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.NutritionVegetable);
							DbGoal nutritionProteinGoal = DatabaseHelper.GetGoals (DBEnums.GoalType.NutritionProtein);

							bool isSaved = MeasurementsHelper.SaveGoalsOnCloud (dbGoalSettings, 
								stepsGoal, hydrationGoal, caloriesBurnGoal,
								activityGoal, sleepGoal, weightGoal,
								nutritionGrainGoal, nutritionFruitGoal, nutritionDairyGoal,
								nutritionVegetableGoal, nutritionProteinGoal,
								GlobalBundle.IsNutritionGoalsSet, mActivity);
							
							if (isSaved)
							{
								// The dirty flag is cleared only after the cloud save succeeds, so
								// a failed push leaves the local goals marked as unsynced.
								dbDirtyFlags.IsGoalDirty = false;
								DatabaseHelper.InsertOrUpdateDirtyFlags (dbDirtyFlags);
								GlobalBundle.dbAllGoalSettings = dbGoalSettings;
								// The global goal caches are refreshed from the database so that
								// other screens show the team goals.
								GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals ();
								Activity.RunOnUiThread (delegate {
									AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
									alert.SetTitle ("Use team goals");
									alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
									alert.SetMessage ("Use team goals successfully!");
									alert.SetPositiveButton ("OK", (ss1, ee1) => {
									});

									alert.Show ();
								});
							}
							else
							{
								Activity.RunOnUiThread (delegate {
									Toast.MakeText (Activity, "Couldn't use team goals.", ToastLength.Long)
										.Show ();

									// On a failed cloud save, the locally saved team goals stay in
									// place and the activity closes.
									Activity.Finish ();
								});
							}
						}
					}
					catch (System.Exception ex)
					{
						Activity.RunOnUiThread (delegate {
							AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
							alert.SetTitle ("We have a problem");
							alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
							alert.SetMessage (ex.Message);
							alert.SetPositiveButton ("OK", (ss1, ee1) => {
								// The exception alert closes the activity only when the user
								// presses OK.
								Activity.Finish ();
							});

							alert.Show ();
						});
					}
					// Runs after both success and failure, because the catch above handles every
					// exception.
					AndHUD.Shared.Dismiss ();
				});
			});

			alert1.SetNegativeButton ("Cancel", (ss, ee) => {
			});

			alert1.Show ();
		}

		/// <summary>
		/// Takes the text after the last ':' in CallbackParams and parses it as an int. For
		/// example, "x:y:42" gives 42, and text with no colon is parsed whole. A null notification
		/// gives 0, and non-numeric text makes int.Parse throw FormatException. The local groupId
		/// shadows the field.
		/// </summary>
		int GetTargetGroupId(DbNotification currentNotification)
		{
			int groupId = 0;

			if (currentNotification != null)
			{
				string callbackParamsValue = currentNotification.CallbackParams;
				var callbackParamsList = callbackParamsValue.Split (new char[] { ':' }).ToList ();
				string groupIdStr = callbackParamsList [callbackParamsList.Count - 1];
				groupId = int.Parse (groupIdStr);
			}

			return groupId;
		}
	}
}
