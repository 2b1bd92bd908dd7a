/*
 * Hosts the networking tab: a Friends and a Teams button swap a child fragment into one container,
 * with the Add button and a notification counter beside them. Choosing Friends blanks the Add
 * button, while choosing Teams labels it "Create", sets the static isFromNetworkTab flag and makes
 * Add open team creation. The notification button shows how many stored notifications have not
 * been deleted by the current user and opens the notifications screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalriVel;
using AndroidHUD;
using System.Threading.Tasks;
using Android.Util;

namespace DalveTia
{
    public class NetworkingFragment: Fragment
    {
        LinearLayout friendsBtn;
        TextView friendsLabel;

        LinearLayout teamsBtn;
        TextView teamsLabel;

        Button addButton;

        Button notificationsButton;

        /// <summary>
        /// True while the Friends tab is selected; it decides what the Add button does and how
        /// OnResume labels it.
        /// </summary>
        private bool isFriendFragmentActive;

        /// <summary>
        /// Static, so other classes can tell whether Teams was opened from this tab; OnStop clears
        /// it.
        /// </summary>
        public static bool isFromNetworkTab = false;

        public NetworkingFragment()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.NetworkingScreen, container, false);

            friendsBtn = (LinearLayout)rootView.FindViewById(Resource.Id.friendsButton);
            friendsLabel = (TextView)rootView.FindViewById(Resource.Id.friendsLabel);
            teamsBtn = (LinearLayout)rootView.FindViewById(Resource.Id.teamsButton);
            teamsLabel = (TextView)rootView.FindViewById(Resource.Id.teamsLabel);
            addButton = (Button)rootView.FindViewById(Resource.Id.AddButton);
          
            notificationsButton = (Button)rootView.FindViewById(Resource.Id.notificationsBtn);

            isFriendFragmentActive = true;

            // Handlers must be attached before PerformClick, because the click below is what loads
            // the Friends fragment and styles the tabs as the starting state.
            AddEvents();
            friendsBtn.PerformClick();
            
            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Restores the "Create" label when Teams is the active tab as the fragment comes back.
            if(isFriendFragmentActive == false)
            {
                addButton.Text = "Create";
            }

            Refresh();

        }

        private void AddEvents()
        {
            friendsBtn.Click += NetworkingButtonClick;
            teamsBtn.Click += NetworkingButtonClick;
            addButton.Click += AddButtonClick;
            notificationsButton.Click += NotificationsButtonClick;
        }

        private void NetworkingButtonClick(object sender, EventArgs e)
        {
            LinearLayout tabButton = (LinearLayout)sender;

            switch (tabButton.Id)
            {
                case Resource.Id.friendsButton:
                    {
                        SetFriendsBtnActive();
                        isFriendFragmentActive = true;
                        FriendsFragment friendFragment = FriendsFragment.NewInstance();
                        // CommitAllowingStateLoss lets the swap go through even after the
                        // activity's state has been saved, where a plain Commit would throw.
                        FragmentManager.BeginTransaction().Replace(Resource.Id.NetworkingFragment, friendFragment).CommitAllowingStateLoss();
                        addButton.Text = string.Empty;

                        break;
                    }
                case Resource.Id.teamsButton:
                    {
                        SetTeamsBtnActive();
                        isFriendFragmentActive = false;
                        // Raised only on the Teams path; the Friends path leaves it unchanged.
                        isFromNetworkTab = true;
                        TeamsFragment teamFragment = new TeamsFragment();
                        FragmentManager.BeginTransaction().Replace(Resource.Id.NetworkingFragment, teamFragment).CommitAllowingStateLoss();
                        addButton.Text = "Create";
                        break;
                    }
            }

            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "NetworkingButtonClick");
        }

        public override void OnStop()
        {
            isFromNetworkTab = false;

            base.OnStop();
        }

        private void AddButtonClick(object sender, EventArgs e)
        {
            // Only the Teams tab reacts to Add; on Friends the tap is just logged.
            if(isFriendFragmentActive == false)
            {
                Intent createTeamActivity = new Intent(this.Activity, typeof(DalveTia.CreateTeamActivity));
                this.StartActivity(createTeamActivity);
            }

            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "NetworkingAddButtonClick");
        }

        private void NotificationsButtonClick(object sender, EventArgs e)
        {
            // The loading overlay covers the screen until the background task below dismisses it.
            AndHUD.Shared.Show(this.Activity, "Loading...", -1, MaskType.Clear);

            var notificationsActivity = new Intent(this.Activity, typeof(DalveTia.NotificationsActivity));
          
            // The activity is started from a background task, and the overlay is dismissed on the
            // UI thread once StartActivity returns.
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        this.StartActivity(notificationsActivity);

                        this.Activity.RunOnUiThread(() =>
                            {
                                AndHUD.Shared.Dismiss(null);
                            });
                    }
                    catch (Exception ex)
                    {

                    }
                });

            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "NotificationsButtonClick");
        }

        private void SetFriendsBtnActive()
        {
            friendsBtn.Background = this.Resources.GetDrawable(Resource.Drawable.All_3_0_Highlighted);
            friendsLabel.SetTextColor(this.Resources.GetColor(Resource.Color.deepRed));
            teamsBtn.Background = this.Resources.GetDrawable(Resource.Drawable.All2_3_0);
            teamsLabel.SetTextColor(Android.Graphics.Color.White);
        }

        private void SetTeamsBtnActive()
        {
            teamsBtn.Background = this.Resources.GetDrawable(Resource.Drawable.All_3_2_Highlighted);
            teamsLabel.SetTextColor(this.Resources.GetColor(Resource.Color.deepRed));
            friendsBtn.Background = this.Resources.GetDrawable(Resource.Drawable.All_3_1);
            friendsLabel.SetTextColor(Android.Graphics.Color.White);
        }

        public void Refresh()
        {
            // Counts stored notifications whose ID is not in the user's deleted list; a null
            // notification list leaves the count at 0.
            int notificationsCount = 0;
            var notifications = DatabaseHelper.GetNotifications();
            // Deleted IDs are kept per user in one string, which is split into whole IDs before
            // matching, so an ID that appears inside a longer one is not treated as deleted.
            string deletedNotifications = UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.Delete_Notifications_Key + GlobalBundle.localUser.UserId.ToString());

            if(notifications != null)
            {
                foreach(var notification in notifications)
                {
                    // For example, with the stored string "3;12" and notification IDs 1, 2, 3, 12
                    // and 123, the split gives "3" and "12", so 1, 2 and 123 are counted and the
                    // button shows 3.
                    if(deletedNotifications.Split(';').Contains(notification.NotificationID.ToString()) == false)
                    {
                        notificationsCount++;
                    }
                }
            }

            notificationsButton.Text = notificationsCount.ToString();
        }
    }
}
