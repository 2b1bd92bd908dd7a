/*
 * Builds one list row per team from the list given to the constructor. GetView reuses a recycled
 * row or inflates a new one. It then fills in the name, a member count with its singular form, and
 * the picture. Each of six goal icons is shown when the team's GoalTypes holds that icon's number.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

namespace DalveTia
{
    /// <summary>
    /// Read-only rows for the user's teams: picture, name, member count and goal-type icons.
    /// </summary>
    public class TeamsFragmentAdapter : BaseAdapter<TeamsTableItem>
    {

        #region Class properties

        /// <summary>
        /// The list is kept as given, not copied. Count and the indexer read it on each call, so
        /// they follow later changes to that list.
        /// </summary>
        List<TeamsTableItem> items;
        Activity context;

        #endregion

        public TeamsFragmentAdapter(Activity context, List<TeamsTableItem> items)
        {
            this.context = context;
            this.items = items;
        }

        #region BaseAdapter implemented methods

        public override long GetItemId(int position)
        {
            // The id is just the position, so a row's id changes when items before it are added or
            // removed.
            return position;
        }

        public override TeamsTableItem this[int position] => items[position];
        public override int Count => items.Count;

        #endregion

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TeamsTableItem item = items[position];
            View view = convertView;

            // A recycled row is refilled in place; only when there is none is the layout inflated.
            if (view == null)

                view = context.LayoutInflater.Inflate(Resource.Layout.teams_fragment_adapter_item, null);

            view.FindViewById<TextView>(Resource.Id.itemHeading).Text = item.Heading;
            // For example, Members 1 gives "1 member", 0 gives "0 members" and 5 gives "5
            // members".
            view.FindViewById<TextView>(Resource.Id.itemMembers).Text = item.Members == 1 ? "1 member" : item.Members + " members";

            HelperMethods.DisplayImage(item.ImageResource, Resource.Id.itemImage, view, false);

            // Each icon is set on every bind, so recycled views show no stale icons; Invisible
            // keeps the icon slots aligned. A team without goal types shows none.
            List<byte> goalTypes = item.GoalTypes ?? new List<byte>();
            // The test is on the byte value itself; the other five icons each check their own
            // number the same way.
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLableExercise).Visibility = goalTypes.Contains(3) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLableFood).Visibility = goalTypes.Contains(2) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLableNutrition).Visibility = goalTypes.Contains(6) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLableLogging).Visibility = goalTypes.Contains(4) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLableScanning).Visibility = goalTypes.Contains(5) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLableFit90).Visibility = goalTypes.Contains(1) ? ViewStates.Visible : ViewStates.Invisible;

            return view;
        }

    }
}
