/*
 * Lets the user search profiles by text, page through the results, and then open a profile or send
 * a friend request from the list. Each text change and each Enter key press starts a search from
 * offset 0, and each Load more tap raises offset by one to fetch the next window of windowSize
 * results. Searches run on a worker thread. Only a reply whose captured request id still equals
 * searchRequestId is applied on the UI thread, through UpdateList, which fills the parallel lists
 * itemsSearch and resultSearch and rebuilds the adapter. The spinner turns on before each request
 * and off once a reply, an error or an empty query is handled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Views.Animations;

using static GalriVel.Filters;

namespace DalveTia
{
	[Activity (Label = "AddFriendsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class AddFriendsActivity : Activities.BaseActivity
	{
		private EditText searchEditText;
		private ListView listViewSearch;
		private Button cancelSearchButton;
		private LinearLayout loadMoreLinearLayout;
		private TextView loadMoreTextView;
		private ImageView searchSpinner;
		private Animation spinnerAnimation;
		private RelativeLayout loadingRelativeLayout;
		private TextView searchResultsText;
		View line;
		List<AddFriendTableItem> itemsSearch;
		/// <summary>
		/// Sent as WindowSize and also used by UpdateList as the page size that makes Load more
		/// appear.
		/// </summary>
		int windowSize = 10;
		List<GalriVel.MiniUser> resultSearch;
		/// <summary>
		/// Sent as WindowOffset; it is reset to 0 for new text and raised by one for each Load more
		/// tap.
		/// </summary>
		int offset = 0;
		/// <summary>
		/// Incremented for each request; only the reply to the latest request is applied.
		/// </summary>
		int searchRequestId;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.AddFriends);

			ActionBar.Hide ();

			SetVariablesAndEvents ();
			GoogleAnalyticsHelper.SendAppView(this);
		}

		protected override void OnStart() {
			base.OnStart();

			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();

			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			// Each resume shows an empty list and hides the load-more row, line and results label,
			// while resultSearch keeps its earlier data.
			listViewSearch.Adapter = new AddFriendAdapter (this, new List<AddFriendTableItem>(), resultSearch);

			if (loadMoreLinearLayout != null) {
				loadMoreLinearLayout.Visibility = ViewStates.Gone;
			}

			if (line != null) {
				line.Visibility = ViewStates.Gone;
			}

			if (searchResultsText != null) {
				searchResultsText.Visibility = ViewStates.Gone;
			}

			isVisible = true;
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			isVisible = false;
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (DalveTia.Resource.Menu.cancel_menu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			case Resource.Id.action_cancel:
				Finish ();
				break;
			}

			return true;
		}

		private void SetVariablesAndEvents()
		{
			searchSpinner = FindViewById<ImageView> (Resource.Id.searchProgress);
			spinnerAnimation = AnimationUtils.LoadAnimation (this, Resource.Animation.indeterminate_progress_search);

			loadingRelativeLayout = FindViewById<RelativeLayout> (Resource.Id.loadingLayoutRelative);
			loadingRelativeLayout.Visibility = ViewStates.Gone;

			searchResultsText = FindViewById<TextView> (Resource.Id.searchResults);
			searchResultsText.Visibility = ViewStates.Gone;

			loadMoreLinearLayout = FindViewById<LinearLayout> (Resource.Id.loadMoreLayout);
			loadMoreTextView = FindViewById<TextView> (Resource.Id.loadMoreView);
			loadMoreTextView.Click += LoadMoreClick;
			loadMoreLinearLayout.Visibility = ViewStates.Gone;

			line = FindViewById<View> (Resource.Id.line);
			line.Visibility = ViewStates.Gone;

			searchEditText = FindViewById<EditText> (Resource.Id.searchEditText);
			searchEditText.AfterTextChanged += AfterTextChanged;

			itemsSearch = new List<AddFriendTableItem>();

			cancelSearchButton = FindViewById<Button> (Resource.Id.cancelSearchButton);

			listViewSearch = FindViewById<ListView> (Resource.Id.searchListView);
			listViewSearch.ItemClick -= OnListItemClick;
			listViewSearch.ItemClick += OnListItemClick;
			// Runs for every key event, so the spinner turns on and offset resets on each key.
			// e.Handled stays false so ordinary typing still reaches the EditText, and only Enter
			// down is consumed.
			searchEditText.KeyPress += (object sender, View.KeyEventArgs e) => {
				TurnSpinnerOn();
				offset = 0;

				e.Handled = false;
				if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter) {
					e.Handled = true;
					if (searchEditText.Text != string.Empty) {
						// Taking the id before the task starts lets a later search supersede this
						// one: if "ab" gets id 4 and "abc" gets id 5, a late reply for id 4 finds
						// 4 != 5 and is dropped.
						int requestId = ++searchRequestId;
						Task.Factory.StartNew (() => {
							try {
								var filter = new ProfileFilter { ExcludedUserID = GlobalBundle.localUser.UserId.Value, TheString = searchEditText.Text, CallerApp = (byte)GalriVel.CallerApps.ObbeTec, WindowSize = windowSize, WindowOffset = offset };
								var resultSearchTemp = GalriVel.ServiceHandler.Instance.SearchProfiles (GlobalBundle.session.SessionId, filter);
								if (resultSearchTemp != null) {
									RunOnUiThread (() => {
										if (requestId == searchRequestId) UpdateList (resultSearchTemp, true, true);
									});
								} else {
									RunOnUiThread (() => { if (requestId == searchRequestId) TurnSpinnerOff (); });
								}
							} catch (Exception) {
								RunOnUiThread (() => { if (requestId == searchRequestId) TurnSpinnerOff (); });
							}
						});
					} else {
						// An empty query shows an empty list without calling the service.
						listViewSearch.Adapter = new AddFriendAdapter (this, new List<AddFriendTableItem>(), resultSearch);
						TurnSpinnerOff ();
					}
				}
			};	

			cancelSearchButton.Click += (object sender, EventArgs e) => 
			{
				Finish();					
			};
		}

		/// <summary>
		/// Shared by typing and Load more, which are told apart by sender. The EditText, via
		/// AfterTextChanged, starts a fresh list; any other sender, here the Load more TextView,
		/// appends the next page and scrolls to the end.
		/// </summary>
		private void SearchProfiles(object sender, EventArgs args)
		{
			if (!HelperMethods.IsNetworkConnectionOn (this, false)) {
				RunOnUiThread(() => {
					var builder = new AlertDialog.Builder (this);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					});
					builder.Show ();
				});
				return;
			}

			if (searchEditText.Text != string.Empty) {
				int requestId = ++searchRequestId;
				Task.Factory.StartNew (() => {
					try {
						// The filter is built inside the task, so it reads offset and the text
						// when the task runs, not when it was queued.
						var filter = new ProfileFilter { ExcludedUserID = GlobalBundle.localUser.UserId.Value, TheString = searchEditText.Text, CallerApp = (byte)GalriVel.CallerApps.ObbeTec, WindowSize = windowSize, WindowOffset = offset };
						var resultSearchTemp = GalriVel.ServiceHandler.Instance.SearchProfiles (GlobalBundle.session.SessionId, filter);
						if (resultSearchTemp != null) {
							RunOnUiThread (() => {
								if (requestId != searchRequestId) return;
								if(sender.GetType() == typeof(EditText))
								{
									UpdateList (resultSearchTemp, true, true);
								}
								else
								{
									UpdateList (resultSearchTemp, false, false);
								}
							});
						}
					} catch (Exception) {
						// A failed Load more takes back its offset increment so the next tap asks
						// for the same window again, and it re-enables the link that LoadMoreClick
						// disabled.
						RunOnUiThread (() => {
							if (requestId != searchRequestId) return;
							if (sender.GetType () != typeof(EditText))
								offset--;
							loadMoreTextView.Enabled = true;
							TurnSpinnerOff ();
						});
					}

				});
			} else {
				listViewSearch.Adapter = new AddFriendAdapter (this, new List<AddFriendTableItem>(), resultSearch);
				TurnSpinnerOff ();
				searchResultsText.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Appends each returned user to itemsSearch and resultSearch at the same index, clearing
		/// both first when clearList is set, and then builds a fresh adapter over those lists.
		/// first suppresses the scroll to the last row, which only a Load more reply performs.
		/// </summary>
		private void UpdateList (List<GalriVel.MiniUser> list, bool clearList, bool first = false)
		{
			if (resultSearch == null) {
				resultSearch = new List<GalriVel.MiniUser> ();
			} 

			if (clearList) {
				itemsSearch.Clear ();
				resultSearch.Clear ();
			}

			foreach (var item in list) {
				// Only a RelationshipToUser of 0 or 3 keeps the add button visible; any other
				// value, including null, marks the request as sent and hides the button.
				itemsSearch.Add (new AddFriendTableItem { Heading = item.ProfileName, ImageResource = item.UserPicThumbnail, IsRequestSent = !(item.RelationshipToUser == 0 || item.RelationshipToUser == 3) });
				resultSearch.Add (item);
			}

			// With an empty search box the lists are still updated but no adapter is built, so a
			// reply that arrives after the text was cleared is not shown.
			if (searchEditText.Text.Length > 0) {
				// A full page (windowSize results) is taken to mean more may exist and shows Load
				// more; a shorter page leaves it as it was.
				if(list.Count >= windowSize)
				{
					loadMoreLinearLayout.Visibility = ViewStates.Visible;
					line.Visibility = ViewStates.Visible;
				}

				listViewSearch.Adapter = new AddFriendAdapter (this, itemsSearch, resultSearch);

				if (!first) {
					// Posting delays the scroll until the ListView has taken the new adapter, so
					// Count includes the appended rows.
					listViewSearch.Post (new Java.Lang.Runnable (delegate {
						listViewSearch.SetSelection (listViewSearch.Count - 1);
					}));
				}
			}

			loadMoreTextView.Enabled = true;
			TurnSpinnerOff ();
		}

		private void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (!HelperMethods.IsNetworkConnectionOn (this, false)) {
				RunOnUiThread(() => {
					var builder = new AlertDialog.Builder (this);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					});
					AndroidHUD.AndHUD.Shared.Dismiss (null);
					builder.Show ();
				});
				return;
			}

			var activity = new Intent (this, typeof(FriendDetailsActivity));
			// e.Position indexes resultSearch directly, which relies on the adapter rows matching
			// resultSearch order.
			activity.PutExtra ("friendId", resultSearch [e.Position].UserId);
			activity.PutExtra ("friendName", resultSearch [e.Position].ProfileName);
			activity.PutExtra ("relationshipToUser", (int)resultSearch [e.Position].RelationshipToUser.Value);
			activity.PutExtra ("userPicThumbnail", resultSearch [e.Position].UserPicThumbnail);
			// Score is added only when present and non-zero, so for a zero score the details
			// screen gets no score extra.
			if (resultSearch [e.Position].Score != null && resultSearch [e.Position].Score != 0) {
				activity.PutExtra ("score", (double)resultSearch [e.Position].Score.Value);
			}
			StartActivity (activity);
		}

		private void AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
		{
			// Hides Load more before the new search so a row left from the previous query is not
			// offered; UpdateList shows it again only for a full page.
			loadMoreLinearLayout.Visibility = ViewStates.Gone;
			line.Visibility = ViewStates.Gone;

			TurnSpinnerOn ();
			offset = 0;
			SearchProfiles(sender, e);
		}

		private void LoadMoreClick(object sender, EventArgs e)
		{
			TurnSpinnerOn ();
			offset++;

			// Disabled until the reply arrives, so a second tap cannot raise offset twice for one
			// page.
			loadMoreTextView.Enabled = false;
			SearchProfiles (sender, e);
		}

		/// <summary>
		/// Also shows the results label. TurnSpinnerOff leaves the label visible; only startup,
		/// OnResume and an empty query in SearchProfiles hide it again.
		/// </summary>
		private void TurnSpinnerOn()
		{
			loadingRelativeLayout.Visibility = ViewStates.Visible;
			searchResultsText.Visibility = ViewStates.Visible;
			searchSpinner.StartAnimation(spinnerAnimation);
		}

		private void TurnSpinnerOff()
		{
			searchSpinner.ClearAnimation ();
			loadingRelativeLayout.Visibility = ViewStates.Gone;
		}
	} 
}
