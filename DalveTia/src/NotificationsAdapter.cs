using System;
using System.Collections.Generic;
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalriVel;
using System.Threading.Tasks;
using System.Threading;
using AndroidHUD;
using System.Linq;

namespace DalveTia
{
	/// <summary>
	/// Binds notifications to list rows and runs the accept, decline and delete actions for them.
	/// items feeds the rows, and itemsCurrent holds the backend data at the same positions.
	/// </summary>
	public class NotificationsAdapter : BaseAdapter<NotificationTableItem> {
		private List<NotificationTableItem> items;
		private Activity activity;
		private List<GalriVel.Notification> itemsCurrent;
		private List<int> addedEventPositions;
		
		public NotificationsAdapter(Activity activity, List<NotificationTableItem> items, List<GalriVel.Notification> itemsCurrent)
		{
			this.activity = activity;
			this.items = items;
			this.itemsCurrent = itemsCurrent;
			addedEventPositions = new List<int>();
		}

		public override long GetItemId(int position) {
			return position;
		}
		public override NotificationTableItem this[int position] {
			get { return items[position]; }
		}
		public override int Count {
			get { return items.Count; }
		}
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var item = items[position];
			var view = convertView;
			if(view == null) { // no view to re-use, create new
				view = activity.LayoutInflater.Inflate(Resource.Layout.NotificationsEntry, null);
			}
			view.FindViewById<TextView> (Resource.Id.textView_notification_message_heading).Text = item.Heading;
			DateTime dateValue;
			// The saved local format is tried first, then any general date format. When neither
			// parses, the current time is shown instead.
			if (DateTime.TryParseExact(item.SubSubHeading, UserDefaultsHelper.DATE_FORMAT_SAVE_TO_LOCAL_DB2, System.Globalization.CultureInfo.InvariantCulture, 
				System.Globalization.DateTimeStyles.None, out dateValue)) {
				dateValue = dateValue.ToLocalTime();
			} else if (DateTime.TryParse (item.SubSubHeading, out dateValue)) {
				dateValue = dateValue.ToLocalTime();
			} else {
				dateValue = DateTime.Now.ToLocalTime();
			}
			// For example, a notice at 15:07 on 5 March shows as "Mar 5 @ 3:07 PM".
			view.FindViewById<TextView> (Resource.Id.textView_message_date).Text = dateValue.ToString("MMM d @ h:mm tt");

			HelperMethods.DisplayImage(item.ImageResource, Resource.Id.imageView_message_user, view);

			if(item.IsFriendAcceptanceNotification || item.IsTeamAcceptanceNotification || item.IsConfirmMembershipNotification) {
				view.FindViewById<ImageView>(Resource.Id.imageView_accept_message).Visibility = ViewStates.Visible;
				view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).Visibility = ViewStates.Visible;
				view.FindViewById<ImageView>(Resource.Id.imageView_accept_message).SetColorFilter (new Android.Graphics.Color (61, 216, 76));
				view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).SetColorFilter (new Android.Graphics.Color (255, 0, 0));

