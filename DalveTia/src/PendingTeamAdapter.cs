/*
 * Binds team items to pending-team rows, showing each team's name, picture and one icon for each
 * goal type it has. Unlike AddTeamAdapter, it has no join button and handles no clicks, so its
 * rows are for display only.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

namespace DalveTia
{
    public class PendingTeamAdapter : BaseAdapter<AddTeamTableItem>
    {

        #region Class properties

        List<AddTeamTableItem> items;
        Activity context;

        #endregion

        public PendingTeamAdapter(Activity context, List<AddTeamTableItem> items)
        {
            this.context = context;
            this.items = items;
        }

        #region BaseAdapter implemented methods

        public override long GetItemId(int position)
        {
            return position;
        }

        public override AddTeamTableItem this[int position] => items[position];
        public override int Count => items.Count;

        #endregion


        /// <summary>
        /// Reuses convertView when one is given, so every field is set on each bind to replace the
        /// previous row's values.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            AddTeamTableItem item = items[position];
            View view = convertView;
         

            if (view == null)

                view = context.LayoutInflater.Inflate(Resource.Layout.PendingTeamCell, null);

            view.FindViewById<TextView>(Resource.Id.itemHeading).Text = item.Heading;

            HelperMethods.DisplayImage(item.ImageResource, Resource.Id.itemImage, view, false);

            // Invisible, rather than Gone, keeps each icon's space, so the icons hold fixed
            // positions whatever goal types a team has. GoalSettings is expected to be set,
            // because Contains is called on it directly.
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLablePendingExercise).Visibility = item.GoalSettings.Contains(3) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLablePendingFood).Visibility = item.GoalSettings.Contains(2) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLablePendingNutrition).Visibility = item.GoalSettings.Contains(6) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLablePendingLogging).Visibility = item.GoalSettings.Contains(4) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLablePendingScanning).Visibility = item.GoalSettings.Contains(5) ? ViewStates.Visible : ViewStates.Invisible;
            view.FindViewById<ImageView>(Resource.Id.ivPhotoLablePendingFit90).Visibility = item.GoalSettings.Contains(1) ? ViewStates.Visible : ViewStates.Invisible;

            return view;
        }

    }
}
