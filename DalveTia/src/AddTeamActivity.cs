/*
 * Searches teams by name and lists the results, with a Load more link for paging and a join button
 * on each row. A text change or the Enter key starts a fresh search from window 0, while Load more
 * raises offset and appends the next window. Each search runs on a worker task and posts its reply
 * back to the UI thread. There, searchRequestId drops replies to superseded requests, and
 * UpdateList rebuilds itemsSearch and resultSearch. These two lists stay index-aligned for
 * AddTeamAdapter and OnListItemClick. Tapping a row opens TeamDetailsActivity with that team's
 * details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using GalriVel;
using static GalriVel.Filters;
using DalveTia.Activities;
using AndroidHUD;

namespace DalveTia
{
    [Activity (Label = "AddTeamActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class AddTeamActivity : BaseActivity
    {
		#region Variables

        private EditText searchEditText;
        private ListView listViewSearch;
        private Button cancelSearchButton;
        private LinearLayout loadMoreLinearLayout;
        private ImageView searchSpinner;
        private Animation spinnerAnimation;
        private TextView loadMoreTextView;
        private RelativeLayout loadingRelativeLayout;
        private TextView searchResultsText;
        private View line;

        /// <summary>
        /// Display rows, kept in the same order as resultSearch.
        /// </summary>
        private List<AddTeamTableItem> itemsSearch;
        /// <summary>
        /// Teams returned by the service, matching itemsSearch by position; null until the first
        /// reply arrives. The adapter also receives this list, so its join button can look up the
        /// team for a row.
        /// </summary>
        private List<MiniGroup> resultSearch;
        /// <summary>
        /// Window index sent as WindowOffset. It is reset to 0 for a new search and raised by one
        /// for each Load more.
        /// </summary>
        private int offset;
		/// <summary>
		/// Page size requested from the service, and also the reply size at which Load more is
		/// shown.
		/// </summary>
		private int windowSize = 10;
		/// <summary>
		/// Incremented for each request; only the reply to the latest request is applied.
		/// </summary>
		private int searchRequestId;

		#endregion
        
        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate(bundle);
            SetContentView(Resource.Layout.AddTeam);
            ActionBar.Hide();
            SetVariablesAndEvents();
			GoogleAnalyticsHelper.SendAppView (this);
		}

		protected override void OnStart()
		{
			base.OnStart ();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop()
		{
			base.OnStop ();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		protected override void OnResume()
		{
			base.OnResume ();
			// Returning to the screen shows an empty list and hides the paging controls, while
			// resultSearch keeps the last results.
			listViewSearch.Adapter = new AddTeamAdapter(this, new List<AddTeamTableItem>(), resultSearch);
			if (loadMoreLinearLayout != null)
            {
                loadMoreLinearLayout.Visibility = ViewStates.Gone;
            }
            if (line != null)
            {
                line.Visibility = ViewStates.Gone;
            }
            if (searchResultsText != null)
            {
                searchResultsText.Visibility = ViewStates.Gone;
            }
            isVisible = true;
		}

        protected override void OnPause()
        {
			base.OnPause ();
            isVisible = false;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.action_bar_close_button, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.close_button)
            {
                Finish();
            }
            return true;
        }

        #region Private Methods

        private void SetVariablesAndEvents()
        {
            searchSpinner = FindViewById<ImageView>(Resource.Id.searchSpinner);
            spinnerAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.myrotation);
            
            searchEditText = FindViewById<EditText>(Resource.Id.editTextSearchTeams);
            searchEditText.AfterTextChanged += AfterTextChanged;

            loadingRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.loadingSearchAddTeam);
            loadingRelativeLayout.Visibility = ViewStates.Gone;

            searchResultsText = FindViewById<TextView>(Resource.Id.searchResultsText);
            searchResultsText.Visibility = ViewStates.Gone;

            loadMoreLinearLayout = FindViewById<LinearLayout>(Resource.Id.loadMoreLayout);
            
            loadMoreTextView = FindViewById<TextView>(Resource.Id.loadMoreTextView);
            loadMoreTextView.Click += LoadMoreClick;
            loadMoreLinearLayout.Visibility = ViewStates.Gone;

            line = FindViewById<View>(Resource.Id.line);
            line.Visibility = ViewStates.Gone;

            itemsSearch = new List<AddTeamTableItem>();
            listViewSearch = FindViewById<ListView>(Resource.Id.lstTeamSearch);
            // Removing the handler first keeps it from being attached twice.
            listViewSearch.ItemClick -= OnListItemClick;
            listViewSearch.ItemClick += OnListItemClick;

            cancelSearchButton = FindViewById<Button>(Resource.Id.cancelAddFriendBtn);
            cancelSearchButton.Click += (object sender, EventArgs e) => {Finish();};

            // Every key event turns the spinner on and resets offset. Only an Enter key-down
            // starts a search; other keys are left to the text box because Handled stays false.
            searchEditText.KeyPress += (object sender, View.KeyEventArgs  e) => {

                TurnSpinnerOn();
                offset = 0;

                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
                {
                    e.Handled = true;

                    // An empty box clears the list instead of searching.
                    if (searchEditText.Text != string.Empty)
					{
						// The network call runs off the UI thread. If it throws or returns null,
						// the spinner is turned off on the UI thread.
						int requestId = ++searchRequestId;
						Task.Factory.StartNew(() => {
							
							try
							{
								// Searches here and in SearchTeams send the same CallerApp and
								// IsPublic values.
								GroupFilter groupFilter = new GroupFilter()
								{
                                    TheString = searchEditText.Text,
                                    CallerApp = (byte)CallerApps.ObbeTec,
                                    WindowOffset = offset,
                                    WindowSize = windowSize,
                                    IsPublic = 2,
								};

								List<MiniGroup> resultSearchTemp = ServiceHandler.Instance.SearchGroups(GlobalBundle.session.SessionId,groupFilter);
								if(resultSearchTemp != null)
								{
									// Enter always starts a new list, so the reply replaces the
									// old rows and the view is not scrolled.
									RunOnUiThread(() => {if (requestId == searchRequestId) UpdateList(resultSearchTemp, true, true);});
								}
								else
								{
									RunOnUiThread(() => {if (requestId == searchRequestId) TurnSpinnerOff();});
								}

							}
							catch (Exception ex)
							{
								RunOnUiThread(() => {if (requestId == searchRequestId) TurnSpinnerOff();});
							}

						});
					}
                    else
                    {
						listViewSearch.Adapter = new AddTeamAdapter(this, new List<AddTeamTableItem>(), resultSearch);
						TurnSpinnerOff();
                    }
                    
                }
            };            
        }

		/// <summary>
		/// Shared by AfterTextChanged and LoadMoreClick, with the sender choosing the mode. An
		/// EditText sender means a new search that replaces the list. Any other sender means Load
		/// more, which appends rows and scrolls to the end.
		/// </summary>
		private void SearchTeams (Object sender, EventArgs e) {

			if (searchEditText.Text != string.Empty)
			{
				int requestId = ++searchRequestId;
				Task.Factory.StartNew(() => {
					
					try
					{
						GroupFilter groupFilter = new GroupFilter()
						{
							TheString = searchEditText.Text,
                            CallerApp = (byte)CallerApps.ObbeTec,
							WindowOffset = offset,
							WindowSize = windowSize,
                            IsPublic = 2,
						};

						List<MiniGroup> resultSearchTemp = ServiceHandler.Instance.SearchGroups(GlobalBundle.session.SessionId,groupFilter);
						if(resultSearchTemp != null)
						{
							RunOnUiThread(() => 
							{
								// Drops the reply if a newer request has started. For example,
								// typing "a" then "b" quickly sends requests 1 and 2, and only the
								// reply to request 2 is shown.
								if (requestId != searchRequestId) return;
								if(sender.GetType() == typeof(EditText))
								{
									UpdateList(resultSearchTemp, true, true);
								}
								else
								{
									UpdateList(resultSearchTemp, false, false);
								}
							});
						}

					}
					catch (Exception ex)
					{
						RunOnUiThread(() =>
						{
							if (requestId != searchRequestId) return;
							// A failed Load more steps offset back, so the next click asks for the
							// same window again (offset 1 becomes 2 on the click and returns to 1
							// on failure). Re-enabling the link allows that retry.
							if (sender.GetType() != typeof(EditText))
							{
								offset--;
							}
							loadMoreTextView.Enabled = true;
							TurnSpinnerOff();
						});
					}

				});
			}
			else
			{
				// An empty box clears the list, stops the spinner and hides the results caption.
				listViewSearch.Adapter = new AddTeamAdapter(this, new List<AddTeamTableItem>(), resultSearch);
				TurnSpinnerOff();
				searchResultsText.Visibility = ViewStates.Gone;
			}
		}

        /// <summary>
        /// Merges a reply into the two parallel lists and rebinds the adapter. clearList true
        /// starts over, while false appends, as Load more does. first false scrolls to the last row
        /// after rebinding.
        /// </summary>
        private void UpdateList(List<MiniGroup> list, bool clearList, bool first = false)
        {
            // Created here because resultSearch stays null until the first reply.
            if(resultSearch == null)
            {
                resultSearch = new List<MiniGroup>();
            }

            if(clearList)
            {
                itemsSearch.Clear();
                resultSearch.Clear();
            }

            foreach (MiniGroup group in list)
            {
				// The join button shows only when UsersStatus is none of 1 to 8, so null, 0 or any
				// other value shows it.
				bool shouldAddButtonBeSeen = !(group.UsersStatus == 1 ||
				                               group.UsersStatus == 5 ||
				                               group.UsersStatus == 7 ||
				                               group.UsersStatus == 8 ||
                                               group.UsersStatus == 4 ||
				                               group.UsersStatus == 3 ||
				                               group.UsersStatus == 2 ||
				                               group.UsersStatus == 6);
                itemsSearch.Add(new AddTeamTableItem()
                {
                    Heading = group.Name,
                    ImageResource = group.GroupPicThumbnail,
                    GoalSettings = group.GoalTypes,
					ShouldAddButtonBeSeen = shouldAddButtonBeSeen,
                });

                resultSearch.Add(group);
            }

            // If the box is empty by the time the reply arrives, the lists are still updated but
            // the adapter is not rebound.
            if (searchEditText.Text.Length > 0)
            {
                // A full window (10 items with windowSize 10) means more may follow, so Load more
                // is shown. A shorter reply doesn't hide it; AfterTextChanged does that.
                if (list.Count >= windowSize)
                {
                    loadMoreLinearLayout.Visibility = ViewStates.Visible;
                    line.Visibility = ViewStates.Visible;
                }

                listViewSearch.Adapter = new AddTeamAdapter(this, itemsSearch, resultSearch);
                if(!first)
                {
                    // Posted so the selection happens after the list has laid out the new
                    // adapter's rows.
                    listViewSearch.Post(new Java.Lang.Runnable(() =>
                    {
                        listViewSearch.SetSelection(listViewSearch.Count - 1);
                    }));
                }
            }

            loadMoreTextView.Enabled = true;
			TurnSpinnerOff();
        }

        private void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent intent = new Intent(this, typeof(TeamDetailsActivity));
            // The bounds check covers clicks while resultSearch is null or shorter than the rows
            // shown.
            if (resultSearch != null && e.Position < resultSearch.Count)
            {
                intent.PutExtra("groupId", resultSearch[e.Position].GroupId);
                intent.PutExtra("isMsgBoardLocked", resultSearch[e.Position].MsgBoardLocked);
				intent.PutExtra("adminId", resultSearch[e.Position].Leader.UserId);
                intent.PutExtra("groupName", resultSearch[e.Position].Name);
                // A null UsersStatus is sent as 0 (MembershipStatus.Public), which TeamDetailsActivity treats as not a member.
                intent.PutExtra("usersStatus", (int)resultSearch[e.Position].UsersStatus.GetValueOrDefault());
                intent.PutExtra("isPublic", resultSearch[e.Position].IsPublic);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Every text change hides the paging controls and starts a new search from window 0.
        /// </summary>
        private void AfterTextChanged(Object sender, Android.Text.AfterTextChangedEventArgs e) {
            loadMoreLinearLayout.Visibility = ViewStates.Gone;
            line.Visibility = ViewStates.Gone;

            TurnSpinnerOn();
            offset = 0;
			SearchTeams(sender, e);
        }

		private void LoadMoreClick(Object sender, EventArgs e) {

			TurnSpinnerOn();
			offset ++;
            // Stays disabled until UpdateList or the failure path re-enables it, so a second click
            // can't raise offset again while a page loads.
            loadMoreTextView.Enabled = false;
			SearchTeams(sender, e);
		}

		private void TurnSpinnerOn()
		{
			loadingRelativeLayout.Visibility = ViewStates.Visible;
			// The results caption appears with the spinner and stays visible after TurnSpinnerOff,
			// which hides only the loading layout.
			searchResultsText.Visibility = ViewStates.Visible;
			searchSpinner.StartAnimation(spinnerAnimation);
		}

		private void TurnSpinnerOff()
		{
			searchSpinner.ClearAnimation();
			loadingRelativeLayout.Visibility = ViewStates.Gone;
		}

		#endregion
    }
}
