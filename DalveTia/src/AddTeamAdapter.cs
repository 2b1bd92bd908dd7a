/*
 * Binds team search results to list rows and lets the user join a team from a row's add button.
 * GetView draws the name, picture and goal-type icons of each AddTeamTableItem and stores the row
 * position in the button's Tag. AddTeamClick reads that Tag back to index the MiniGroup list,
 * which must be in the same order as the items. Joining runs on a worker task, saves the team to
 * the local database and closes the hosting activity on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using GalriVel;
using static GalriVel.Filters;
using System.Threading.Tasks;
using Android.Content;
using AndroidHUD;

namespace DalveTia
{
    public class AddTeamAdapter : BaseAdapter<AddTeamTableItem>
    {

        #region Class properties

        List<AddTeamTableItem> items;
        Activity context;
        /// <summary>
        /// Teams in the same order as items; AddTeamClick uses a row position to look up its team
        /// here.
        /// </summary>
        private List<MiniGroup> result;
        bool processingClickAddFriend;
        List<int> addedEventPositions;

        #endregion

        public AddTeamAdapter(Activity context, List<AddTeamTableItem> items, List<MiniGroup> result)
        {
            this.context = context;
            this.items = items;
            this.result = result;
            this.addedEventPositions = new List<int>();
        }

        #region BaseAdapter implemented methods

        /// <summary>
        /// The row position also serves as the item id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override AddTeamTableItem this[int position] => items[position];
        public override int Count => items.Count;
        #endregion

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            AddTeamTableItem item = items[position];
            View view = convertView;

            // A recycled view keeps the icons set for its previous row; icons are cleared below
            // before being set for this row.
            if (view == null)

                view = context.LayoutInflater.Inflate(Resource.Layout.AddTeamCell, null);

            view.FindViewById<TextView>(Resource.Id.itemHeading).Text = item.Heading;

            HelperMethods.DisplayImage(item.ImageResource, Resource.Id.itemImage, view, false);

            // Clears all six icons first, so a recycled view shows no icon left over from its
            // previous row.
            foreach (int iconId in new[] { Resource.Id.ivPhotoLableExercise, Resource.Id.ivPhotoLableFood, Resource.Id.ivPhotoLableNutrition, Resource.Id.ivPhotoLableLogging, Resource.Id.ivPhotoLableScanning, Resource.Id.ivPhotoLableFit90 })
                view.FindViewById<ImageView>(iconId).SetImageDrawable(null);

            // Each goal type number in GoalSettings turns on one icon: 3 exercise, 2 food, 6
            // nutrition, 4 logging, 5 scanning and 1 the calories icon.
            if (item.GoalSettings != null)
            {
                if (item.GoalSettings.Contains(3))
                {
                    view.FindViewById<ImageView>(Resource.Id.ivPhotoLableExercise).SetImageResource(Resource.Drawable.Goal_Setting_Icon_Exercise);
                }

                if (item.GoalSettings.Contains(2))
                {
                    view.FindViewById<ImageView>(Resource.Id.ivPhotoLableFood).SetImageResource(Resource.Drawable.Goal_Setting_Icon_Food);
                }

                if (item.GoalSettings.Contains(6))
                {
                    view.FindViewById<ImageView>(Resource.Id.ivPhotoLableNutrition).SetImageResource(Resource.Drawable.Goal_Setting_Icon_Nutrition);
                }

                if (item.GoalSettings.Contains(4))
                {
                    view.FindViewById<ImageView>(Resource.Id.ivPhotoLableLogging).SetImageResource(Resource.Drawable.Goal_Setting_Icon_Logging);
                }

                if (item.GoalSettings.Contains(5))
                {
                    view.FindViewById<ImageView>(Resource.Id.ivPhotoLableScanning).SetImageResource(Resource.Drawable.Goal_Setting_Icon_Scanning);
                }

                if (item.GoalSettings.Contains(1))
                {
                    view.FindViewById<ImageView>(Resource.Id.ivPhotoLableFit90).SetImageResource(Resource.Drawable.Goal_Setting_Icon_Calories);
                }
            }


            // One handler serves every button, so the Tag is how AddTeamClick finds the row. It is
            // reset on each bind so a recycled view points at its new row.
            view.FindViewById<ImageView>(Resource.Id.btnAddTeam).Tag  = position;
            processingClickAddFriend = false;

            if(item.ShouldAddButtonBeSeen)
            {
                view.FindViewById<ImageView>(Resource.Id.btnAddTeam).Visibility = ViewStates.Visible;
                // Removing the handler before adding it keeps a recycled view from running
                // AddTeamClick more than once per tap.
                view.FindViewById<ImageView>(Resource.Id.btnAddTeam).Click -= AddTeamClick;
                view.FindViewById<ImageView>(Resource.Id.btnAddTeam).Click += AddTeamClick;
                view.FindViewById<ImageView>(Resource.Id.btnAddTeam).SetColorFilter(new Color(61,216,76));
            }
            else
            {
                view.FindViewById<ImageView>(Resource.Id.btnAddTeam).Visibility = ViewStates.Gone;
            }

            return view;
        }

        /// <summary>
        /// The HUD covers the screen while the join request runs off the UI thread.
        /// </summary>
        private void AddTeamClick(Object sender, EventArgs e)
        {
			AndHUD.Shared.Show (context, "Loading...", -1, MaskType.Black, null);

			Task.Factory.StartNew(() => {
				
				try
				{
					int pos = (int)(sender as ImageView).Tag;
                    var groupIdString = result[pos].GroupId.ToString();
                    bool joined = ServiceHandler.Instance.JoinGroup(GlobalBundle.session.SessionId, GlobalBundle.localUser.UserId.ToString(), groupIdString);

                    // On success the team is saved locally and the activity closes. If the service
                    // declines, the HUD is dismissed and the screen stays open.
                    if (joined)
                    {
                        DbMiniGroup miniGroup = Converter.ToDbContract(result[pos]);
                        DatabaseHelper.InsertTeam(miniGroup);

                        context.Finish();
                    }

					context.RunOnUiThread(() => {AndHUD.Shared.Dismiss(null);});
				}
				catch (Exception ex) 
				{
					// A failure, such as a service error, shows the exception message in an alert
					// after the HUD is removed.
					context.RunOnUiThread (() => {
						var alert = new AlertDialog.Builder (context);
						alert.SetTitle ("Unable to join to the team");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage (ex.Message);
						alert.SetPositiveButton ("OK", (ss, ee) => {
						});

						AndHUD.Shared.Dismiss (null);
						alert.Show ();
					});
				}

			});
        }

        /// <summary>
        /// Fetches notifications from the last minute without windowing and stores the first one
        /// locally. Any exception, including the one First throws on an empty result, is ignored.
        /// </summary>
        private void RefreshNotifications()
        {
			try
			{

	            NotificationsFilter notificationsFilter = new NotificationsFilter()
	            {
	                UserId = GlobalBundle.localUser.UserId.Value,
	                CallerApp = (byte)CallerApps.ObbeTec,
	                LastSyncTime = DateTime.UtcNow.AddMinutes(-1).ToString(),
	                NoWindowFilter = true
	            };

				GalriVel.Notification notification = ServiceHandler.Instance.GetFilteredNotifications(GlobalBundle.session.SessionId, notificationsFilter).First();
	            DatabaseHelper.InsertNotification(Converter.ToDbNotification(notification));
			}
			catch(Exception ex)
			{
			}
        }

    }
}
