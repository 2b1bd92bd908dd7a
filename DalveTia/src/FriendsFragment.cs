/*
 * Shows the user's friends in a list. It reads them from the local database and refreshes them
 * from the server on a background task. OnAttach keeps the host activity, OnActivityCreated wires
 * up the views and the search box, and OnResume chooses between a server fetch and a local redraw.
 * Both paths end in refreshListFriend, which rebuilds row items from the shared friends list and
 * hands them to FriendsFragmentAdapter. A tap indexes back into that same friends list by
 * position, and GetInstance returns the last fragment that reached OnActivityCreated.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalriVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalveTia
{
    public class FriendsFragment : Fragment
    {
        /// <summary>
        /// Set in OnActivityCreated, so GetInstance returns null until a fragment has reached that
        /// point, and the most recent such fragment after that.
        /// </summary>
        private static FriendsFragment friendsFragment = null;

        ListView listView;
        List<FriendsTableItem> items;
        RelativeLayout loadingFriendsRelativeLayout;
        private ImageView spinnerImageView;
        private Activity mActivity;
        private Android.Views.Animations.Animation spinnerAnimation;
        /// <summary>
        /// Shared by the UI thread and the fetch task: the task replaces the whole list, and list
        /// view row positions index into it.
        /// </summary>
        List<DbFriend> friends = new List<DbFriend>();
        /// <summary>
        /// True while a server fetch is running; it is cleared on the UI thread only after the list
        /// has been redrawn.
        /// </summary>
        bool isGettingData;

        public FriendsFragment()
        {
        }

        public static FriendsFragment NewInstance()
        {
            return new FriendsFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.FriendsFragment, container, false);
        }

        public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            listView = View.FindViewById<ListView>(Resource.Id.listView1);
            loadingFriendsRelativeLayout = View.FindViewById<RelativeLayout>(Resource.Id.loadingFriendsProgressRelativeLayout);
            spinnerImageView = (ImageView)View.FindViewById(Resource.Id.spinner);
            // mActivity is already set here because OnAttach runs before OnActivityCreated in the
            // fragment lifecycle.
            spinnerAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(mActivity, Resource.Drawable.anim_rotate);
            spinnerImageView.StartAnimation(spinnerAnimation);

            EditText txtSearch = View.FindViewById<EditText>(Resource.Id.searchText);
            // The search box does no filtering here; lifting a finger on it opens
            // AddFriendsActivity instead.
            txtSearch.Touch += (object sender, View.TouchEventArgs e) =>
            {
                if (e.Event.Action == MotionEventActions.Up)
                {
                    Intent intent = new Intent(this.Activity, typeof(AddFriendsActivity));
                    StartActivity(intent);
                }
            };

            friendsFragment = this;
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            mActivity = activity;
        }

        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The details screen opens only when a connection is available; otherwise a dialog
            // explains that nothing was opened.
            if (HelperMethods.IsNetworkConnectionOn(this.Activity, false))
            {
                // RelationshipToUser is read with .Value, so a friend with it null throws here and
                // no details screen opens.
                try
                {
                    Intent intent = new Intent(this.Activity, typeof(FriendDetailsActivity));
                    // The tapped position maps onto friends because refreshListFriend adds one row
                    // per friend, in the same order.
                    intent.PutExtra("friendId", friends[e.Position].UserId);
                    intent.PutExtra("friendName", friends[e.Position].ProfileName);
                    intent.PutExtra("relationshipToUser", (int)friends[e.Position].RelationshipToUser.Value);
                    intent.PutExtra("userPicThumbnail", friends[e.Position].UserPicThumbnail);
                    // A missing score is sent as 0.
                    intent.PutExtra("score", (double)(friends[e.Position].Score ?? 0));
                    StartActivity(intent);
                }
                catch { }
            }
            else
            {
                this.Activity.RunOnUiThread(delegate
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
                        builder.SetTitle("No Internet connection");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Please check your connection and try again");
                        builder.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee) { });

                        // Any progress HUD still on screen is dismissed before the alert is shown.
                        AndroidHUD.AndHUD.Shared.Dismiss();
                        builder.Show();
                    });
            }

            // Sent for every tap, whether or not the details screen opened.
            GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "FriendsListViewClick");
        }

        public static FriendsFragment GetInstance()
        {
            return friendsFragment;
        }

        public void GetFriendsFromServer()
        {
            // Returns at once if a fetch is already running, so repeated resumes do not start
            // overlapping requests.
            if (isGettingData)
            {
                return;
            }
            isGettingData = true;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Server results are copied into DbFriend records and written over the stored
                    // friends, then read back from the database so the list shows what was saved.
                    var friendsFromServer = ServiceHandler.Instance.GetFriends(GlobalBundle.session.SessionId).Select(friend => new DbFriend()
                    {
                        UserId = friend.UserId,
                        ProfileName = friend.ProfileName,
                        UserPicThumbnail = friend.UserPicThumbnail,
                        About = friend.About,
                        Score = friend.Score,
                        RelationshipToUser = friend.RelationshipToUser
                    }).ToList();

                    DatabaseHelper.DeleteAndInsertFriendsInDB(friendsFromServer);
                    friends = DatabaseHelper.GetFriends();
                }
                catch
                {
                    // On failure, friends keeps its previous contents; the warning appears only
                    // while the activity is still alive.
                    if (mActivity != null && !mActivity.IsFinishing)
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(mActivity);
                            builder.SetTitle("Warning");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage("Get friend list failed, please try again later.");
                            builder.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee) { });
                            builder.Show();
                        });
                    }
                }
            }).ContinueWith(task =>
            {
                // Runs after the task whether or not the fetch worked, so in both cases the list
                // is redrawn and the guard flag is released on the UI thread.
                mActivity.RunOnUiThread(() =>
                {
                    refreshListFriend();
                    isGettingData = false;
                });
            });
        }

        public override void OnResume()
        {
            base.OnResume();
            // Friends are read from the database first, so a later redraw has local data even if
            // the server fetch fails.
            items = new List<FriendsTableItem>();
            friends = DatabaseHelper.GetFriends();

            // isFromNetworkTab acts as a one-shot flag: when it is set, this resume skips the
            // server fetch and clears the flag, so the next resume fetches again if online.
            if (HelperMethods.IsNetworkConnectionOn(this.Activity, false)
                && NetworkingFragment.isFromNetworkTab == false)
            {
                // The list is not redrawn until this fetch completes and its continuation runs.
                GetFriendsFromServer();
            }
            else
            {
                NetworkingFragment.isFromNetworkTab = false;
                refreshListFriend();
            }
        }

        /// <summary>
        /// Reloads from the database without contacting the server; any exception is swallowed and
        /// the views stay as they were.
        /// </summary>
        public void UpdateFriends()
        {
            try
            {
                friends = DatabaseHelper.GetFriends();
                refreshListFriend();
            }
            catch { }
        }

        private void refreshListFriend()
        {
            // A null list leaves the views untouched; an empty list hides both the list and the
            // loading layout; otherwise the rows are rebuilt.
            if (friends == null)
            {
                return;
            }

            if (friends.Count > 0)
            {
                if (items == null)
                {
                    items = new List<FriendsTableItem>();
                }
                else
                {
                    items.Clear();
                }
                foreach (var item in friends)
                {
                    // Percent example: a Score of 0.756 becomes 75.6, rounds to 76 and shows as
                    // "76%"; a null Score shows as an empty string.
                    items.Add(new FriendsTableItem
                    {
                        Heading = item.ProfileName,
                        SubHeading = item.About,
                        ImageResource = item.UserPicThumbnail,
                        Percent = item.Score.HasValue ? Math.Round(item.Score.Value * 100, 0).ToString() + "%" : string.Empty
                    });
                }

                if (items.Count > 0)
                {
                    listView.Visibility = ViewStates.Visible;
                    loadingFriendsRelativeLayout.Visibility = ViewStates.Gone;

                    // A fresh adapter is created on every redraw; removing the handler before
                    // adding it keeps exactly one ItemClick subscription across repeated redraws.
                    listView.Adapter = new FriendsFragmentAdapter(this.Activity, items);
                    listView.ItemClick -= OnItemClick;
                    listView.ItemClick += OnItemClick;
                }
            }
            else
            {
                listView.Visibility = ViewStates.Gone;
                loadingFriendsRelativeLayout.Visibility = ViewStates.Gone;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
