/*
 * Binds profile search results to list rows and sends friend requests from them. Each row shows a
 * heading and an image, and rows not yet requested show an add button whose tag holds the row
 * position. Tapping the button checks the network and shows a loading overlay. On a worker thread
 * it then uses that position to look up the matching MiniUser in result and call AddFriend;
 * success closes the hosting activity, and an exception shows its message. items and result must
 * stay index-aligned, because the button's position indexes result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using GalriVel;
using static GalriVel.Filters;

namespace DalveTia
{
	/// <summary>
	/// Display data for one row; IsRequestSent decides whether the add button is hidden or shown.
	/// </summary>
	public class AddFriendTableItem
	{
		public AddFriendTableItem () { }

		public AddFriendTableItem (string heading)
		{
			Heading = heading;
		}
		public string Heading { get; set; }
		public string SubHeading { get; set; }
		public string ImageResource { get; set; }
		public bool IsRequestSent { get; set; }
	}

	public class AddFriendAdapter : BaseAdapter<AddFriendTableItem>
	{
		List<AddFriendTableItem> items;
		Activity context;
		/// <summary>
		/// Read only when a button is tapped, at the same index as items, so both lists must have
		/// the same order and length.
		/// </summary>
		List<MiniUser> result;
		bool processingClickAddFriend = false;
		List<int> addedEventPositions;

		public AddFriendAdapter(Activity context, List<AddFriendTableItem> items, List<MiniUser> result) : base()
		{
			this.context = context;
            this.items = items;
			this.result = result;
			addedEventPositions = new List<int> ();
			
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
			get
			{
				return items.Count;
			}
		}
		/// <summary>
		/// convertView is reused as the list scrolls, so every visible property is reset on each
		/// bind rather than only when the view is inflated.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = items[position];
			View view = convertView;
			if (view == null) // no view to re-use, create new
			{
				view = context.LayoutInflater.Inflate(Resource.Layout.Add_Friend, null);
			}

			view.FindViewById<TextView>(Resource.Id.Text).Text = item.Heading;


			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.Image, view, false);
			// Rewritten on every bind because a recycled view may have held another row;
			// AddFriendClick reads it back to pick the user.
			view.FindViewById<ImageView> (Resource.Id.addFriendImage).Tag = position;
			processingClickAddFriend = false;

			if (item.IsRequestSent) {
				view.FindViewById<ImageView> (Resource.Id.addFriendImage).Visibility = ViewStates.Gone;
			} else {
				view.FindViewById<ImageView> (Resource.Id.addFriendImage).Visibility = ViewStates.Visible;
				view.FindViewById<ImageView> (Resource.Id.addFriendImage).SetImageResource (Resource.Drawable.add_button);
				view.FindViewById<ImageView> (Resource.Id.addFriendImage).SetColorFilter (new Color(61, 216, 76));
				// Removing before adding stops a recycled view from gaining one more handler per
				// bind, which would send several requests per tap.
				view.FindViewById<ImageView> (Resource.Id.addFriendImage).Click -= AddFriendClick;				
				view.FindViewById<ImageView> (Resource.Id.addFriendImage).Click += AddFriendClick;
			}
			return view;

		}

		private void AddFriendClick(object sender, EventArgs e)
		{
			// Returns with a dialog before the overlay is shown, so nothing needs dismissing on
			// this path.
			if (!HelperMethods.IsNetworkConnectionOn (context, false)) {
				context.RunOnUiThread(() => {
					var builder = new AlertDialog.Builder (context);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					});
					builder.Show ();
				});
				return;
			}

			AndroidHUD.AndHUD.Shared.Show (context, "Loading...", -1, AndroidHUD.MaskType.Clear, null, null, true, null);

			// The service call blocks, so it runs off the UI thread, and the overlay and dialogs
			// go back through RunOnUiThread.
			Task.Factory.StartNew (() => {
				try {
					var position = (int)((ImageView)sender).Tag;
					var userId = result[position].UserId.ToString();

					var success = GalriVel.ServiceHandler.Instance.AddFriend (GlobalBundle.session.SessionId, userId);

					if (success) {
						context.Finish();
					}

					context.RunOnUiThread(() => {
						AndroidHUD.AndHUD.Shared.Dismiss (null);
					});
				} catch (Exception ex) {
					context.RunOnUiThread (() => {
						var builder = new AlertDialog.Builder (context);
						builder.SetTitle ("Unable to add a friend");
						builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						builder.SetMessage (ex.Message);
						builder.SetPositiveButton ("OK", (ss, ee) => {
						});
						AndroidHUD.AndHUD.Shared.Dismiss (null);
						builder.Show ();
					});
				}
			});
		}

		private void RefreshNotifications()
		{
			var filter = new NotificationsFilter () {
				UserId = GlobalBundle.localUser.UserId.Value,
				CallerApp = (byte)CallerApps.ObbeTec,
				LastSyncTime = DateTime.UtcNow.AddMinutes (-1).ToString(),
				NoWindowFilter = true
			};
			var notifications = GalriVel.ServiceHandler.Instance.GetFilteredNotifications (GlobalBundle.session.SessionId, filter);

			var notification = notifications.First ();
			DatabaseHelper.InsertNotification (Converter.ToDbNotification (notification));
		}
    }
}
