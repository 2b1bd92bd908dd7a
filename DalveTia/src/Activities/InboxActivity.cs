/*
 * Shows the inbox of notification messages in a swipeable list, loading them from the server on a
 * background task, storing them in the local database and building a new InboxAdapter on the UI
 * thread. Swiping a row right marks it read; swiping left shrinks the row with HeightAnimation and
 * then has the adapter remove it. The Edit button switches to an edit mode whose bottom buttons
 * mark or delete the adapter's selected items in the background. The All and Unread buttons filter
 * the cached listAllData by IsRead, and most data actions first check for a network connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using FortySevenDeg.SwipeListView;
using GalriVel;
using ObbeTec;
using AndroidHUD;
using DalveTia.Adapters;
using DalveTia.Models;

namespace DalveTia.Activities
{
	[Activity(Label = "InboxActivity", Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	
	public class InboxActivity : BaseActivity
	{
		/// <summary>
		/// Set to true each time a message detail screen is started from this list; nothing in this
		/// class resets it.
		/// </summary>
		public static bool OpenInboxActivity = false;
		/// <summary>
		/// Rebuilt by every LoadDataInbox from the database contents; the All and Unread filters
		/// and the post-swipe refresh all derive their lists from it.
		/// </summary>
		private List<InboxModel> listAllData;
		private SwipeListView inboxListView;
		private Button backBtn;
		private Button editInbox;
		private InboxAdapter adapter;
		private TextView markButton;
		private TextView delButton;
		private RelativeLayout bottomBtns;
		private RelativeLayout filterMessLayout;
		/// <summary>
		/// True while edit mode is on; OnItemClick ignores taps then.
		/// </summary>
		bool toggle = false;
		private LinearLayout btnAll;
		private LinearLayout btnUnread;
		private TextView allLabel;
		private TextView unreadLabel;
		/// <summary>
		/// Keeps the last database read, so when the server call fails the previous messages are
		/// reused to rebuild the list.
		/// </summary>
		List<DbNotificationMessage> messages = new List<DbNotificationMessage>();
		/// <summary>
		/// currentItem and isSwipeToRight are set when a swipe starts and read by OnMovedItem and
		/// HandleItemOpened, so those handlers rely on a start event having come first.
		/// </summary>
		private View currentItem;
		private bool isSwipeToRight = true;

		private void BackToDashboard (object sender, EventArgs e)
		{
			Finish ();
		}


		/// <summary>
		/// Returns the on-screen child for a visible position, or otherwise a new view built by the
		/// adapter that is not attached to the list. Example: first visible 10 and position 12
		/// gives child index 2, while position 3 gets a new view.
		/// </summary>
		public View GetViewByPosition(int pos, ListView listView)
		{
			var firstListItemPosition = listView.FirstVisiblePosition;
			var lastListItemPosition = firstListItemPosition + listView.ChildCount;

			if (pos < firstListItemPosition || pos > lastListItemPosition)
			{
				return listView.Adapter.GetView (pos, null, listView);
			}
			else
			{
				var itemIndex = pos - firstListItemPosition;
				return listView.GetChildAt(itemIndex);
			}
		}

		/// <summary>
		/// A null sender forces edit mode off whatever the current state. Example: toggle true
		/// flips to false and stays false; toggle false flips to true and is then forced back to
		/// false. Delete, mark and OnResume rely on this to leave edit mode.
		/// </summary>
		private void ToggleBottomButtons (object sender, EventArgs e)
		{
			toggle = !toggle;

			if (sender == null)
				toggle = false;
			bottomBtns.Visibility = toggle ? ViewStates.Visible : ViewStates.Gone;
			editInbox.Text = toggle ? "Cancel" : "Edit";
			filterMessLayout.Visibility = toggle ? ViewStates.Gone : ViewStates.Visible;
			if (adapter != null)
				adapter.ChangeModeInboxList (toggle);
		}

		/// <summary>
		/// Only looks up views and wires handlers; data is first loaded in OnResume, which runs
		/// after this.
		/// </summary>
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.LayoutInbox);
			allLabel =  FindViewById<TextView>(Resource.Id.allLabel);
			unreadLabel = FindViewById<TextView>(Resource.Id.unreadLabel);
			inboxListView = FindViewById<SwipeListView> (Resource.Id.InboxListView);
			backBtn = (Button) FindViewById (Resource.Id.btnBackprov);
			backBtn.Click += BackToDashboard;
			editInbox = (Button)FindViewById (Resource.Id.EditInboxButton);
			editInbox.Click += ToggleBottomButtons;

			inboxListView.DividerHeight = 0;
			inboxListView.ItemOpened += new EventHandler<SwipeListViewOpenedEventArgs>(HandleItemOpened);

			inboxListView.FrontViewClicked += OnItemClick;

			inboxListView.ItemCloseStarted += new EventHandler<SwipeListViewCloseStartedEventArgs>(HandleItemStartClosed);

			inboxListView.ItemOpenStarted += new EventHandler<SwipeListViewOpenStartedEventArgs>(HandleItemStartOpened);

			inboxListView.Moved += new EventHandler<SwipeListViewMovedEventArgs>(OnMovedItem);

			inboxListView.SwipeActionLeft = 0;
			inboxListView.LongClickable = false;

			markButton = (TextView)FindViewById (Resource.Id.markButton);
			delButton = (TextView)FindViewById (Resource.Id.delButton);
			bottomBtns = (RelativeLayout)FindViewById (Resource.Id.RelativeLayout1);
			markButton.Click += MarkButtonOnClick;
			delButton.Click += DelButtonOnClick;
			inboxListView.ItemCloseStarted += new EventHandler<SwipeListViewCloseStartedEventArgs>(HandleItemStartClosed);

			// filter
			filterMessLayout = (RelativeLayout)FindViewById (Resource.Id.filterMessLayout);
			btnAll = FindViewById<LinearLayout>(Resource.Id.allMessage);
			btnUnread = FindViewById<LinearLayout>(Resource.Id.unreadMessage);

			btnAll.Click += OnBtnAllClick;
			btnUnread.Click += OnBtnUnreadClick;

		}

		/// <summary>
		/// The button styling changes even when offline; only resetting the adapter's data is
		/// skipped. The "unchecked" tag is what HandleItemOpened reads to know no filter is
		/// applied.
		/// </summary>
		private void OnBtnAllClick (object sender, EventArgs e)
		{
			btnAll.Background = Resources.GetDrawable(Resource.Drawable.button_blue_shaped);
			allLabel.SetTextColor (Color.White);

			btnUnread.Background = Resources.GetDrawable(Resource.Drawable.button_blue_shaped_white);
			unreadLabel.SetTextColor (Resources.GetColor (Resource.Color.colorPrimaryBluePivotal));
			btnUnread.Tag = "unchecked";

			if (!CheckInternetConnection ())
				return;
			if (adapter != null)
				adapter.SetData(listAllData);
		}

		/// <summary>
		/// Shows only items whose IsRead is false; the "checked" tag makes HandleItemOpened
		/// re-apply this filter after a swipe marks an item read.
		/// </summary>
		private void OnBtnUnreadClick (object sender, EventArgs e)
		{
			btnUnread.Background = Resources.GetDrawable(Resource.Drawable.button_blue_full_shaped);
			unreadLabel.SetTextColor (Color.White);

			btnAll.Background = Resources.GetDrawable(Resource.Drawable.button_blue_shaped_white_border);
			allLabel.SetTextColor (Resources.GetColor (Resource.Color.colorPrimaryBluePivotal));

			btnUnread.Tag = "checked";

			if (!CheckInternetConnection ())
				return;
			if (adapter != null)
				adapter.SetData(listAllData.Where(c => c.IsRead == false).ToList());
		}

		/// <summary>
		/// A right swipe shows the left back view on blue, a left swipe shows the right back view
		/// on red.
		/// </summary>
		void HandleItemStartOpened (object sender, SwipeListViewOpenStartedEventArgs e)
		{
			isSwipeToRight = e.Right;
			currentItem = GetViewByPosition (e.Position, inboxListView);
			var layoutRead = currentItem.FindViewById<RelativeLayout>(Resource.Id.backViewLeft);
			var layoutUnread = currentItem.FindViewById<RelativeLayout>(Resource.Id.backViewRight);
			var layoutBackground = currentItem.FindViewById<LinearLayout>(Resource.Id.main);
			if (!e.Right) {
				layoutRead.Visibility = ViewStates.Gone;
				layoutUnread.Visibility = ViewStates.Visible;
				layoutBackground.SetBackgroundColor (Color.Red);
			} else {
				layoutBackground.SetBackgroundColor (Color.Blue);
				layoutRead.Visibility = ViewStates.Visible;
				layoutUnread.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// While dragging, the background turns white when the row moves against the direction the
		/// swipe started in, such as a right swipe with negative X, and otherwise uses the colour
		/// resource for that direction.
		/// </summary>
		void OnMovedItem(object sender, SwipeListViewMovedEventArgs e)
		{
			var layoutBackground = currentItem.FindViewById<LinearLayout>(Resource.Id.main);
			if (isSwipeToRight) {
				if (e.X < 0)
					layoutBackground.SetBackgroundColor (Color.White);
				else
					layoutBackground.SetBackgroundResource (Resource.Color.blue_rectangle);
			}
			if (!isSwipeToRight) {
				if (e.X > 0)
					layoutBackground.SetBackgroundColor (Color.White);
				else
					layoutBackground.SetBackgroundResource (Resource.Color.red_rectangle);
			}
		}

		void HandleItemStartClosed (object sender, SwipeListViewCloseStartedEventArgs e)
		{
			RunOnUiThread (() => {
				inboxListView.CloseAnimate (e.Position);
			});

		}

		/// <summary>
		/// A checked switch shows only unread items and an unchecked one shows everything, skipping
		/// both when offline or before an adapter exists.
		/// </summary>
		private void FilterMessOnCheckedChange (object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
		{
			var switchbt = ((Switch)sender);

			if (!CheckInternetConnection ())
				return;
			
			if (adapter != null)
				if (switchbt.Checked)
					adapter.SetData (listAllData.Where (c => c.IsRead == false).ToList ());
				else
					adapter.SetData (listAllData);
		}

		/// <summary>
		/// Takes the selected items on the UI thread, deletes each from the database in the
		/// background and clears its selection, then reloads the list and leaves edit mode back on
		/// the UI thread.
		/// </summary>
		private void DelButtonOnClick (object sender, EventArgs eventArgs)
		{
			if (adapter == null)
				return;
			var lstSelectedItems = adapter.GetSelectedItems ();
			Task.Factory.StartNew (() => {
				foreach (var item in lstSelectedItems) {
					DatabaseHelper.DeleteNotificationMessage (item.NotificationId);
					item.IsSelected = false;
				}
				RunOnUiThread (() => {
					LoadDataInbox ();
					ToggleBottomButtons (null,null);
				});
			});
		}

		/// <summary>
		/// Flips each selected item's read state, writing the negated value to the database before
		/// flipping the model so both agree; the adapter is only refreshed, not rebuilt.
		/// </summary>
		private void MarkButtonOnClick (object sender, EventArgs eventArgs)
		{
			if (adapter == null)
				return;
			var lstSelectedItems = adapter.GetSelectedItems ();
			Task.Factory.StartNew (() => {
				foreach (var item in lstSelectedItems) {
					DatabaseHelper.UpdateNotificationMessage (item.NotificationId, !item.IsRead);
					item.IsRead = !item.IsRead;
					item.IsSelected = false;
				}

				RunOnUiThread (() => {
					ToggleBottomButtons (null, null);
					adapter.NotifyDataSetChanged ();
				});
			});
		}

		/// <summary>
		/// Runs on every return to this screen, for example after message details, so the list is
		/// reloaded and edit mode is always switched off.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume ();
			RunOnUiThread (() => {
				LoadDataInbox ();
				ToggleBottomButtons (null,null);
			});
		}

		/// <summary>
		/// A right swipe closes the row again, marks it read in the adapter, tags its view "Read"
		/// and re-applies the unread filter so the row drops out of the Unread view. A left swipe
		/// shrinks the row to zero height over 200 ms and removes it when the animation ends.
		/// </summary>
		void HandleItemOpened (object sender, SwipeListViewOpenedEventArgs e)
		{

			if (isSwipeToRight) {
				RunOnUiThread (() => {
					inboxListView.CloseAnimate (e.Position);
				});
				this.adapter.MarkAsReadItem(e.Position);
				var children = GetViewByPosition(e.Position, inboxListView);
				if (children.Tag == null || children.Tag.ToString() != "Read")
				{
					children.Tag = "Read";
				}
				if (btnUnread.Tag != null && btnUnread.Tag.Equals("checked"))
				{
					this.adapter.SetData(listAllData.Where(c => c.IsRead == false).ToList());
				}
			} 
			else {
				var child = GetViewByPosition(e.Position, inboxListView);
				child.TranslationY = 0;
				var oldHeight = child.Height;
				var hShrinkAn = new HeightAnimation (child, child.Height, 0);
				hShrinkAn.Duration = 200;
				hShrinkAn.AnimationEnd += delegate(object o, Animation.AnimationEndEventArgs args) {
					// Animation time is cut to 1 so closing opened items is effectively immediate
					// before the removal, then set back to 300 afterwards.
					inboxListView.SetAnimationTime(1);
					inboxListView.CloseOpenedItems();
					Java.Lang.Thread.Sleep(5);
					adapter.RemoveView(e.Position);
					// The row view can be reused for another item, so its original height is
					// restored after removal.
					child.LayoutParameters.Height = oldHeight;
					child.RequestLayout();
					inboxListView.SetAnimationTime(300);
				};
				child.StartAnimation (hShrinkAn);
			}
		}

		/// <summary>
		/// In edit mode taps do nothing here; otherwise the item's fields are passed as extras to
		/// the detail screen.
		/// </summary>
		public void OnItemClick(object sender, SwipeListViewClickedEventArgs e) {
			var itemvalue = ((InboxAdapter)inboxListView.Adapter).GetItemAtPosition (e.Position);
			if (toggle)
				return;
			var i = new Intent (this, typeof(MessageDetailsActivity));
			i.PutExtra ("notificationId", itemvalue.NotificationId);
			i.PutExtra ("title", itemvalue.Title);
			i.PutExtra ("messageType", itemvalue.MessageType);
			i.PutExtra ("body", itemvalue.Body);
			i.PutExtra ("time", itemvalue.TimeString);

			this.StartActivity (i);
			OpenInboxActivity = true;
		}

		/// <summary>
		/// When offline it returns without showing the progress indicator or touching the adapter.
		/// </summary>
		private void LoadDataInbox()
		{
			if (!CheckInternetConnection ())
				return;
			AndHUD.Shared.Show (this, "Loading...", -1, MaskType.Clear, null);
			Task.Factory.StartNew (() => {
				listAllData = new List<InboxModel> ();
				var serverMessages = ServiceHandler.Instance.GetInboxMessages (GlobalBundle.session.SessionId);
				// On a failed fetch an alert is shown unless the activity is finishing, but the
				// list is still rebuilt from the previously read messages.
				if (serverMessages == null) {
					RunOnUiThread (() => {
						var alert = new Android.App.AlertDialog.Builder (this);
						alert.SetTitle ("Failed to retrieve message");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage ("Failed to retrieve inbox message list!");
						alert.SetPositiveButton ("OK", (ss, ee) => {
						});
						if (!IsFinishing)
							alert.Show ();
					});
				} else {
					// Server messages are converted and inserted, then the whole stored list is
					// read back, so the inbox shows the database contents rather than only the
					// fetched batch.
					DatabaseHelper.InsertNotificationMessages (serverMessages.Select (Converter.ToDbContract).ToList ());
					messages = DatabaseHelper.GetNotificationMessages ();
				}

				if (messages != null) {
					foreach (var item in messages) {
						// Messages without a NotificationID are skipped; a missing title falls
						// back to GlobalConverter.NotificationTitle and a missing read flag counts
						// as unread.
						if (item.NotificationID != null) {
							var dataitem = new InboxModel {
								Body = item.Text,
								MessageType = item.NotificationTypeID,
								TimeString = item.AddedOn,
								Id =  item.NotificationID,
								NotificationId = (long)item.NotificationID,
								Title = item.Title ?? GlobalConverter.NotificationTitle (),
								IsRead = item.IsRead ?? false
							};
							
							listAllData.Add (dataitem);
						}
					}

				}
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					// A new adapter replaces the old one on every load, which also drops any
					// selection held by the previous adapter.
					adapter = new InboxAdapter (this, listAllData);
					inboxListView.Adapter = adapter;
				});

			});
		}

		/// <summary>
		/// Returns false and posts an alert when there is no network; the alert goes through
		/// RunOnUiThread so the check can be called from any thread.
		/// </summary>
		bool CheckInternetConnection ()
		{
			// Check for network connection
			if (!HelperMethods.IsNetworkConnectionOn (this)) {
				RunOnUiThread (() => {
					var alert = new Android.App.AlertDialog.Builder (this);
					alert.SetTitle ("No Internet connection");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please check your connection and try again");
					alert.SetPositiveButton ("OK", (ss, ee) => {
					});
					alert.Show ();
				});
				return false;
			}
			return true;
		}
	}



	/// <summary>
	/// Animates a view's layout height linearly from fromHeight to toHeight. Example: 120 to 0
	/// gives perValue -120, so at interpolatedTime 0.5 the height is 60; WillChangeBounds returning
	/// true tells the framework the view's bounds change.
	/// </summary>
	public class HeightAnimation : Animation
	{
		protected int originalHeight;
		protected View view;
		protected float perValue;

		public HeightAnimation (View view, int fromHeight, int toHeight)
		{
			this.view = view;
			this.originalHeight = fromHeight;
			this.perValue = toHeight - fromHeight;
		}

		protected override void ApplyTransformation (float interpolatedTime, 
			Transformation t)
		{
			view.LayoutParameters.Height = (int)(originalHeight + perValue * interpolatedTime);
			view.RequestLayout ();
		}


		public override bool WillChangeBounds ()
		{
			return true;
		}

	}

}