				// Each handler reads this Tag as an index into itemsCurrent, so itemsCurrent must
				// stay in the same order and length as items.
				view.FindViewById<ImageView>(Resource.Id.imageView_accept_message).Tag = position;
				view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).Tag = position;

				// The heading is narrower when the accept and decline buttons take up space. It is
				// widened to 230 when only the delete button shows.
				view.FindViewById<TextView>(Resource.Id.textView_notification_message_heading).SetWidth(160);

				// Handlers are attached at most once per list position, so a position already in
				// addedEventPositions gets no new handler. The Tag set above is refreshed on every
				// call, so a handler reads the position from the tapped view, not from when it was
				// attached.
				if(!addedEventPositions.Any(p => p == position)) {
					addedEventPositions.Add(position);
					if(item.IsFriendAcceptanceNotification) {
						view.FindViewById<ImageView>(Resource.Id.imageView_accept_message).Click += AcceptFriend;
						view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).Click += DeclineFriend;
					} else if(item.IsTeamAcceptanceNotification) {
						view.FindViewById<ImageView>(Resource.Id.imageView_accept_message).Click += AcceptInvitation;
						view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).Click += DeclineInvitation;
					} else if(item.IsConfirmMembershipNotification) {
						view.FindViewById<ImageView>(Resource.Id.imageView_accept_message).Click += ConfirmMembership;
						view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).Click += DeclineMembership;
					}
				}
			} else {
				// Invisible, not gone, so the row keeps the same layout as rows that show both
				// buttons.
				view.FindViewById<ImageView>(Resource.Id.imageView_accept_message).Visibility = ViewStates.Invisible;

				view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).Tag = position;

				// Removing before adding leaves exactly one DeleteNotification handler on a reused
				// view, however many times this row is bound.
				view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).Click -= DeleteNotification;
				view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).Click += DeleteNotification;

				view.FindViewById<ImageView>(Resource.Id.imageView_delete_message).ClearColorFilter ();
				view.FindViewById<TextView>(Resource.Id.textView_notification_message_heading).SetWidth(230);
			}

			return view;
		}

		private void AcceptFriend(Object sender, EventArgs e) {
			var notifyActivity = (NotificationsActivity)activity;
			// Every action needs the network. When offline, the activity is told and no HUD is
			// shown.
			if(!HelperMethods.IsNetworkConnectionOn()) {
				notifyActivity.HandleNoInternet();
				return;
			}
			// A duration of -1 keeps the HUD up until it is dismissed.
			AndHUD.Shared.Show(activity, "Loading...", -1, MaskType.Clear);
			int position = (int) ((View)sender).Tag;
			Task.Factory.StartNew (() => {
				try {
					// CallbackParams is split on ':' and the second field is the roster id. If
					// there is no ':', the index throws, and the catch reports a failure.
					string rosterID = itemsCurrent[position].CallbackParams.ToString().Split(new char[]{':'})[1];
					// NotificationID.Value throws when the id is null, and the catch reports this
					// as a failure.
					long notID = itemsCurrent[position].NotificationID.Value;
					int notTypeId = itemsCurrent[position].NotificationTypeID;

					// The notice is deleted on the service only after the request succeeds, so a
					// failed request leaves it in place to try again.
					var wasAccepted = ServiceHandler.Instance.AcceptFriend(GlobalBundle.session.SessionId, rosterID);
					if(wasAccepted) {
						ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
					} else {
						notifyActivity.HandleFailedEvent("Could not accept friend request", "Could not accept friend request!");
					}

					// The local row is deleted on its own thread, so the list update below can run
					// before that deletion finishes.
					if (wasAccepted) {
						Thread t = new Thread(() => { 
							DatabaseHelper.DeleteNotificationWithServiceId(notID);
						});
						t.Start ();
					}

					if(wasAccepted) {
						notifyActivity.HandleDataUpdated(position);
					}
				} catch(Exception ex) {
					notifyActivity.HandleFailedEvent("Could not accept friend request", ex.Message);
				}
			});
		}

		private void DeclineFriend(Object sender, EventArgs e) {
			var notifyActivity = (NotificationsActivity)activity;
			if(!HelperMethods.IsNetworkConnectionOn()) {
				notifyActivity.HandleNoInternet();
				return;
			}
			AndHUD.Shared.Show(activity, "Loading...", -1, MaskType.Clear);
			Task.Factory.StartNew (() => {
				try {
					var position = (int) ((View)sender).Tag;
					long notID = itemsCurrent[position].NotificationID.Value;
					int notTypeId = itemsCurrent[position].NotificationTypeID;
					string rosterID = itemsCurrent[position].CallbackParams.ToString().Split(new char[]{':'})[1];

					var wasAccepted = ServiceHandler.Instance.DeclineFriend(GlobalBundle.session.SessionId, rosterID);
					if(wasAccepted) {
						ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
					} else {
						notifyActivity.HandleFailedEvent("Could not decline friend request", "Could not decline friend request!");
					}
					
					if (wasAccepted) {
						Thread t = new Thread (() => {
							DatabaseHelper.DeleteNotificationWithServiceId(notID);
						});
						t.Start ();
					}

					if(wasAccepted) {
						notifyActivity.HandleDataUpdated(position);
					}
				} catch(Exception ex) {
					notifyActivity.HandleFailedEvent("Could not decline friend request", ex.Message);
				}
			});
		}

		private void AcceptInvitation(Object sender, EventArgs e) {
			var notifyActivity = (NotificationsActivity)activity;
			if(!HelperMethods.IsNetworkConnectionOn()) {
				notifyActivity.HandleNoInternet();
				return;
			}
			AndHUD.Shared.Show(activity, "Loading...", -1, MaskType.Clear);
			Task.Factory.StartNew (() => {
				try {
					var position = (int) ((View)sender).Tag;
					long notID = itemsCurrent[position].NotificationID.Value;
					int notTypeId = itemsCurrent[position].NotificationTypeID;
					// CallbackParams holds two ';'-separated parts. The invitation id is the value
					// after ':' in the second part. A shorter string throws into the catch.
					var array = itemsCurrent[position].CallbackParams.ToString().Split(new char[]{';'})[1].Split(new char[]{':'});
					string invitationId = array[1];
					
					var wasAccepted = ServiceHandler.Instance.AcceptInvitation(GlobalBundle.session.SessionId, invitationId);
					if(wasAccepted) {
						ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
					} else {
						notifyActivity.HandleFailedEvent("Could not accept group invitation", "Could not accept group invitation!");
					}	

					if (wasAccepted) {
						Thread t = new Thread (() => {
							DatabaseHelper.DeleteNotificationWithServiceId(notID);
						});
						t.Start ();
					}

					if(wasAccepted) {
						notifyActivity.HandleDataUpdated(position);
					}
					AndHUD.Shared.Dismiss(null);
				} catch(Exception ex) {
					notifyActivity.HandleFailedEvent("Could not accept group invitation", ex.Message);
				}
			});
		}

		private void DeclineInvitation(Object sender, EventArgs e) {
			var notifyActivity = (NotificationsActivity)activity;
			if(!HelperMethods.IsNetworkConnectionOn()) {
				notifyActivity.HandleNoInternet();
				return;
			}
			AndHUD.Shared.Show(activity, "Loading...", -1, MaskType.Clear);
			Task.Factory.StartNew (() => {
				try {
					var position = (int) ((View)sender).Tag;
					long notID = itemsCurrent[position].NotificationID.Value;
					int notTypeId = itemsCurrent[position].NotificationTypeID;
					var array = itemsCurrent[position].CallbackParams.ToString().Split(new char[]{';'})[1].Split(new char[]{':'});
					string invitationId = array[1];
					
					var wasAccepted = ServiceHandler.Instance.DeclineInvitation(GlobalBundle.session.SessionId, invitationId);
					if(wasAccepted) {
						ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
					} else {
						notifyActivity.HandleFailedEvent("Could not decline group invitation", "Could not decline group invitation!");
					}

					if (wasAccepted) {
						Thread t = new Thread (() => {
							DatabaseHelper.DeleteNotificationWithServiceId(notID);
						});
						t.Start ();
					}

					if(wasAccepted) {
						notifyActivity.HandleDataUpdated(position);
					}
					AndHUD.Shared.Dismiss(null);
				} catch(Exception ex) {
					notifyActivity.HandleFailedEvent("Could not decline group invitation", ex.Message);
				}
			});
		}

		/// <summary>
		/// Membership confirm and decline take both a group id and a roster id from CallbackParams.
		/// </summary>
		private void ConfirmMembership(Object sender, EventArgs e) {
			var notifyActivity = (NotificationsActivity)activity;
			if(!HelperMethods.IsNetworkConnectionOn()) {
				notifyActivity.HandleNoInternet();
				return;
			}
			AndHUD.Shared.Show(activity, "Loading...", -1, MaskType.Clear);
			Task.Factory.StartNew (() => {
				try {
					var position = (int) ((View)sender).Tag;
					long notID = itemsCurrent[position].NotificationID.Value;
					int notTypeId = itemsCurrent[position].NotificationTypeID;
					// The first ';' part carries the group id and the second carries the roster
					// id, each after a ':'.
					var groupIdParts = itemsCurrent[position].CallbackParams.ToString().Split(new char[]{';'})[0].Split(new char[]{':'});
					string groupId = groupIdParts[1];
					var rosterIdParts = itemsCurrent[position].CallbackParams.ToString().Split(new char[]{';'})[1].Split(new char[]{':'});
					string rosterId = rosterIdParts[1];
					
					var wasAccepted = ServiceHandler.Instance.ConfirmMembership(GlobalBundle.session.SessionId, groupId, rosterId);
					// This service call returns a string, and only the exact text "True" counts as
					// success.
					if(wasAccepted == "True") {
						ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
					} else {
						notifyActivity.HandleFailedEvent("Could not confirm membership", "Could not confirm membership!");
					}	
					
					if (wasAccepted == "True") {
						Thread t = new Thread (() => { 
							DatabaseHelper.DeleteNotificationWithServiceId(notID);
						});
						t.Start ();
					}
					
					if(wasAccepted == "True") {
						notifyActivity.HandleDataUpdated(position);
					}
					AndHUD.Shared.Dismiss(null);
				}catch(Exception ex) {
					notifyActivity.HandleFailedEvent("Could not confirm membership", ex.Message);
				}
			});
		}

		private void DeclineMembership(Object sender, EventArgs e) {
			var notifyActivity = (NotificationsActivity)activity;
			if(!HelperMethods.IsNetworkConnectionOn()) {
				notifyActivity.HandleNoInternet();
				return;
			}
			AndHUD.Shared.Show(activity, "Loading...", -1, MaskType.Clear);
			Task.Factory.StartNew (() => {
				try {
					var position = (int) ((View)sender).Tag;
					long notID = itemsCurrent[position].NotificationID.Value;
					int notTypeId = itemsCurrent[position].NotificationTypeID;
					var groupIdParts = itemsCurrent[position].CallbackParams.ToString().Split(new char[]{';'})[0].Split(new char[]{':'});
					string groupId = groupIdParts[1];
					var rosterIdParts = itemsCurrent[position].CallbackParams.ToString().Split(new char[]{';'})[1].Split(new char[]{':'});
					string rosterId = rosterIdParts[1];
					
					var wasAccepted = ServiceHandler.Instance.DeclineMembership(GlobalBundle.session.SessionId, groupId, rosterId);
					if(wasAccepted == "True") {
						ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
					} else {
						notifyActivity.HandleFailedEvent("Could not decline membership", "Could not decline membership!");
					}

					if (wasAccepted == "True") {
						Thread t = new Thread (() => {
							DatabaseHelper.DeleteNotificationWithServiceId(notID);
						});
						t.Start ();
					}

					if(wasAccepted == "True") {
						notifyActivity.HandleDataUpdated(position);
					}
					AndHUD.Shared.Dismiss(null);
				} catch(Exception ex) {
					notifyActivity.HandleFailedEvent("Could not decline membership", ex.Message);
				}
			});
		}

		/// <summary>
		/// Chooses between a local-only delete, a locally marked delete and a service delete, based
		/// on the notice's type and target.
		/// </summary>
		private void DeleteNotification(Object sender, EventArgs e) {
			var notifyActivity = (NotificationsActivity)activity;
			if(!HelperMethods.IsNetworkConnectionOn()) {
				notifyActivity.HandleNoInternet();
				return;
			}
			AndHUD.Shared.Show(activity, "Loading...", -1, MaskType.Clear);
			Task.Factory.StartNew (() => {
				try {
					var position = (int) ((View)sender).Tag;
					
					long notID = itemsCurrent[position].NotificationID.Value;
					int notTypeId = itemsCurrent[position].NotificationTypeID;
					// Types 1, 33 and -1 are removed only from the list and the local store; no
					// service call is made for them.
					if(notTypeId == 1 || notTypeId == 33 || notTypeId == -1) {
						DeleteNotificationFromLocalDB(position, notID);
						AndHUD.Shared.Dismiss(null);
					} else if(itemsCurrent[position].TargetUserID == null && itemsCurrent[position].TargetPopulationID != null) {
						MarkDeleteNotification(position, notID);
						AndHUD.Shared.Dismiss(null);
					} else {
						var wasDeleted = ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, notID.ToString());
						if(wasDeleted) {
							DeleteNotificationFromLocalDB(position, notID);
						}
						AndHUD.Shared.Dismiss(null);
					}
				} catch {}
			});
		}
		
		/// <summary>
		/// Removes the row from the list first, then deletes the stored notice by its service id.
		/// </summary>
		public void DeleteNotificationFromLocalDB(int positionOnListView, long notificationId) {
			((NotificationsActivity)activity).HandleNotificationDeleted(positionOnListView);
			DatabaseHelper.DeleteNotificationWithServiceId(notificationId);
		}

		/// <summary>
		/// Hides a notice locally and records its id in a per-user deleted list, without a service
		/// call.
		/// </summary>
		public void MarkDeleteNotification(int positionOnListView, long notificationId) {
			((NotificationsActivity)activity).HandleNotificationDeleted(positionOnListView);
			// The ids are kept per user as one string, each followed by ';'. For example, "12;40;"
			// with id 57 becomes "12;40;57;".
			string ids = UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.Delete_Notifications_Key + GlobalBundle.localUser.UserId.ToString());
			ids = ids + notificationId + ";";
			UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.Delete_Notifications_Key + GlobalBundle.localUser.UserId.ToString(), ids);
		}
	}
}
