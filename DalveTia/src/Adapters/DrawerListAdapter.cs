/*
 * Feeds navigation drawer rows from a list of NavItem, and each row shows the item's mTitle text
 * and mIcon image resource. The adapter keeps a reference to the caller's list rather than a copy,
 * so Count and GetView read its current contents.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalveTia.Adapters
{
    class DrawerListAdapter : BaseAdapter
    {
        Context mContext;

        List<Models.NavItem> mNavItems;

        public DrawerListAdapter(Context context, List<Models.NavItem> navItems)
        {
            mContext = context;
            mNavItems = navItems; 
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns no item object, so callers have to read the drawer entries from their own
            // list by position.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view;

            // A recycled row is reused as is and only its text and icon are rewritten, which is
            // why both are set on every call.
            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                view = inflater.Inflate(Resource.Layout.DrawerItemLayout, null);
            }
            else
            {
                view = convertView;
            }

            TextView titleView = (TextView)view.FindViewById(Resource.Id.titleTextView);
            ImageView iconView = (ImageView)view.FindViewById(Resource.Id.imageViewIcon);

            titleView.Text = mNavItems.ElementAt(position).mTitle;
            // mIcon is passed to SetImageResource, so it has to be a drawable resource id.
            iconView.SetImageResource(mNavItems.ElementAt(position).mIcon);

            return view;
        }

        public override int Count
        {
            get
            {
                return mNavItems.Count;
            }
        }
    }
}
