/*
 * Shows one team in three action-bar tabs (details, members and message board), each backed by a
 * fragment built from the group id, membership status and flags in the launching intent's extras.
 * OnCreate reads the extras, then either shows a no-connection dialog that closes the screen or
 * builds the fragments on a background task and adds the tabs on the UI thread. OnResume rebuilds
 * fragments and tabs whenever fragments already exist. Tab selection swaps the chosen fragment
 * into the frame and restyles the icons. The menu offers editing to the admin; any other item
 * clears GlobalBundle's team state and closes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Gms.Analytics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using DalveTia.Activities;

namespace DalveTia
{
    [Activity(Label = "TeamDetailsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TeamDetailsActivity : BaseActivity
    {
        /// <summary>
        /// Indexed by tab position: 0 is details, 1 is members and 2 is messages. Assigned on a
        /// background task and read by the tab handler on the UI thread.
        /// </summary>
        Fragment[] _fragments;
        int groupId;
        bool isMsgBoardLocked;
        int adminId;
        /// <summary>
        /// Compared against DBEnums.MembershipStatus values to decide which tabs may load their
        /// fragment; read from the extra named usersStatus.
        /// </summary>
        int userStatus;
        /// <summary>
        /// Lets the very first tab selection load the details fragment whatever the membership
        /// status; cleared after any selection.
        /// </summary>
        bool isFirstTime = true;
        bool isPublic;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.TeamsTab);
            ActionBar.SetCustomView(Resource.Layout.StandardActivityHeader);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);

            //Display the back arrow button in the ActionBar
            ActionBar.SetDisplayHomeAsUpEnabled(true);


            //Show my custom title bar
            ActionBar.SetDisplayShowTitleEnabled(false);


            FindViewById<TextView>(Resource.Id.ActivityHeader_TextView_Title).Text = "Team Name";
            ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;
            // Get data from Intent
            Bundle extras = Intent.Extras;
            // Without extras, every field keeps its default of 0 or false and the title stays Team
            // Name.
            if (extras != null)
            {
                groupId = extras.GetInt("groupId");
                isMsgBoardLocked = extras.GetBoolean("isMsgBoardLocked");
                adminId = extras.GetInt("adminId");
                FindViewById<TextView>(Resource.Id.ActivityHeader_TextView_Title).Text = extras.GetString("groupName");
                userStatus = extras.GetInt("usersStatus");
                isPublic = extras.GetBoolean("isPublic");

            }
            // When offline, no fragments are built, so _fragments stays null and later OnResume
            // calls skip the reload as well.
            if (!HelperMethods.IsNetworkConnectionOn(this))
            {
                RunOnUiThread(() =>
                {
                    var builder = new Android.App.AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                        Finish();
                        return;
                    });
                    AndHUD.Shared.Dismiss();
                    builder.Show();
                });
            }
            else
            {
               
                RunOnUiThread(() =>
                {
                    AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null);
                });
               // Fragments are built before any tab exists because adding the first tab selects
               // it, and the handler indexes _fragments at once.
               Task.Factory.StartNew(() =>
                {
                        _fragments = new Fragment[]
                        {
                        TeamDetailsFragment.NewInstance(groupId,userStatus, isPublic),
                        TeamMembersFragment.NewInstance(groupId,userStatus, isPublic),
                        TeamMessagesFragment.NewInstance(groupId,isMsgBoardLocked,adminId, userStatus, isPublic)
                        };
                        // Tabs are added in the same order as the array, so each tab's position
                        // matches its fragment's index.
                        RunOnUiThread(() =>
                        {
                            AddTabToActionBar(Resource.Drawable.TeamsDetails_MyTeam);
                            AddTabToActionBar(Resource.Drawable.TeamsDetails_Members);
                            AddTabToActionBar(Resource.Drawable.TeamsDetails_MessagesBoard);
                            AndHUD.Shared.Dismiss();

                        });
                });
            }
            // Sent on both branches, whether or not a connection was found.
            GoogleAnalyticsHelper.SendAppView(this);
        }
        protected override void OnStart()
        {
            base.OnStart();
            // Paired with the stop report in OnStop.
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);

        }
        protected override void OnStop()
        {
            base.OnStop();
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        protected override void OnResume()
        {

            base.OnResume();
            // Skips the reload when OnCreate's task has not yet filled _fragments, which also
            // covers the offline start, or when no network is available.
            if (_fragments != null && _fragments.Length > 0 && HelperMethods.IsNetworkAvailable(this))
            {
                
                RunOnUiThread(() =>
                {
                    AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null);
                    // The title takes the name from GlobalBundle.teamToEditPopulation when it is
                    // set; OnOptionsItemSelected nulls it on the way out.
                    if(GlobalBundle.teamToEditPopulation!=null)
                        FindViewById<TextView>(Resource.Id.ActivityHeader_TextView_Title).Text = GlobalBundle.teamToEditPopulation.Name;


                });
                Task.Factory.StartNew(() =>
                {
                    // When the network is unreachable, the overlay is dismissed and a warning
                    // shown, and the existing tabs and fragments are left as they were.
                    if (!HelperMethods.IsNetworkReachable())
                    {
                        RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss();
                            AlertDialog.Builder alertbuilder = new AlertDialog.Builder(this);
                            alertbuilder.SetTitle("Warning");
                            alertbuilder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            alertbuilder.SetMessage("Can't get team details. Please check your internet connection and try again!");
                            alertbuilder.SetPositiveButton("OK", (ss, ee) =>
                            {
                                return;
                            });
                            alertbuilder.Show();
                        });
                        return;
                    }
                    // Fresh fragment instances replace the old ones before the tabs are rebuilt.
                    _fragments = new Fragment[]
                    {
                        TeamDetailsFragment.NewInstance(groupId,userStatus, isPublic),
                        TeamMembersFragment.NewInstance(groupId,userStatus, isPublic),
                        TeamMessagesFragment.NewInstance(groupId,isMsgBoardLocked,adminId, userStatus, isPublic)
                    };
                    RunOnUiThread(() =>
                    {
                        // Clearing first keeps the bar at three tabs instead of adding three more
                        // on each resume. Re-adding the first tab selects it and loads its new
                        // fragment.
                        ActionBar.RemoveAllTabs();
                        AddTabToActionBar(Resource.Drawable.TeamsDetails_MyTeam);
                        AddTabToActionBar(Resource.Drawable.TeamsDetails_Members);
                        AddTabToActionBar(Resource.Drawable.TeamsDetails_MessagesBoard);
                        AndHUD.Shared.Dismiss();

                    });
                });
            }
        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            
            // The edit menu is offered only when the signed-in user's id matches adminId from the
            // extras; GlobalBundle.localUser must be set here.
            if (adminId==GlobalBundle.localUser.UserId)
                MenuInflater.Inflate(Resource.Menu.EditTeamMenu, menu);
            else
                MenuInflater.Inflate(Resource.Menu.EmptyMenu, menu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Opens the edit screen without finishing, so this activity resumes afterwards and
            // OnResume rebuilds its tabs.
            if (item.ItemId == Resource.Id.EditTeam)
            {
                var intentToEditTeam = new Android.Content.Intent(this, typeof(EditTeamActivity));
                this.StartActivity(intentToEditTeam);
                return true;
            }
            else
            {
                ActionBar.RemoveAllTabs();// Need to reset tabs only if you back from here. Otherwise it may create empty tabs when from other menu items
                // Any other item, including the home arrow enabled in OnCreate, clears the shared
                // team state kept in GlobalBundle before finishing.
                if (GlobalBundle.teamToEditUserGoalMiniStat != null)
                    GlobalBundle.teamToEditUserGoalMiniStat.Clear();

                GlobalBundle.teamToEditPopulation = null;

                if (GlobalBundle.editTeamGoalSettings != null)
                    GlobalBundle.editTeamGoalSettings.Clear();

                Finish();
                return true;
            }

        }

        /// <summary>
        /// Every tab shares one selection handler, which tells tabs apart by position, that is, by
        /// the order of these calls.
        /// </summary>
        private void AddTabToActionBar(int iconResourceId)
        {
            var tab = this.ActionBar.NewTab();
            tab.SetIcon(iconResourceId);
            tab.TabSelected += TabOnTabSelected;
            this.ActionBar.AddTab(tab);
            
        }

        void TabOnTabSelected(object sender, ActionBar.TabEventArgs tabEventArgs)
        {
            var tab = (ActionBar.Tab)sender;
            // _fragments must already hold three entries, since this lookup runs on every
            // selection.
            var fragment = this._fragments[tab.Position];
            // While the first tab is being added it is the only tab, so this guard keeps
            // GetTabAt(1) and GetTabAt(2) from being called before those tabs exist.
            if (ActionBar.TabCount > 1)
            {
                if (tab.Position == 0)
                {
                    ActionBar.GetTabAt(0).SetIcon(Resource.Drawable.TeamsDetails_MyTeam);
                    ActionBar.GetTabAt(1).SetIcon(Resource.Drawable.TeamsDetails_Members);
                    ActionBar.GetTabAt(2).SetIcon(Resource.Drawable.TeamsDetails_MessagesBoard);
                }
                else
                    if (tab.Position == 1 && (isPublic || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Requested || userStatus == (int)DBEnums.MembershipStatus.Admin))
                {
                    // The members and messages tabs change icons only for public teams or for
                    // Confirmed, Requested or Admin members; otherwise the icons stay as they
                    // were.
                    ActionBar.GetTabAt(0).SetIcon(Resource.Drawable.TeamsDetails_MyTeamNotSelected);
                    ActionBar.GetTabAt(1).SetIcon(Resource.Drawable.TeamsDetails_MembersSelected);
                    ActionBar.GetTabAt(2).SetIcon(Resource.Drawable.TeamsDetails_MessagesBoard);
                }
                else
                    if (tab.Position == 2 && (isPublic || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Requested || userStatus == (int)DBEnums.MembershipStatus.Admin))
                {
                    ActionBar.GetTabAt(0).SetIcon(Resource.Drawable.TeamsDetails_MyTeamNotSelected);
                    ActionBar.GetTabAt(1).SetIcon(Resource.Drawable.TeamsDetails_Members);
                    ActionBar.GetTabAt(2).SetIcon(Resource.Drawable.TeamsDetails_MessagesBoardSelected);
                }
                
            }
            // The fragment is swapped in only when allowed. On a private team with any other
            // status, tapping members or messages keeps the previous fragment on screen, and tab 0
            // loads only on the first selection.
            if ((tab.Position == 0 && (isFirstTime || userStatus == (int)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Requested || userStatus == (int)DBEnums.MembershipStatus.Confirmed || isPublic)) ||  // when first time pass already loaded fragment with values
                (tab.Position == 1 || tab.Position == 2) && (isPublic || userStatus == (int)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Requested || userStatus == (int)DBEnums.MembershipStatus.Confirmed))
                tabEventArgs.FragmentTransaction.Replace(Resource.Id.frameLayout, fragment);

            // Cleared after the first selection, including the one fired by adding the first tab,
            // so tab rebuilds in OnResume do not get this pass.
            isFirstTime = false;
           
        }
    }
}
