/*
 * Shows a list of friends to invite to a team, or a list of team members to remove, and sends the
 * chosen changes when the close button is pressed. OnCreate calls SetVariables, which reads the
 * group id, the current member ids and the mode from the intent extras. It then builds the display
 * rows and a parallel DbFriend list for AddFriendToTheTeamAdapter. The chosen user ids are kept in
 * friendsToAddToTheTeam. OnOptionsItemSelected reads that list on a worker thread and either
 * invites everyone in one call or removes members one by one, updating the team data in
 * GlobalBundle and the local database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalriVel;
using Android.Content;
using static GalriVel.Filters;
using DalveTia.Activities;
using AndroidHUD;

namespace DalveTia
{
    [Activity(Label = "AddFriendsToTeam", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AddFriendsToTeam : BaseActivity
    {

        #region Variables

        ListView friendsList;
        List<AddFriendTableItem> friendsItems;
        private int groupId;

        /// <summary>
        /// User id strings chosen on this screen. The close button sends them as invites, or as
        /// members to remove when isRemoveFriends is true; an empty list sends nothing.
        /// </summary>
        public List<string> friendsToAddToTheTeam = new List<string>();
        /// <summary>
        /// Set from the "isRemoveFriends" extra in SetVariables; false means invite mode.
        /// </summary>
        public bool isRemoveFriends = false;

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AddFriendsToTeam);

            ActionBar.SetCustomView(Resource.Layout.MyCommunity);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            // With home-as-up enabled, the up button reaches OnOptionsItemSelected and falls to
            // the plain Finish branch, so nothing is sent.
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            // Must run before the title is chosen, because SetVariables is what reads
            // isRemoveFriends from the intent.
            SetVariables();

            if (!isRemoveFriends)
            {
                FindViewById<TextView>(Resource.Id.txtTitle).Text = "Invite Friends";
            }
            else
            {
                FindViewById<TextView>(Resource.Id.txtTitle).Text = "Team members";
            }



			GoogleAnalyticsHelper.SendAppView (this);
        }

		protected override void OnStart()
		{
			base.OnStart ();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop()
		{
			base.OnStop ();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

        protected override void OnPause()
        {
            base.OnPause();
            // Set false here and true in OnResume, so it follows whether this screen is in the
            // foreground.
            isVisible = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            isVisible = true;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.action_bar_close_button, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the close button sends changes; any other item, including up, just closes the
            // screen.
            if (item.ItemId == Resource.Id.close_button)
            {
                AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Black, null);

                // The service calls block, so they run on a new thread. An exception here is
                // caught and the HUD is still dismissed.
                Thread newThread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        // Invite mode sends every selected id, with the group id as a string, in a
                        // single call.
                        if (friendsToAddToTheTeam != null && friendsToAddToTheTeam.Count > 0 && !isRemoveFriends)
                        {
                            ServiceHandler.Instance.InviteUsers(GlobalBundle.session.SessionId, friendsToAddToTheTeam, this.groupId.ToString());
                        }
                        else if (friendsToAddToTheTeam != null && friendsToAddToTheTeam.Count > 0 && isRemoveFriends)
						{
							// Counts only the removals the service confirms, so the stored count
							// drops by the real number removed. For example, three selected and
							// two confirmed reduces it by 2.
							var numberMebersToRemove = 0;

							foreach(var member in friendsToAddToTheTeam)
							{
                                bool removed = ServiceHandler.Instance.RemoveMember(GlobalBundle.session.SessionId, member, groupId.ToString());
                                if (removed)
                                {
									numberMebersToRemove ++;

									// Ids are compared as strings, because the selected ids are
									// strings while the stats hold numeric user ids.
									GlobalBundle.teamToEditUserGoalMiniStat.RemoveAll(itemMember => itemMember.User.UserId.ToString() == member);

									// Keeps the cached team size in step with each confirmed
									// removal.
									GlobalBundle.teamToEditPopulation.MemberCount --;
                                }
							}

							if(numberMebersToRemove > 0)
							{
								DatabaseHelper.ReduceTeamMemberCount(groupId, numberMebersToRemove);
							}
                        }

						// Reached only when no call threw, so the screen closes once the changes
						// went through or when nothing was selected.
						Finish ();
                    }
                    catch (Exception)
                    {
                        // The screen stays open so the user can try again.
                    }

					// Runs whether or not a call threw, so the HUD is dismissed in both cases.
					this.RunOnUiThread(() => {AndHUD.Shared.Dismiss(null);});


                }));
                newThread.Start();
            }
            else
            {
            	Finish();
            }
            return true;
        }

        #region Private Methods

        /// <summary>
        /// Without extras, groupId stays 0 and no friends are excluded as existing members.
        /// </summary>
        private void SetVariables()
        {
            Bundle extras = Intent.Extras;
            List<int> membersList = new List<int>();

            if (extras != null)
            {
                this.groupId = extras.GetInt("groupId");
                var membersListCast = extras.GetIntegerArrayList("membersList");

                // Java Integer values are unboxed to int so that Contains can compare them with
                // DbFriend.UserId.
                foreach(Java.Lang.Integer memberId in membersListCast)
                {
                    membersList.Add((int)memberId);
                }

            }

            this.isRemoveFriends = extras.GetBoolean("isRemoveFriends");
            friendsList = FindViewById<ListView>(Resource.Id.lstFriends);

            if (!isRemoveFriends)
            {
                friendsItems = new List<AddFriendTableItem>();
                // Invite mode lists the stored friends who aren't already members of the team.
                var friendsTemp = DatabaseHelper.GetFriends().Where(item => !membersList.Contains(item.UserId)).ToList();

                foreach (DbFriend item in friendsTemp)
                {
                    // friendsTemp already leaves out friends in the team, so the rows and
                    // friendsTemp stay index-aligned for the adapter.
                    if (!membersList.Contains(item.UserId))
                    {
                        friendsItems.Add(new AddFriendTableItem()
                        {
                            Heading = item.ProfileName,
                            SubHeading = item.About,
                            ImageResource = item.UserPicThumbnail
                        });
                    }
                }

                // The adapter gets the rows and friendsTemp in the same order, so a row position
                // selects the matching friend.
                friendsList.Adapter = new AddFriendToTheTeamAdapter(this, friendsItems, friendsTemp);
            }
            else
            {
                friendsItems = new List<AddFriendTableItem>();
                // Remove mode builds DbFriend entries that hold only a UserId, which is enough for
                // the adapter to map each row to a member id.
                var friendsTemp = new List<DbFriend>();

                if (GlobalBundle.teamToEditUserGoalMiniStat != null)
                {
                    foreach (var member in GlobalBundle.teamToEditUserGoalMiniStat)
                    {
						// The local user is not listed, so only other members can be chosen for
						// removal.
						if(GlobalBundle.localUser.UserId != member.User.UserId)
						{
	                        friendsItems.Add(new AddFriendTableItem()
	                        {
	                            Heading = member.User.ProfileName,
	                            SubHeading = member.User.About,
	                            ImageResource = member.User.UserPicThumbnail
	                        });

	                        DbFriend friendAux = new DbFriend()
	                        {
	                            UserId = member.User.UserId
	                        };

	                        friendsTemp.Add(friendAux);
						}
                    }
                }

                friendsList.Adapter = new AddFriendToTheTeamAdapter(this, friendsItems, friendsTemp);
            }

        }

        #endregion
    }
}
