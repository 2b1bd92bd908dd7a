/*
 * Shows a group's members with their average daily score in a list. NewInstance sets the group and
 * access fields, then starts a background fetch that stores the members in populationMembers and
 * asks the UI thread to run ShowMembers. OnActivityCreated also calls ShowMembers once the
 * ListView has been found. Whichever of the two calls comes second finds both the data and the
 * view and builds the adapter.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using System.Threading;
using GalriVel;
using static GalriVel.Filters;
using Android.Views.Animations;

using System.Timers;

namespace DalveTia
{
	public class TeamMembersFragment : Fragment
	{
		/// <summary>
		/// Volatile because the worker thread writes it and the UI thread reads it.
		/// </summary>
		volatile List<UserGoalMiniStat> populationMembers = new List<UserGoalMiniStat>();
		public int groupId;
		public int userStatus;
		public bool isPublic;

		ListView listView;
		List<FriendsTableItem> items = null;

		#region " Auto reload "

		int _countSeconds = 0;
		System.Timers.Timer _timer = null;

		#endregion

		public static TeamMembersFragment NewInstance (int _groupId, int _userStatus, bool _isPublic)
		{
			var fragment = new TeamMembersFragment () { groupId = _groupId, userStatus = _userStatus, isPublic = _isPublic };
			fragment.InitializeComponents ();
			return fragment;
		}
		
		public void InitializeComponents ()
		{
			// Members load only when the group is public or the user's status is Public, Admin or
			// Confirmed; otherwise the list stays empty.
			if (isPublic || userStatus == (int)DBEnums.MembershipStatus.Public || userStatus == (int)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed) {
				var thread = new System.Threading.Thread (delegate () {
					try {
						populationMembers = ServiceHandler.Instance.GetPopulationMembersAvgScored (GlobalBundle.session.SessionId, groupId.ToString ());
						// Read into a local because the fragment may be detached when the fetch
						// returns. With no Activity the data stays in populationMembers, and
						// OnActivityCreated shows it later.
						var activity = Activity;
						if (activity != null)
							activity.RunOnUiThread (ShowMembers);

					} catch (Exception ex) {

					}
					return;

				});
				// The thread is created either way but started only when a session exists, so
				// without one nothing loads.
				if (GlobalBundle.session != null)
					thread.Start ();
			}
		}

		private void ShowMembers ()
		{
			var members = populationMembers;
			// Returns early until both the view and the data are ready, leaving the job to the
			// other caller.
			if (listView == null || Activity == null || members == null || members.Count == 0)
				return;
			items = new List<FriendsTableItem> ();
			foreach (var member in members) {
				// Percent is rounded with Math.Round's default to-even rule: 0.456 gives 46
				// ("46%") and 0.125 gives 12.5, which rounds to 12.
				items.Add (new FriendsTableItem () {
					Heading = member.User.ProfileName,
					SubHeading = member.User.About,
					ImageResource = member.User.UserPicThumbnail,
					Percent = Math.Round (member.AverageScoreDay * 100).ToString () + "%"
				});
			}
			// Each call builds a new adapter from a new list rather than updating the old one.
			listView.Adapter = new FriendsFragmentAdapter (Activity, items);
		}

		#region Fragment

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.TeamMemberView, null);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			//Friends UI: Load data

			items = new List<FriendsTableItem> ();

			// Must be found before ShowMembers, which returns without the ListView.
			listView = View.FindViewById<ListView> (Resource.Id.listView1);

			ShowMembers ();

		}
		#endregion

	}
}
