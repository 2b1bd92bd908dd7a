/*
 * Shows another user's profile screen with one action button for friending. OnCreate reads the
 * user's id, name, thumbnail, score and relationship code from the intent extras, sets the
 * button's label, colour and click handler from that code, installs a flower fragment with every
 * metric at zero, and starts LoadProfileAndGoals on a thread-pool worker. The worker methods never
 * touch views: they post message codes to a Handler bound to the UI thread, and HandleMessage
 * fills the view, shows dialogs or dismisses the loading HUD. Button clicks also go through the
 * Handler, which shows the HUD and queues RemoveFriend, AddFriend or AcceptFriend on the pool.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Gms.Analytics;
using Com.Nostra13.Universalimageloader.Core;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Java.Util;
using GalriVel;

namespace DalveTia
{
	[Activity (Label = "FriendDetailsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class FriendDetailsActivity : DalveTia.Activities.BaseActivity, Handler.ICallback
	{
		/// <summary>
		/// Message codes for the Handler; worker threads send them and HandleMessage runs the
		/// matching UI work on the main thread, so the values only need to be distinct within this
		/// activity.
		/// </summary>
		const int MSG_PROFILE_GOALS_LOADED = 1000;
		const int MSG_LOADING_FAILED = 1001;
		const int MSG_FRIENDS_UPDATED = 1002;
		const int MSG_REMOVE_FRIEND = 1003;
		const int MSG_ADD_FRIEND = 1004;
		const int MSG_ADD_FRIEND_FAILED = 1005;
		const int MSG_ACCEPT_FRIEND = 1006;
		const int MSG_ACCEPT_FRIEND_FAILED = 1007;
		const int MSG_LOADING_DONE = 1008;
		const int MSG_ACCEPT_FRIEND_DONE = 1009;
		const int MSG_REMOVE_FRIEND_FAILED = 1010;
		
		private int friendId;
		/// <summary>
		/// Relationship code from the extras: 2 selects the remove state, 0 or 3 the send-request
		/// state, 1 the request-sent state and 4 the accept state; any other value leaves the
		/// button as laid out, with no click handler.
		/// </summary>
		private int relationshipToUser;
		/// <summary>
		/// Thumbnail and score are read only to build the local friend row in AcceptFriend.
		/// </summary>
		private string friendPicThumbnail;
		private string friendName;
		private double friendScore;
		/// <summary>
		/// Assigned on a worker in LoadProfileAndGoals and read on the UI thread after
		/// MSG_PROFILE_GOALS_LOADED; stays null when its service call threw.
		/// </summary>
		private User profile;
		private GoalOverview goals;
		private ImageView friendProfilePicture;
		private TextView friendLocation;
		private TextView friendPrivacyText;
		private ImageView friendPrivacyImage;
		private TextView friendAbout;
		private RelativeLayout teamsLayout;
		private RelativeLayout friendsLayout;
		private ImageView unfriendButton;
		private LinearLayout friendAboutDetailsLayout;
		private TextView unfriendText;
		/// <summary>
		/// Kept so that a repeated MSG_LOADING_FAILED cancels the previous dialog instead of
		/// stacking a second one on top.
		/// </summary>
		private AlertDialog alertDialog;
		private Handler handler;

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);
			// Created on the UI thread, so the handler runs on the main looper and every message
			// sent from a worker is handled there.
			handler = new Android.OS.Handler(this);
			SetContentView(Resource.Layout.FriendDetailsActivity);
			ActionBar.SetCustomView(Resource.Layout.ActionBarTitle);
			ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			FindViewById<TextView>(Resource.Id.actionBarTitleTextView).Text = "Friend Name";
			// Without extras, friendId and relationshipToUser stay 0, and 0 selects the
			// send-request state.
			Android.OS.Bundle extras = Intent.Extras;
			if (extras != null)
			{
				friendId = extras.GetInt("friendId");
				friendName = extras.GetString("friendName");
				FindViewById<TextView>(Resource.Id.actionBarTitleTextView).Text = friendName;
				relationshipToUser = extras.GetInt("relationshipToUser");
				friendPicThumbnail = extras.GetString ("userPicThumbnail");
				friendScore = extras.GetDouble ("score");
			}
			// Must run after the extras are read, because the button state depends on
			// relationshipToUser.
			SetVariablesAndEvents();
			// Placeholder flower with every metric at zero; UpdateView replaces it in the same
			// container once goals arrive. CommitAllowingStateLoss lets the transaction commit
			// even after the activity state has been saved.
			FragmentManager.BeginTransaction().Replace(Resource.Id.FriendimageFragment, FlowerFragment.NewInstance(new FlowerProgress(new DbDailyProgress(){ 
				HydrationPercent = 0,
				HydrationValue = 0,
				ActivityPercent = 0,
				ActivityValue = 0,
				StepsPercent = 0,
				StepsValue = 0,
				SleepTimePercent = 0,
				SleepTimeValue = 0,
				WeightPercent = 0,
				WeightValue = 0,
				CaloriesPercent = 0,
				CaloriesBurnedValue = 0})))
				.CommitAllowingStateLoss();			
			FillData();
			AndroidHUD.AndHUD.Shared.Dismiss();
			GoogleAnalyticsHelper.SendAppView(this);
		}

		protected override void OnStart()
		{
			base.OnStart();
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		/**
        * Stop activity for analytic.
        */
		protected override void OnStop()
		{
			base.OnStop();
			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		protected override void OnPause()
		{
			base.OnPause();
			isVisible = false;
		}

		protected override void OnResume()
		{
			base.OnResume();
			isVisible = true;
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy ();
			AndroidHUD.AndHUD.Shared.Dismiss();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.ActionBarBackButtonMenu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Every menu item, including the home-as-up arrow, closes the screen.
			this.Finish();
			return true;
		}

		private void SetVariablesAndEvents ()
		{
			friendProfilePicture = FindViewById<ImageView>(Resource.Id.friendProfilePicture);
			friendLocation = FindViewById<TextView>(Resource.Id.friendLocation);
			friendPrivacyText = FindViewById<TextView>(Resource.Id.friendPrivacyText);
			friendPrivacyImage = FindViewById<ImageView>(Resource.Id.friendPrivacyImage);
			friendAbout = FindViewById<TextView>(Resource.Id.friendAbout);
			teamsLayout = FindViewById<RelativeLayout>(Resource.Id.teamsLayout);
			friendsLayout = FindViewById<RelativeLayout>(Resource.Id.friendsLayout);
			friendAboutDetailsLayout = FindViewById<LinearLayout>(Resource.Id.friendAboutDetailsLayout);
			unfriendText = FindViewById<TextView>(Resource.Id.unfriendText);
			unfriendButton = FindViewById<ImageView>(Resource.Id.unfriendButton);
			// The button is wired from the extras alone, before the profile has loaded.
			SetButtonsAndEventsBasedOnRelationshipToUser();
		}

		private void SetButtonsAndEventsBasedOnRelationshipToUser()
		{
			//We are friends
			if (relationshipToUser == 2)
			{
				unfriendButton.SetImageResource(Resource.Drawable.ic_action_remove);
				unfriendButton.SetColorFilter(new Color(255,0,0));
				unfriendText.Text = "Remove from friends";
				unfriendButton.Click += OnUnfriendButtonClick;
			}
			//Nothing yet
			else if (relationshipToUser == 0 || relationshipToUser == 3)
			{
				unfriendText.Text = "Send friend request";
				unfriendButton.SetImageResource(Resource.Drawable.ic_action_add_person);
				unfriendButton.SetColorFilter(new Color(61,216,76));
				// Removing first keeps at most one subscription of this handler; removing one that
				// was never added does nothing.
				unfriendButton.Click -= SendFriendRequestButtonClick;
				unfriendButton.Click += SendFriendRequestButtonClick;
			}
			//Friend request sent..
			else if (relationshipToUser == 1)
			{
				unfriendText.Text = "Friend request sent";
				unfriendText.SetTextColor(new Color(189,189,195));
				unfriendButton.SetImageResource(Resource.Drawable.ic_action_add_person);
				unfriendButton.SetColorFilter(new Color(189,189,195));
				// In this state a click does nothing.
				unfriendButton.Click += (object sender, EventArgs e) =>
				{
				};
			}
			//Friend request accept...
			else if (relationshipToUser == 4)
			{
				unfriendText.Text = "Accept friend request";
				unfriendButton.SetImageResource(Resource.Drawable.ic_action_new);
				unfriendButton.SetColorFilter(new Color(61,216,76));
				unfriendButton.Click += AcceptFriendRequestButtonClick;
			}
		}

		private void FillData()
		{
			if (!HelperMethods.IsNetworkConnectionOn(this, false))
			{
				this.RunOnUiThread(() =>
				{
					AlertDialog.Builder dialog = new AlertDialog.Builder(this);
					dialog.SetTitle("No Internet connection");
					dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					dialog.SetMessage("Please check your connection and try again");
					dialog.SetPositiveButton("OK", (ss, ee) =>
					{
					});
					dialog.Show();
				});
				Finish();
			}
			
			// UpdateView dismisses this HUD at its end, after MSG_PROFILE_GOALS_LOADED.
			AndroidHUD.AndHUD.Shared.Show(this, "Loading...", -1, AndroidHUD.MaskType.Clear);
			// Network calls run on a pool thread so the UI thread is not blocked; results come
			// back only as handler messages.
			ThreadPool.QueueUserWorkItem (o => LoadProfileAndGoals ()); 
		}
		
		
		/// <summary>
		/// Copies the already-loaded friends or teams into parcelable items for
		/// GenericListActivity. Does nothing while profile is null; the click handlers are attached
		/// only after loading completes.
		/// </summary>
		private void LayoutOnClick(object sender, EventArgs e)
		{
			if (profile == null)
			{
				return;
			}
			bool isFriendLayout = true;
			GenericTableItem[] tableItems = null;

			// The sender is cast to RelativeLayout, so this handler must be attached only to
			// RelativeLayout views; teamsLayout selects the groups list and any other sender the
			// friend's friends.
			if (((RelativeLayout)sender).Id == Resource.Id.teamsLayout)
			{
				isFriendLayout = false;
				tableItems = new GenericTableItem[profile.FriendsGroups.Count()];
				for (int i = 0; i < profile.FriendsGroups.Count(); i++)
				{
					tableItems[i] = new GenericTableItem(profile.FriendsGroups[i].Name, profile.FriendsGroups[i].GroupPicThumbnail);
				}
			}
			else
			{
				tableItems = new GenericTableItem[profile.FriendsFriends.Count()];
				for (int i = 0; i < profile.FriendsFriends.Count(); i++)
				{
					tableItems[i] = new GenericTableItem(profile.FriendsFriends[i].ProfileName, profile.FriendsFriends[i].UserPicThumbnail);
				}
			}

			// GenericListActivity reads these two extras back under the same keys.
			Intent intent = new Intent(this, typeof(GenericListActivity));
			intent.PutExtra("isFriendLayout", isFriendLayout);
			intent.PutParcelableArrayListExtra("tableItems", tableItems);
			StartActivity(intent);
		}

		private void OnUnfriendButtonClick(object sender, EventArgs e)
		{
			if (!HelperMethods.IsNetworkConnectionOn(this, false))
			{
				this.RunOnUiThread(() =>
				{
					AlertDialog.Builder dialog = new AlertDialog.Builder(this);
					dialog.SetTitle("No Internet connection");
					dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					dialog.SetMessage("Please check your connection and try again");
					dialog.SetPositiveButton("OK", (ss, ee) =>
					{
					});
					dialog.Show();
				});
			}
			
			// The removal itself runs on a worker: MSG_REMOVE_FRIEND shows the HUD and queues
			// RemoveFriend.
			handler.SendEmptyMessage (MSG_REMOVE_FRIEND); 			
		}

		/// <summary>
		/// Runs on a worker thread. The screen closes through MSG_FRIENDS_UPDATED only when the
		/// removal succeeded; otherwise MSG_REMOVE_FRIEND_FAILED is sent.
		/// </summary>
		private void RemoveFriend()
		{
			bool isRemoved = false;
			try
			{
				// Any exception from the call or the local delete is swallowed, and isRemoved
				// keeps whatever value it had reached.
				isRemoved = ServiceHandler.Instance.RemoveFriend(GlobalBundle.session.SessionId, friendId.ToString());
				if (isRemoved)
				{
					// The local row is deleted by the loaded profile's UserId, not by friendId.
					DatabaseHelper.DeleteFriendWithServiceId ((int)profile.UserId);
				}
			}
			catch
			{
			}
			// Messages are handled in send order, so the HUD is dismissed before the screen closes
			// or the failure dialog appears.
			handler.SendEmptyMessage (MSG_LOADING_DONE); 				
			handler.SendEmptyMessage (isRemoved ? MSG_FRIENDS_UPDATED : MSG_REMOVE_FRIEND_FAILED); 				
		}

		private void SendFriendRequestButtonClick (object sender, EventArgs e)
		{
			if (!HelperMethods.IsNetworkConnectionOn(this, false))
			{
				this.RunOnUiThread(() =>
				{
					AlertDialog.Builder dialog = new AlertDialog.Builder(this);
					dialog.SetTitle("No Internet connection");
					dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					dialog.SetMessage("Please check your connection and try again");
					dialog.SetPositiveButton("OK", (ss, ee) =>
					{
					});
					dialog.Show();
				});
			}
			// MSG_ADD_FRIEND queues AddFriend and switches the button to the request-sent look at
			// once.
			handler.SendEmptyMessage (MSG_ADD_FRIEND); 		
		}

		private void AddFriend()
		{
			bool friendRequestSend = false;
			try
			{
				friendRequestSend = ServiceHandler.Instance.AddFriend(GlobalBundle.session.SessionId, friendId.ToString());
			}
			catch
			{
				friendRequestSend = false;
			}

			if (friendRequestSend)
			{
				// On success only the HUD is dismissed, since the button already shows the request
				// as sent.
				handler.SendEmptyMessage (MSG_LOADING_DONE); 				
			} 
			else
			{
				handler.SendEmptyMessage (MSG_ADD_FRIEND_FAILED); 				
			}
		}

		private void AcceptFriendRequestButtonClick(object sender, EventArgs e)
		{
			if (!HelperMethods.IsNetworkConnectionOn(this, false))
			{
				this.RunOnUiThread(() =>
				{
					AlertDialog.Builder dialog = new AlertDialog.Builder(this);
					dialog.SetTitle("No Internet connection");
					dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					dialog.SetMessage("Please check your connection and try again");
					dialog.SetPositiveButton("OK", (ss, ee) =>
					{
					});
					dialog.Show();
				});
			}
			// MSG_ACCEPT_FRIEND shows the HUD and queues AcceptFriend on the pool.
			handler.SendEmptyMessage (MSG_ACCEPT_FRIEND); 		
		}

		private void AcceptFriend()
		{
			bool isAccepted = false;
			try
			{
				isAccepted = GalriVel.ServiceHandler.Instance.AcceptFriend(GlobalBundle.session.SessionId, friendId.ToString(), null);
				if(isAccepted)
				{
					// Stores the new friend locally with RelationshipToUser 2, using the name,
					// thumbnail and score passed in the extras.
					DatabaseHelper.InsertFriend(new DbFriend{ 
						UserId = friendId, 
						ProfileName = friendName,
						UserPicThumbnail = friendPicThumbnail, 
						Score = (decimal)friendScore, 
						RelationshipToUser = 2});
					
					List<DbNotification> allNotifications = DatabaseHelper.GetNotifications();
					// Of the notifications of the FriendAcceptsMyFriendRequest type, the first
					// whose callback parameters name friendId is deleted on the server and then
					// dropped from the stored list.
					List<DbNotification> notifications = allNotifications.Where(item => item.NotificationTypeID == (int)GalriVel.NotificationAction.FriendAcceptsMyFriendRequest).ToList();

					if (notifications != null && notifications.Count > 0)
					{
						DbNotification currentNotification = notifications.FirstOrDefault(item => GetTargetUserId(item) == friendId);
						if (currentNotification != null)
						{
							bool deleted = ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, currentNotification.NotificationID.ToString());
							if (deleted)
							{
								allNotifications.Remove(currentNotification);
								// Rewrites the stored notifications from the list without the
								// deleted entry.
								DatabaseHelper.DeleteAndInsertNotificationsInDB(allNotifications);
							}
						}
					}
				}
			}
			catch
			{
				// Any exception, including one from the notification cleanup after the server call
				// returned true, ends as MSG_ACCEPT_FRIEND_FAILED.
				isAccepted = false;
			}
			
			if (isAccepted)
			{
				// Dismiss first; MSG_ACCEPT_FRIEND_DONE then switches the button to the remove
				// state. The failure case dismisses the HUD itself.
				handler.SendEmptyMessage (MSG_LOADING_DONE); 				
				handler.SendEmptyMessage (MSG_ACCEPT_FRIEND_DONE); 				
			} 
			else
			{
				handler.SendEmptyMessage (MSG_ACCEPT_FRIEND_FAILED); 				
			}
		}

		/// <summary>
		/// Reads the user id from the second colon-separated field of CallbackParams, so "7:42"
		/// gives 42; a null notification gives 0. Fewer than two fields or a non-numeric field
		/// throws, and the exception reaches the catch in AcceptFriend.
		/// </summary>
		private int GetTargetUserId(DbNotification currentNotification)
		{
			int targetUserId = 0;
			if (currentNotification != null)
			{
				string notificationParams = currentNotification.CallbackParams;
				string[] userId_HelperIdArr = notificationParams.Split(':');
				targetUserId = Int32.Parse(userId_HelperIdArr[1]);
			}			
			return targetUserId;
		}
		
		#region Server
		
		private void LoadProfileAndGoals()
		{
			try
			{
				// Profile and goals are fetched independently: a failure in one sends
				// MSG_LOADING_FAILED and leaves that field null, while the other call still runs.
				profile = GalriVel.ServiceHandler.Instance.GetProfileData (GlobalBundle.session.SessionId, friendId.ToString ());
			}
			catch
			{
				//Loading profile failed, continue with goals
				handler.SendEmptyMessage (MSG_LOADING_FAILED); 				
			}
			
			try
			{
				//Load GoalOverview
				goals = GalriVel.ServiceHandler.Instance.GetGoalsOverviewForUser (GlobalBundle.session.SessionId, friendId.ToString());
			}
			catch
			{
				//Loading goals failed
				handler.SendEmptyMessage (MSG_LOADING_FAILED); 				
			}
			
			//Finished loading
			handler.SendEmptyMessage (MSG_PROFILE_GOALS_LOADED); 				
		}
		
		private void UpdateProfile()
		{
			// Nothing to load when the profile call failed.
			if (profile == null)
			{
				return;
			}

			HelperMethods.DisplayImage(profile.UserPic, friendProfilePicture, false);
		}
		
		private void UpdateView()
		{
			if (profile != null)
			{
				//Friend picture
				try
				{
					if (!string.IsNullOrEmpty(profile.UserPic))
					{
						// Clears the picture view's background when a picture URL exists;
						// UpdateProfile loads the image itself.
						friendProfilePicture.Background = null;
					}

					//Friend location
					if (!string.IsNullOrEmpty (profile.City))
					{
						// City and State are joined by a space; when City is null or empty the
						// location text is left as laid out, even if State is set.
						friendLocation.Text = profile.City + " " + profile.State;
					}

					//Friend privacy setting
					if (profile.IsPublic.HasValue)
					{
						if (profile.IsPublic.Value)
						{
							friendPrivacyText.Text = "Public";
							friendPrivacyImage.SetImageResource(Resource.Drawable.ic_action_search);
						}
						else
						{
							friendPrivacyText.Text = "Private";
							friendPrivacyImage.SetImageResource(Resource.Drawable.ic_action_not_search);
						}
					}
					else
					{
						// A null IsPublic is shown as Private, the same as false.
						friendPrivacyText.Text = "Private";
						friendPrivacyImage.SetImageResource(Resource.Drawable.ic_action_not_search);
					}
					
					//Friend about me
					if (!string.IsNullOrEmpty (profile.About))
					{
						friendAbout.Text = profile.About;
					}
					else 
					{
						// Without an about text the whole details section is hidden instead of
						// being left empty.
						friendAboutDetailsLayout.Visibility = ViewStates.Gone;
					}
				}
				catch
				{
					handler.SendEmptyMessage(MSG_LOADING_FAILED);	
				}
			}

			// Attached only after loading, so LayoutOnClick normally sees a loaded profile. This
			// runs once per MSG_PROFILE_GOALS_LOADED, which LoadProfileAndGoals sends once.
			teamsLayout.Click += LayoutOnClick;
			friendsLayout.Click += LayoutOnClick;
			
			if (goals != null)
			{
				try
				{
					// A goal counts as met when its metric is present and non-zero; null and 0
					// both mean not met.
					bool activityGoalMet =  goals.ActivityMetric == null || goals.ActivityMetric == 0 ? false:true;
					bool calorieBurnGoalMet = goals.CalorieBurnMetric == null || goals.CalorieBurnMetric == 0 ? false:true;
					bool totalStepsGoalMet = goals.TotalStepsMetric == null || goals.TotalStepsMetric == 0 ? false:true;
					bool sleepGoalMet = goals.SleepMetric == null || goals.SleepMetric == 0 ? false:true;
					bool targetWeightGoalMet = goals.TargetWeightMetric == null || goals.TargetWeightMetric == 0 ? false:true;
					bool hydrationGoalMet = goals.HydrationMetric == null || goals.HydrationMetric == 0 ? false:true;

					// A met goal is drawn at 100 percent with its metric as the value and an unmet
					// one at 0 and 0: HydrationMetric 8 gives HydrationPercent 100 and
					// HydrationValue 8, while null or 0 gives 0 and 0.
					DbDailyProgress progress = new DbDailyProgress{
							HydrationPercent = (hydrationGoalMet) ? 100 : 0,
							HydrationValue = (hydrationGoalMet) ? (int)(goals.HydrationMetric ?? 0): 0,
							ActivityPercent = (activityGoalMet) ? 100 : 0,
							ActivityValue = (activityGoalMet) ? (int)(goals.ActivityMetric ?? 0):0,
							StepsPercent = (totalStepsGoalMet) ? 100 : 0,
							StepsValue = (totalStepsGoalMet) ? (int)(goals.TotalStepsMetric ?? 0): 0,
							SleepTimePercent = (sleepGoalMet) ? 100 : 0,
							SleepTimeValue = (sleepGoalMet) ? (int)(goals.SleepMetric ?? 0): 0,
							WeightPercent = (targetWeightGoalMet) ? 100 : 0,
							WeightValue = (targetWeightGoalMet) ? (float)(goals.TargetWeightMetric ?? 0) : 0,
							CaloriesPercent = (calorieBurnGoalMet) ? 100 : 0,
							CaloriesBurnedValue = (calorieBurnGoalMet) ? (int)(goals.CalorieBurnMetric ?? 0): 0};

					Fragment flowerFragment = FlowerFragment.NewInstance(new FlowerProgress(progress));

					// Replaces the zeroed placeholder from OnCreate in the same container.
					FragmentManager.BeginTransaction().Replace(Resource.Id.FriendimageFragment, flowerFragment).CommitAllowingStateLoss();
				}
				catch
				{
					handler.SendEmptyMessage (MSG_LOADING_FAILED); 					
				}
			}
			// Dismisses the HUD shown by FillData, also when profile or goals are null.
			AndroidHUD.AndHUD.Shared.Dismiss();
		}
		
		private void UpdateFriends()
		{
			//Update friends list
			FriendsFragment friendsFrag = FriendsFragment.GetInstance();
			// When no FriendsFragment instance is returned, no list is refreshed.
			if (friendsFrag != null)
			{
				friendsFrag.UpdateFriends();
			}
		}
		
		#endregion
		
		#region Handle messages

		public bool HandleMessage(Android.OS.Message msg)
		{
			switch (msg.What)
			{
			case MSG_PROFILE_GOALS_LOADED:
				UpdateProfile();
				UpdateView();
				break;
			case MSG_LOADING_FAILED:
				try
				{
					if (alertDialog != null)
					{
						alertDialog.Cancel();
					}
					// Cancelling the previous dialog first means repeated failures leave only one
					// dialog on screen.
					alertDialog = HelperMethods.BuildAlertDialog(this, "Couldn't get user", "Couldn't get user!");
					alertDialog.Show();
				}
				catch 
				{
				}
				break;
			case MSG_FRIENDS_UPDATED:
				// Finish does not stop this method, so the friends list is still refreshed after
				// the close is requested.
				Finish();
				UpdateFriends();
				break;
			case MSG_REMOVE_FRIEND:
				AndroidHUD.AndHUD.Shared.Show(this, "Loading...", -1, AndroidHUD.MaskType.Clear);
				ThreadPool.QueueUserWorkItem (o => this.RemoveFriend ());
				break;
			case MSG_ADD_FRIEND:
				AndroidHUD.AndHUD.Shared.Show(this, "Loading...", -1, AndroidHUD.MaskType.Clear);
				ThreadPool.QueueUserWorkItem (o => this.AddFriend ());
				// The button shows the request as sent before AddFriend's result arrives; a
				// failure only adds a dialog.
				unfriendText.Text = "Friend request sent";
				unfriendText.SetTextColor(new Color(189,189,195));
				unfriendButton.SetImageResource(Resource.Drawable.ic_action_add_person);
				unfriendButton.SetColorFilter(new Color(189,189,195));
				unfriendButton.Click += (object s1, EventArgs e1) =>
				{
				};
				break;
			case MSG_ADD_FRIEND_FAILED:
				try
				{
					AlertDialog d = HelperMethods.BuildAlertDialog (this, "Failed to add friend", "Failed to add friend!");
					d.Show ();
				} 
				catch 
				{
				}
				break;
			case MSG_ACCEPT_FRIEND:
				AndroidHUD.AndHUD.Shared.Show(this, "Loading...", -1, AndroidHUD.MaskType.Clear);
				ThreadPool.QueueUserWorkItem (o => this.AcceptFriend ());
				break;
			case MSG_ACCEPT_FRIEND_FAILED:
				AndroidHUD.AndHUD.Shared.Dismiss();
				try
				{
					AlertDialog d = HelperMethods.BuildAlertDialog (this, "Failed to accept friend request", "Failed to accept friend request!");
					d.Show ();
				} 
				catch 
				{
				}
				break;
			case MSG_REMOVE_FRIEND_FAILED:
				try
				{
					AlertDialog d = HelperMethods.BuildAlertDialog (this, "Failed to remove friend", "Failed to remove friend!");
					d.Show ();
				} 
				catch 
				{
				}
				break;
			case MSG_ACCEPT_FRIEND_DONE:
				// On a successful accept the button switches to the remove state, and the accept
				// handler is detached.
				unfriendButton.Click -= AcceptFriendRequestButtonClick;
				unfriendButton.SetImageResource(Resource.Drawable.ic_action_remove);
				unfriendButton.SetColorFilter(new Color(255,0,0));
				unfriendText.Text = "Remove from friends";
				unfriendButton.Click += OnUnfriendButtonClick;
				break;
			case MSG_LOADING_DONE:
				AndroidHUD.AndHUD.Shared.Dismiss();
				break;
			default:
				break;
			}
			// Returning false lets the Handler fall back to its own handleMessage, which does
			// nothing for a plain Handler.
			return false;
		}
		#endregion
	}
}
