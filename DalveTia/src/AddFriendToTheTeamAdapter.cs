/*
 * Binds friend rows to a list, showing each friend's name and picture beside an icon whose tint
 * shows whether that friend's user id is in the hosting activity's friendsToAddToTheTeam list. The
 * Activity is cast to AddFriendsToTeam, and its isRemoveFriends flag picks the mode. GetView sets
 * each row's starting tint and wires the click. AddFriendToTheTeamClick then toggles the id in
 * that shared list and retints the icon. The row position travels on the icon's Tag, and dbFriends
 * is read at the same positions as items.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Pivotal.Core;
using String = System.String;

using Android.Graphics;
using System;
namespace DalveTia
{
    public class AddFriendToTheTeamAdapter : BaseAdapter<AddFriendTableItem>
    {
        List<AddFriendTableItem> items;
        Activity context;
        bool processingClickAddFriend;
        /// <summary>
        /// Indexed by the same positions as items and supplies the user ids; when it is null, add
        /// mode wires no click handler.
        /// </summary>
        List<DbFriend> dbFriends;
        /// <summary>
        /// Both are overwritten by every GetView call, so they hold only the most recently bound
        /// row.
        /// </summary>
        ImageView addFriend;
        View rootView;
        public AddFriendToTheTeamAdapter
            (Activity context,
                List<AddFriendTableItem> items,
            List<DbFriend> dbFriends    )
        {
            this.context = context;
            this.items = items;
            this.dbFriends = dbFriends;
        }

 

        public override long GetItemId(int position)
        {
            return position;
        }

        public override AddFriendTableItem this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }
        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            AddFriendTableItem item = items[position];
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.AddFriendToTheTeamAdapterView, null);
            addFriend = view.FindViewById<ImageView>(Resource.Id.AddFriendToTheTeamAdapterView_ImageView_AddFriend);

            view.FindViewById<TextView>(Resource.Id.AddFriendToTheTeamAdapterView_TextView_FriendName).Text = item.Heading;
                      
            rootView = view;
            HelperMethods.DisplayImage(item.ImageResource, Resource.Id.AddFriendToTheTeamAdapterView_ImageView_Pic, view, false);
            // The position is boxed into the Tag so the single shared click handler can tell which
            // row was tapped.
            addFriend.Tag = (Java.Lang.Object)position;
            addFriend.Enabled = true;
            processingClickAddFriend = false;
            // Starting tint is grey (200, 200, 205) in add mode and blue (90, 200, 250) in remove
            // mode.
            if (!((AddFriendsToTeam)context).isRemoveFriends)
            {
                addFriend.SetColorFilter(new Android.Graphics.Color(200, 200, 205));
            }
            else
            {
                addFriend.SetColorFilter(new Android.Graphics.Color(90, 200, 250));
            }
            // In add mode, a friend whose id is already in the list gets a disabled icon and no
            // handler is attached.
            if (dbFriends != null && ((AddFriendsToTeam)context).friendsToAddToTheTeam.Contains(dbFriends[position].UserId.ToString()) && !((AddFriendsToTeam)context).isRemoveFriends)
            {
                view.FindViewById<ImageView>(Resource.Id.AddFriendToTheTeamAdapterView_ImageView_AddFriend).Enabled = false;
            
            }
            else
                if (((AddFriendsToTeam)context).isRemoveFriends || (dbFriends != null && ((AddFriendsToTeam)context).friendsToAddToTheTeam.Contains(dbFriends[position].UserId.ToString()) == false))
            {
                // Removing first keeps a recycled row from collecting a second subscription;
                // removing a handler that is not attached does nothing.
                addFriend.Click -= new System.EventHandler(AddFriendToTheTeamClick);
                addFriend.Click += AddFriendToTheTeamClick;
              
            }
            return view;
        }   
        
        private void AddFriendToTheTeamClick(object sender, System.EventArgs e)
        {
            // Reverses the boxing done in GetView to recover the row position.
            int position = (int)((View)sender).Tag;
            // In add mode, a listed id is removed and turns grey, and an unlisted one is added and
            // turns blue.
            if (!((AddFriendsToTeam)context).isRemoveFriends)
            {
                if (((AddFriendsToTeam)context).friendsToAddToTheTeam.Contains(dbFriends[position].UserId.ToString()))
                {
                    ((AddFriendsToTeam)context).friendsToAddToTheTeam.Remove(dbFriends[position].UserId.ToString());
                    ((ImageView)sender).SetColorFilter(new Android.Graphics.Color(200, 200, 205));
                }
                else
                {
                    ((AddFriendsToTeam)context).friendsToAddToTheTeam.Add(dbFriends[position].UserId.ToString());
                    ((ImageView)sender).SetColorFilter(new Android.Graphics.Color(90, 200, 250));
                }
            }
            else
            {
                // Remove mode inverts the tints: taking an id off the list turns the icon blue,
                // and adding one turns it grey.
                if (((AddFriendsToTeam)context).friendsToAddToTheTeam.Contains(dbFriends[position].UserId.ToString()))
                {
                    ((AddFriendsToTeam)context).friendsToAddToTheTeam.Remove(GlobalBundle.teamToEditUserGoalMiniStat[position].User.UserId.ToString());
                    ((ImageView)sender).SetColorFilter(new Android.Graphics.Color(90, 200, 250));
                }
                else
                {
                    ((AddFriendsToTeam)context).friendsToAddToTheTeam.Add(dbFriends[position].UserId.ToString());
                    ((ImageView)sender).SetColorFilter(new Android.Graphics.Color(200, 200, 205));
                }
            }
        }
    }
}
