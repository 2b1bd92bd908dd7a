/*
 * Binds FriendsTableItem rows to the FriendItem layout for the friends list view. Each row's
 * position serves as its id, and recycled row views are reused.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace DalveTia
{
    public class FriendsFragmentAdapter : BaseAdapter<FriendsTableItem>
    {
        List<FriendsTableItem> items;
        Activity context;
        public FriendsFragmentAdapter(Activity context, List<FriendsTableItem> items)
            : base()
        {
            this.context = context;
            // Keeps the caller's list reference rather than a copy, so later changes to that list
            // show through Count and the indexer.
            this.items = items;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override FriendsTableItem this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            FriendsTableItem item = items[position];
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.FriendItem, null);
            // Every field is set on each call, so a recycled view never keeps text or an image
            // from an earlier row.
            view.FindViewById<TextView>(Resource.Id.txtFriendName).Text = item.Heading;
            view.FindViewById<TextView>(Resource.Id.txtEmailAddress).Text = item.SubHeading;
            view.FindViewById<TextView>(Resource.Id.txtScore).Text = item.Percent;
            HelperMethods.DisplayImage(item.ImageResource, Resource.Id.friendImageView, view, false);
            return view;
        }
    }
}
