/*
 * Team message board: lists a group's posts, lets permitted users post, and lets the author or the
 * admin remove posts. Network work runs on the thread pool behind an AndHUD overlay. LoadData
 * fetches the posts and hands off to the UI thread, where ReloadUIData rebuilds the rows and the
 * MessagesAdapter and dismisses the overlay. Posting and removing both call ReloadData to fetch
 * again when they succeed, or show an alert when they fail. The adapter calls back into
 * RemoveBoardMessage when a row's history text is tapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using GalriVel;
using static GalriVel.Filters;
using AndroidHUD;
using System.Threading;

namespace DalveTia
{
	public class TeamMessagesFragment : Fragment
	{
		/// <summary>
		/// Starts empty, so the first OnActivityCreated fetches. If the view is recreated while
		/// posts are held, the cached list is shown without a new fetch.
		/// </summary>
		List<BoardPost> messages = new List<BoardPost>();

		int groupId;
		ListView teamMessagesListView;
		EditText messageEditText;
		Button sendButton;

		View rootView;
		List<MessageTableItem> messageList;
		bool isMsgBoardLocked;
		int adminId;

		int userStatus;
		bool isPublic;

		public static TeamMessagesFragment NewInstance (int groupId, bool isMsgBoardLocked, int adminId, int userStatus, bool isPublic)
		{
			return new TeamMessagesFragment{ groupId = groupId, isMsgBoardLocked = isMsgBoardLocked, adminId = adminId, userStatus = userStatus, isPublic = isPublic };
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate (Resource.Layout.TeamMessageView, null);

			rootView = view;

			// Must follow the rootView assignment, because the view lookups search under rootView.
			SetVariablesAndEvents ();
			return view;
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			if (messages == null || messages.Count == 0) {
				ReloadData ();
			} else {
				ReloadUIData ();
			}

		}

		/// <summary>
		/// Runs on a pool thread. Each path ends in a dismissal of the overlay, either directly or
		/// through ReloadUIData.
		/// </summary>
		private void LoadData ()
		{
			if (!HelperMethods.IsNetworkConnectionOn (true)) {
				Activity.RunOnUiThread (() => AndHUD.Shared.Dismiss (Activity));
				return;
			}


			BoardMsgFilter searchBoardMessageFilter;

			searchBoardMessageFilter = 
		new BoardMsgFilter{ GroupId = groupId, NoWindowFilter = true };
			
			//	Messages
			if (GlobalBundle.session != null) {
				// Reading the board follows the same access rule as the members list: a public
				// group, or a Public, Admin or Confirmed status.
				if (isPublic || userStatus == (int)DBEnums.MembershipStatus.Public || userStatus == (int)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed) {
					
					try {
						messages = ServiceHandler.Instance.SearchBoardMessages (GlobalBundle.session.SessionId, searchBoardMessageFilter);

					} catch (Exception ex) {
						// The finally block still runs after this return, so the UI is refreshed
						// with the previous messages and the overlay is dismissed.
						return;
					} finally {
						
						Activity.RunOnUiThread (() => {
							ReloadUIData ();
						});
					}
				} else
					Activity.RunOnUiThread (() => AndHUD.Shared.Dismiss (Activity));
			} else
				Activity.RunOnUiThread (() => AndHUD.Shared.Dismiss (Activity));
		}

		private void ReloadData ()
		{

			// Callers are OnActivityCreated and the post and remove paths after a server success.
			// The overlay stays up until ReloadUIData or LoadData dismisses it.
			AndHUD.Shared.Show (Activity, "Loading...", -1, MaskType.Clear);

			ThreadPool.QueueUserWorkItem (o => 
			{
				LoadData ();
			});

		}

		private void ReloadUIData ()
		{
			// Clears the composer on every refresh, including the one after a successful post.
			messageEditText.Text = string.Empty;

			if (messages != null && messages.Count >= 0) {
				// isEnabled controls the remove link. On a locked board only the admin gets it.
				// Otherwise the author or the admin does. For example, an author who is not the
				// admin loses it when the board is locked.
				messageList = ( from msg in messages
			                   select (new MessageTableItem {
					ProfileName = msg.ProfileName,
					PostedOn = msg.PostedOn,
					SubHeading = msg.Message,
					ImageResource = msg.UserPicThumbnail,
					isEnabled = isMsgBoardLocked ? adminId == GlobalBundle.localUser.UserId : (msg.UserId == GlobalBundle.localUser.UserId) ? true : 
					adminId == GlobalBundle.localUser.UserId ? true : false,
					BoardMsgId = msg.BoardMsgId

				})).ToList ();

				teamMessagesListView.Adapter = new MessagesAdapter (Activity, messageList, this);
			}

			// Runs even when messages is null, so the overlay never stays up.
			AndHUD.Shared.Dismiss (Activity);
		}

		/// <summary>
		/// Runs on a pool thread. A null result is turned into an exception so it reaches the same
		/// alert as a service failure.
		/// </summary>
		private void PostBoardMessage ()
		{
			try {
				BoardPost boardMsg = ServiceHandler.Instance.PostBoardMessage (GlobalBundle.session.SessionId, new BoardMsg{Message = messageEditText.Text, PopulationId = groupId, UserId = GlobalBundle.localUser.UserId.Value});

				if (boardMsg != null)
					ReloadData ();
				else
					throw new Exception ("Unable to post a message");

			} catch (Exception ex) {
				
				Activity.RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();

					Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder (Activity);
					alert.SetTitle ("Unable to post a message");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage (ex.Message);
					alert.SetPositiveButton ("OK", (ss, ee) => {
              
					});
					alert.Show ();
				});
			}
		}

		/// <summary>
		/// Called from the adapter on a pool thread. With no network it returns before any overlay
		/// is shown. On success ReloadData shows the overlay again and the refresh clears it.
		/// </summary>
		public void RemoveBoardMessage (long id)
		{

			if (!HelperMethods.IsNetworkConnectionOn (true))
				return;

			try {
				AndHUD.Shared.Show (Activity, "Removing message...", -1, MaskType.Clear);

				var result = ServiceHandler.Instance.DeleteBoardMessage (GlobalBundle.session.SessionId, id);

				if (result)
					ReloadData ();
				else
					throw new Exception ("Unable to remove a message");

			} catch (Exception ex) {
				Activity.RunOnUiThread (() => {
					AndHUD.Shared.Dismiss (Activity);

					Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder (Activity);
					alert.SetTitle ("Unable to remove a message");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage (ex.Message);
					alert.SetPositiveButton ("OK", (ss, ee) => {
              
					});
					alert.Show ();
				});
			}
		}

		private void SetVariablesAndEvents ()
		{
			// These lookups need rootView, which OnCreateView sets first.
			teamMessagesListView = rootView.FindViewById<ListView> (Resource.Id.teamMessagesListView);
			messageEditText = rootView.FindViewById<EditText> (Resource.Id.messageEditText);
			sendButton = rootView.FindViewById<Button> (Resource.Id.sendButton);

			// The composer appears only when the board is unlocked or the user is the admin, and
			// the status is Public, Admin or Confirmed. isPublic alone does not allow posting.
			if (((!isMsgBoardLocked ||
			    (adminId == GlobalBundle.localUser.UserId)) && (userStatus == (int)DBEnums.MembershipStatus.Public || userStatus == (int)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed)) == false) {
			
				// A hidden composer also gets no click handler.
				sendButton.Visibility = ViewStates.Gone;
				messageEditText.Visibility = ViewStates.Gone;
			} else
				sendButton.Click += OnSendButtonClick;

		}

		/// <summary>
		/// Returns an empty string when the text is valid. For example, "   " is not empty, but it
		/// trims to empty and gets the second message.
		/// </summary>
		private String CheckMessageIsValid ()
		{
			String msgErrors = "";
			if (String.IsNullOrEmpty (messageEditText.Text))
				msgErrors = "Please enter message text.";
			else if (messageEditText.Text.Trim () == String.Empty)
				msgErrors = "Please make sure your message content do not contain blank spaces!";

			return msgErrors;
		}

		private void OnSendButtonClick (object sender, EventArgs e)
		{
			
			if (!HelperMethods.IsNetworkConnectionOn (true))
				return;

			string msgErrors = CheckMessageIsValid ();
			// With a non-empty error string nothing is posted. The analytics event below is sent
			// in every case except no network.
			if (String.IsNullOrEmpty (msgErrors))
			{
				AndHUD.Shared.Show (Activity, "Posting message...", -1, MaskType.Clear);
				ThreadPool.QueueUserWorkItem (o => 
				{
					PostBoardMessage ();
				});
			}

			// Google analytics
			GoogleAnalyticsHelper.SendUXClickEvent(Activity, "TeamsOnSendButtonClick");
		}
	}

	/// <summary>
	/// One board row. isEnabled decides whether the row's remove link is shown.
	/// </summary>
	public class MessageTableItem
	{
		public String SubHeading { set; get; }
		public String ImageResource { set; get; }
		public Boolean isEnabled { set; get; }
		public long BoardMsgId { set; get; }

		public String ProfileName { set; get; }

		public String PostedOn { set; get; }

	}

	public class MessagesAdapter : BaseAdapter <MessageTableItem>
	{
		List<MessageTableItem> items;

		Activity context;
		TeamMessagesFragment teamMessagesFragment;

		public MessagesAdapter (Activity context, List<MessageTableItem> items, TeamMessagesFragment teamMessagesFragment)
		{
			this.context = context;
			this.items = items;
			this.teamMessagesFragment = teamMessagesFragment;
		}

		public override long GetItemId (int position)
		{
			// Row ids are positions, not BoardMsgId.
			return position;
		}

		public override MessageTableItem this[int position] {
			get{ return items[position]; }
		}

		public override int Count {
			get{ return items.Count; }
		}

		/// <summary>
		/// Replaces the backing list and tells the ListView to redraw.
		/// </summary>
		public void updateMessageList (List<MessageTableItem> items)
		{
			this.items = items;
			NotifyDataSetChanged ();
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			MessageTableItem item = items [position];
			View view = convertView;
			TextView historyTextView;
			// The click handler is attached only when a row is inflated, so recycled rows never
			// get a second subscription. The current position travels in the Tag, which is reset
			// on every bind.
			if (view == null) {
				view = context.LayoutInflater.Inflate (Resource.Layout.TeamMessagesTableItem, null);
				historyTextView = view.FindViewById<TextView> (Resource.Id.history);
				historyTextView.Click += OnRemoveMessageClick;
			} else {
				historyTextView = view.FindViewById<TextView> (Resource.Id.history);
			}

			historyTextView.Tag = position;

			DateTime pDate;

			try {
				// If PostedOn cannot be parsed, the current time is shown instead.
				pDate = Convert.ToDateTime (item.PostedOn).ToLocalTime ();
			} catch (Exception) {
				pDate = DateTime.Now;
			}

			view.FindViewById<TextView> (Resource.Id.profileName).Text = item.ProfileName + " on " + pDate.ToString ("MMM d @ h:mm tt");
			view.FindViewById<TextView> (Resource.Id.message).Text = item.SubHeading;
			HelperMethods.DisplayImage (item.ImageResource, Resource.Id.userImageView, view, false);

			if (!item.isEnabled) {
				historyTextView.Visibility = ViewStates.Gone;
			} else {
				historyTextView.Visibility = ViewStates.Visible;
			}
			return view;
		}

		private void OnRemoveMessageClick (object sender, EventArgs e)
		{
			// The id is read here, before queuing, so the delete targets the row that was tapped.
			int position = (int)((TextView)sender).Tag;
			long id = items [position].BoardMsgId;
			ThreadPool.QueueUserWorkItem (o => 
			{
				teamMessagesFragment.RemoveBoardMessage (id);
			});
		}
	}
}
