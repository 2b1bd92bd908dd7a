/*
 * Shows the user's notifications in a list, leaving out those whose ids appear in the user's
 * stored dismissed list. On creation the list is filled from the local database. Each time the
 * screen resumes with a network connection, a thread-pool call fetches notifications from the
 * service, replaces the database copy and then refills the list. Background work reports back
 * through the Handler created in OnCreate, whose message codes bring results, errors and row
 * deletions back onto the thread that created it. Two parallel lists, one of service notifications
 * and one of row items, share indexes, and a row deletion removes the same position from both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using AndroidHUD;

using static GalriVel.Filters;

using DalveTia;
using DalveTia.Activities;
using DalveTia.Helpers;

namespace DalveTia
{
	[Activity (Label = "Notifications", ScreenOrientation = ScreenOrientation.Portrait)]
	public class NotificationsActivity : BaseActivity, Handler.ICallback
	{
		/// <summary>
		/// Message codes read by HandleMessage, which runs on the thread that created the handler
		/// in OnCreate.
		/// </summary>
		private const int MSG_GET_FILTERED_NOTIFICATION = 1000;
		private const int MSG_NOTIFICATION_RECEIVED     = 1001;
		private const int MSG_FAILED_EVENT              = 1002;
		private const int MSG_DATA_UPDATED              = 1003;
		private const int MSG_NOTIFICATION_DELETED      = 1004;

		/// <summary>
		/// The list view whose adapter is rebuilt after every fill or deletion.
		/// </summary>
		private ListView currentList;
		/// <summary>
		/// Parallel to itemsCurrent: index i in both lists describes the same notification, so both
		/// must be changed together.
		/// </summary>
		List<GalriVel.Notification> notificationsCurrent;
		/// <summary>
		/// Holds the last successful service result, converted for the database; it is left
		/// unchanged when the service returns null or throws.
		/// </summary>
		List<DbNotification> notifications = new List<DbNotification>();
		List<NotificationTableItem> itemsCurrent;
		MyGCMBroadcastReceiver _receiver;
		private Handler handler;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// The handler must exist before InitializeEvents, because anything that posts results
			// back needs it.
			handler = new Handler (this);
			SetContentView(Resource.Layout.NotificationsLayout);
			ActionBar.SetCustomView (Resource.Layout.ActionbarWithDoneLayout);
			ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);

			ActionBar.SetHomeButtonEnabled (false);
			ActionBar.SetDisplayShowHomeEnabled (false);
			ActionBar.SetDisplayShowTitleEnabled (false);
			this.FindViewById<TextView> (Resource.Id.actionbar_custom_views_title).Text = "Notifications";
			(this.FindViewById<Button> (Resource.Id.actionbar_custom_views_done_button)).Click += (sender, e) => {
				Finish ();
			};
			// Fills the list from the database at once, so cached notifications show before any
			// network refresh.
			InitializeEvents ();

			GoogleAnalyticsHelper.SendAppView(this);
		}

		protected override void OnStart ()
		{
			base.OnStart ();

			// This flag is raised from OnStart to OnStop, including while the screen is paused
			// behind a dialog.
			MainActivity.NotificationActivityIsOpen = true;

			Android.Gms.Analytics.GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			MainActivity.NotificationActivityIsOpen = false;

			Android.Gms.Analytics.GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		private void InitializeEvents ()
		{
			InitializeComponents ();
			FillLists ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			isVisible = true;

			// Without a connection nothing is fetched, and the list keeps what the database held
			// at creation.
			if (HelperMethods.IsNetworkConnectionOn (false)) {
				// The loading overlay shown here is dismissed when MSG_NOTIFICATION_RECEIVED is
				// handled.
				AndHUD.Shared.Show (this, "Loading notifications...");
				// The fetch is posted as a message rather than called here; the handler then moves
				// it onto the thread pool.
				handler.SendEmptyMessage (MSG_GET_FILTERED_NOTIFICATION);
			} 
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			isVisible = false;
		}


		/******************* Initializing Components *********************/
		private void InitializeComponents ()
		{
			// Both lists are created empty here and refilled by FillLists, which clears them
			// first.
			currentList = (ListView)FindViewById (Resource.Id.notificationsCurrentLstVw);
			itemsCurrent = new List<NotificationTableItem>();
			notificationsCurrent = new List<GalriVel.Notification>();
		}

		/// <summary>
		/// Runs on a thread-pool thread, so it touches no views; all UI work goes through handler
		/// messages.
		/// </summary>
		public void GetFilteredNotifications()
		{
			NotificationsFilter filter = new NotificationsFilter { CallerApp = (byte)GalriVel.CallerApps.ObbeTec, UserId = GlobalBundle.session.UserId, NoWindowFilter = true };        // to get all the notifications (Not ignoring any notification)

			try
			{
				var list =  GalriVel.ServiceHandler.Instance.GetFilteredNotifications(GlobalBundle.session.SessionId, filter);

				if (list != null)
				{
					// On success the database copy is fully replaced by this result; a null result
					// leaves the stored notifications as they were.
					notifications = list.Select(n => n.ToDbContract()).ToList();
					DatabaseHelper.DeleteAndInsertNotificationsInDB(notifications);
				}
			}
			catch
			{
				// This only queues the failure dialog; execution continues to the next line.
				HandleFailedEvent ("We have a problem", "Unable to get your notifications. Please try again in a moment.");
			}

			// Posted on success, on null and after a failure alike, so the overlay is always
			// dismissed and the list is refilled from the database. After a failure the dialog
			// message is already queued ahead of this one.
			handler.SendEmptyMessage(MSG_NOTIFICATION_RECEIVED);
		}

		public void FillLists ()
		{
			// Clearing first keeps repeated fills, one from OnCreate and one per network refresh,
			// from duplicating rows.
			ClearLists ();

			var notificationsDb = DatabaseHelper.GetNotifications ();

			// Dismissed ids are stored per user as one string, which is split into whole ids
			// before matching, so an id of 1 does not match a stored 12.
			var dismissedNotifciationsIds = UserDefaultsHelper.GetStringForKey (UserDefaultsHelper.Delete_Notifications_Key + GlobalBundle.localUser.UserId.ToString ());
			foreach (var notification in notificationsDb) {
				
				// The raw AddedOn string is shown as the row's third line without formatting.
				string dateTime = notification.AddedOn;
				if (!dismissedNotifciationsIds.Split(';').Contains(notification.NotificationID.ToString()))
				{
					notificationsCurrent.Add (notification.ToServiceContract());
					itemsCurrent.Add (new NotificationTableItem { 
						Heading = notification.Text, 
						SubSubHeading = dateTime, 
						IsFriendAcceptanceNotification = notification.NotificationTypeID == GalriVel.NotificationAction.FriendAcceptsMyFriendRequest.GetHashCode (),//this notification will have text with link that opens profile
						IsTeamAcceptanceNotification = notification.NotificationTypeID == GalriVel.NotificationAction.TeamLeaderAcceptsMyJoinRequest.GetHashCode (),//this notification will have text with link that opens profile
						IsConfirmMembershipNotification = notification.NotificationTypeID == GalriVel.NotificationAction.TeamMemberInvitesMe.GetHashCode (),
						ImageResource = notification.Thumbnail});
				}
			}

			// A new adapter over the refilled lists replaces the old one instead of notifying it
			// of changes.
			currentList.Adapter = new NotificationsAdapter (this, itemsCurrent, notificationsCurrent);
		}

		private void DeleteAndInsertNotificationsInDB (List<GalriVel.Notification> notifications)
		{
			List<DbNotification> tempList = new List<DbNotification> ();
			foreach (GalriVel.Notification notification in notifications) {
				// Converts each service notification before the stored set is replaced as a whole.
				tempList.Add (notification.ToDbNotification());
			}

			DatabaseHelper.DeleteAndInsertNotificationsInDB (tempList);
		}

		/// <summary>
		/// Downloads the friend list and writes each friend to the database. Service errors are not
		/// caught here; the MSG_DATA_UPDATED caller wraps this call in try/catch.
		/// </summary>
		public void RefreshData ()
		{
			List<GalriVel.MiniUser> users = new List<GalriVel.MiniUser> ();

			users = GalriVel.ServiceHandler.Instance.GetFriends (GlobalBundle.session.SessionId);
			int i = 0;
			foreach (GalriVel.MiniUser u in users) {
				DbFriend f = new DbFriend () {
					UserId = u.UserId,
					ProfileName = u.ProfileName,
					UserPicThumbnail = u.UserPicThumbnail,
					About = u.About,
					Score = u.Score,
					RelationshipToUser = u.RelationshipToUser
				};
				// i is the friend's position in the service result, counting 0, 1, 2 and so on.
				DatabaseHelper.InsertOrUpdateFriend (f, i);
				i++;
			}

		}

		public void RefreshTeamData ()
		{
			try
			{
				// If the service call or the conversion throws, the code stops before DeleteTeams
				// and the stored teams stay intact. Errors are swallowed silently.
				var teamsObject = GalriVel.ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
				var teams = teamsObject.Select(t => t.ToDbContract()).ToList();
				DatabaseHelper.DeleteTeams();
				DatabaseHelper.InsertTeams(teams);
			}
			catch
			{

			}
		}

		private void ClearLists ()
		{
			itemsCurrent.Clear ();
			notificationsCurrent.Clear ();
		}

		/// <summary>
		/// Converts a date string into relative text. For example, a notification at 23:00
		/// yesterday viewed at 08:00 today has difference.Days of 0 but a different date, so it
		/// gives "1 day ago". One three days back gives "3 days ago".
		/// </summary>
		private string GetDate (string notificationDate)
		{
			string date;
			TimeSpan difference = DateTime.Now - Convert.ToDateTime (notificationDate);
			if (DateTime.Now.Date == Convert.ToDateTime (notificationDate).Date) {
				date = "today";
			} else if (difference.Days <= 1){
				date = "1 day ago";
			}else {
				date = difference.Days.ToString () + " days ago";
			}

			return date;

		}

		/// <summary>
		/// position must be valid in both parallel lists. The adapter is rebuilt so the list view
		/// drops the row, and any loading overlay is dismissed.
		/// </summary>
		public void DeleteNotificationOnPosition (int position)
		{
			itemsCurrent.RemoveAt (position);
			notificationsCurrent.RemoveAt (position);

			currentList.Adapter = new NotificationsAdapter (this, itemsCurrent, notificationsCurrent);
			AndHUD.Shared.Dismiss ();
		}


		/// <summary>
		/// The receiver is kept in _receiver so the same instance can be referred to later.
		/// </summary>
		private void RegisterBroadcastReceiver ()
		{
			var intentFilter = new IntentFilter (MyGCMBroadcastReceiver.GCMBROADCAST_STARTED);
			intentFilter.AddCategory (Android.Content.Intent.CategoryDefault);

			_receiver = new MyGCMBroadcastReceiver (this);
			RegisterReceiver (_receiver, intentFilter);
		}

		internal void HandleNoInternet ()
		{
			string title = HelperMethods.ResourceString (Resource.String.check_your_connection);
			string message = HelperMethods.ResourceString (Resource.String.check_your_connection_and_try_again);
			HandleFailedEvent (title, message);
		}

		/// <summary>
		/// Safe to call from any thread: title and message are packed as [title, message] and shown
		/// by MSG_FAILED_EVENT on the handler's thread.
		/// </summary>
		internal void HandleFailedEvent (string title, string message)
		{
			ObjectWrapper<string[]> wrapper = new ObjectWrapper<string[]> (new string[] {title, message});
			handler.ObtainMessage (MSG_FAILED_EVENT, wrapper).SendToTarget ();
		}

		/// <summary>
		/// Queues removal of the row at position followed by a friends refresh; see
		/// MSG_DATA_UPDATED.
		/// </summary>
		internal void HandleDataUpdated (int position)
		{
			ObjectWrapper<int> wrapper = new ObjectWrapper<int> (position);
			handler.ObtainMessage (MSG_DATA_UPDATED, wrapper).SendToTarget ();
		}

		/// <summary>
		/// Queues removal of the row at position with no data refresh.
		/// </summary>
		internal void HandleNotificationDeleted (int position)
		{
			ObjectWrapper<int> wrapper = new ObjectWrapper<int> (position);
			handler.ObtainMessage (MSG_NOTIFICATION_DELETED, wrapper).SendToTarget ();
		}

		#region HandlerMessageReceiving
		/// <summary>
		/// Returning false lets the Handler also run its own HandleMessage after this callback.
		/// </summary>
		public bool HandleMessage (Message msg)
		{
			switch (msg.What) {

			case (MSG_GET_FILTERED_NOTIFICATION):
				{
                    // Moves the network call off the UI thread; its result comes back as
                    // MSG_NOTIFICATION_RECEIVED.
                    ThreadPool.QueueUserWorkItem(o => GetFilteredNotifications());
					break;
				}

				#region notification received
			case (MSG_NOTIFICATION_RECEIVED):
				{
					AndHUD.Shared.Dismiss ();
					FillLists ();

					break;
				}
				#endregion
				#region error message received
			case (MSG_FAILED_EVENT):
				{
					try {
						// A message whose payload is not the expected wrapper is dropped without
						// showing a dialog.
						ObjectWrapper<string[]> wrapper = (ObjectWrapper<string[]>)msg.Obj;
						string title = wrapper.Value [0];
						string message = wrapper.Value [1];
						HelperMethods.BuildAlertDialog (this, title, message);
					} catch {
					}
					break;
				}
				#endregion
				#region data updated received
			case (MSG_DATA_UPDATED):
				{

					try {
						ObjectWrapper<int> wrapper = (ObjectWrapper<int>)msg.Obj;
						int position = wrapper.Value;
						// Deleting is posted to run after this message completes. RefreshData then
						// calls the friends service on the thread pool.
						handler.Post (() => {
							DeleteNotificationOnPosition (position);
							ThreadPool.QueueUserWorkItem(o => {
								try {
									RefreshData ();
								} catch {
								}
							});
						}); 

						// The overlay is dismissed here, before the posted deletion runs.
						AndHUD.Shared.Dismiss ();
					} catch {
					}

					break;
				}
				#endregion

				#region notification deleted received
			case (MSG_NOTIFICATION_DELETED):
				{
					try {
						ObjectWrapper<int> wrapper = (ObjectWrapper<int>)msg.Obj;
						int position = wrapper.Value;
						// Posted rather than run directly, so the deletion happens after this
						// message is handled.
						handler.Post (() => {
							DeleteNotificationOnPosition (position);
						}); 
					} catch {
					}

					break;
				}
				#endregion
			default:
				break;
			}
			return false;
		}
		#endregion
	}

	// NotificationTableItem list items
	public class NotificationTableItem
	{
		public NotificationTableItem ()
		{
		}

		public NotificationTableItem (string heading)
		{
			Heading = heading;
		}

		/// <summary>
		/// Row model for NotificationsAdapter. FillLists sets the heading, third line, image and
		/// three type flags, but never SubHeading.
		/// </summary>
		public string Heading { set; get; }

		public string SubHeading { set; get; }

		public string SubSubHeading { set; get; }

		public string ImageResource { set; get; }

		/// <summary>
		/// Only one of these three flags can be true, because each compares the same
		/// NotificationTypeID with a different action.
		/// </summary>
		public bool IsFriendAcceptanceNotification {set; get;}

		public bool IsTeamAcceptanceNotification {set; get;}

		public bool IsConfirmMembershipNotification {set; get;}
	}
}
