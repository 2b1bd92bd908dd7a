using System;
using System.Linq;
using Android.App;
using Android.Widget;
using DalveTia;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

/// <summary>The screens only the system starts (issue 14): each is started by name as the host runner does,
/// with a registered user signed in, against the service replacement.</summary>
[Collection("Android host")]
public class SocialJobTests
{
	/// <summary>A second registered user with a session of its own on the service replacement.</summary>
	static (int UserId, string Name, string Session) OtherUser()
	{
		var user = AppDriver.RegisterUser();
		var login = ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2));
		return (user.UserId, login.User.ProfileName, login.Session.SessionId);
	}

	/// <summary>Waits until the list with that id on the top activity shows count items.</summary>
	static void WaitForItems(int listId, int count)
	{
		bool shown = Host.WaitFor(() => Host.RunOnUi(() => Host.Current?.FindViewById<ListView>(listId)?.Adapter?.Count) == count, AppDriver.Timeout);
		Assert.True(shown, "Expected " + count + " items\n" + HostShell.Screen());
		HostShell.Settle();
	}

	static string Screen(string command)
	{
		var screen = HostShell.Execute(command);
		Host.WaitIdle(AppDriver.Timeout);
		return screen;
	}

	// U4: AddTeamActivity finds a public team by its name (SearchGroups); its row opens the team's details
	// with a join button, and its join button joins it (JoinGroup); the team is stored and the screen closes.
	[Fact]
	public void AddTeamFindsATeamAndJoinsIt()
	{
		AppDriver.SignInAsNewUser();
		var lead = OtherUser();
		string name = "Walkers " + lead.Name;
		int groupId = ServiceHandler.Instance.RegisterGroup(lead.Session, new Population { Name = name, PopulationAppId = 1, IsPublic = true });

		Screen("start AddTeamActivity");
		Screen("type editTextSearchTeams " + name);
		WaitForItems(Id.lstTeamSearch, 1);
		Assert.Contains(name, HostShell.Screen());
		Screen("tap lstTeamSearch[0]");
		AppDriver.WaitFor<TeamDetailsActivity>();
		Assert.Contains("\"Join team\"", Screen("wait 300"));
		Screen("back");
		AppDriver.WaitFor<AddTeamActivity>();
		Screen("type editTextSearchTeams " + name);
		WaitForItems(Id.lstTeamSearch, 1);
		Screen("tap btnAddTeam@0");
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.Contains(ServiceHandler.Instance.GetMyGroups(lead.Session), g => g.GroupId == groupId && g.MembersCount == 2);
		Assert.Contains(DatabaseHelper.GetTeams(), t => t.GroupId == groupId);
		AppDriver.AssertNoCrashes();
	}

	// U2: AddFriendsActivity finds a user by profile name (SearchProfiles); the add button sends the
	// friend request (AddFriend) and closes the screen.
	[Fact]
	public void AddFriendsFindsAUserAndSendsARequest()
	{
		var me = AppDriver.SignInAsNewUser();
		var other = OtherUser();

		Screen("start AddFriendsActivity");
		Screen("type searchEditText " + other.Name);
		WaitForItems(Id.searchListView, 1);
		Assert.Contains(other.Name, HostShell.Screen());
		Screen("tap addFriendImage@0");
		AppDriver.WaitFor<MainScreenActivity>();
		var notes = ServiceHandler.Instance.GetFilteredNotifications(other.Session, new Filters.NotificationsFilter { UserId = other.UserId, CallerApp = 1, NoWindowFilter = true });
		Assert.Contains(notes, n => n.NotificationTypeID == 11 && n.PosterUserID == me.UserId);
		AppDriver.AssertNoCrashes();
	}

	// U2: FriendDetailsActivity shows the requester's goals (GetGoalsOverviewForUser), accepts the request
	// (AcceptFriend), lists the friend's friends in GenericListActivity, and removes the friend (RemoveFriend).
	[Fact]
	public void FriendDetailsAcceptsListsAndRemovesAFriend()
	{
		var me = AppDriver.SignInAsNewUser();
		var other = OtherUser();
		Assert.True(ServiceHandler.Instance.AddFriend(other.Session, me.UserId.ToString()));
		ServiceHandler.Instance.RegisterGoal(other.Session, new Goal { GoalTypeId = 5, UserId = other.UserId, ValueMetric = 61, GoalTrackingStart = DateTime.Now.ToString() });

		var screen = Screen("start FriendDetailsActivity friendId=" + other.UserId + " friendName=" + other.Name + " relationshipToUser=4");
		Assert.Contains("Accept friend request", screen);
		Assert.Contains("#flower_weight \"134.5\"", screen);
		Screen("tap unfriendButton");
		Assert.Contains(ServiceHandler.Instance.GetFriends(other.Session), f => f.UserId == me.UserId);
		Assert.Contains(DatabaseHelper.GetFriends(), f => f.UserId == other.UserId && f.RelationshipToUser == 2);
		Screen("back");

		Screen("start FriendDetailsActivity friendId=" + other.UserId + " friendName=" + other.Name + " relationshipToUser=2");
		Screen("tap friendsLayout");
		AppDriver.WaitFor<GenericListActivity>();
		Assert.Contains(me.Email.Split('@')[0], HostShell.Screen());
		Screen("back");
		Screen("tap unfriendButton");
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.Empty(ServiceHandler.Instance.GetFriends(other.Session));
		AppDriver.AssertNoCrashes();
	}

	/// <summary>A fresh signed-in user with a friend request, an invitation to a team, a request to join
	/// the user's own team and that team's "created" notice waiting on the server; returns the requester's session.</summary>
	static (int UserId, string Session) WaitingNotifications()
	{
		var me = AppDriver.SignInAsNewUser();
		var other = OtherUser();
		var lead = OtherUser();
		Assert.True(ServiceHandler.Instance.AddFriend(other.Session, me.UserId.ToString()));
		int team = ServiceHandler.Instance.RegisterGroup(lead.Session, new Population { Name = "Runners " + lead.Name, PopulationAppId = 1, IsPublic = true });
		ServiceHandler.Instance.InviteUsers(lead.Session, new System.Collections.Generic.List<string> { me.UserId.ToString() }, team.ToString());
		int mine = ServiceHandler.Instance.RegisterGroup(GlobalBundle.session.SessionId, new Population { Name = "Swimmers " + other.Name, PopulationAppId = 1, IsPublic = true, ApproveMembers = true });
		Assert.True(ServiceHandler.Instance.JoinGroup(other.Session, other.UserId.ToString(), mine.ToString()));
		Screen("start NotificationsActivity");
		WaitForItems(Id.notificationsCurrentLstVw, 4);
		return (other.UserId, other.Session);
	}

	/// <summary>Taps the view with that id in the notification row whose text starts with title.</summary>
	static void TapInRow(string view, string title)
	{
		int count = Host.RunOnUi(() => Host.Current.FindViewById<ListView>(Id.notificationsCurrentLstVw).Adapter.Count);
		int row = Host.RunOnUi(() => {
			var adapter = (NotificationsAdapter)Host.Current.FindViewById<ListView>(Id.notificationsCurrentLstVw).Adapter;
			return Enumerable.Range(0, adapter.Count).First(i => adapter[i].Heading.StartsWith(title));
		});
		Screen("tap " + view + "@" + row);
		WaitForItems(Id.notificationsCurrentLstVw, count - 1);
	}

	// U3: NotificationsActivity lists what waits on the server (GetFilteredNotifications); accept answers the
	// friend request (AcceptFriend), the team invitation (AcceptInvitation) and the join request
	// (ConfirmMembership), each removed from the list (DeleteNotification); a plain notice is deleted.
	[Fact]
	public void NotificationsAcceptRequestsAndInvitations()
	{
		var other = WaitingNotifications();
		TapInRow("imageView_accept_message", "Friend Request Received");
		TapInRow("imageView_accept_message", "Invited To Population");
		TapInRow("imageView_accept_message", "Join Population Request Received");
		TapInRow("imageView_delete_message", "Created Population");
		var me = GlobalBundle.session;
		Assert.Contains(ServiceHandler.Instance.GetFriends(me.SessionId), f => f.UserId == other.UserId);
		// The friend is stored with its user id: a team invitation from the phone reaches them.
		Assert.Contains(DatabaseHelper.GetFriends(), f => f.UserId == other.UserId);
		Assert.Equal(2, ServiceHandler.Instance.GetMyGroups(me.SessionId).Count(g => g.UsersStatus == 2 || g.UsersStatus == 6));
		Assert.Contains(ServiceHandler.Instance.GetMyGroups(other.Session), g => g.UsersStatus == 2);
		Assert.Empty(ServiceHandler.Instance.GetFilteredNotifications(me.SessionId, new Filters.NotificationsFilter { UserId = me.UserId, CallerApp = 1, NoWindowFilter = true }));
		Assert.Empty(DatabaseHelper.GetNotifications());
		AppDriver.AssertNoCrashes();
	}

	// U3: decline answers the friend request (DeclineFriend), the invitation (DeclineInvitation) and the join
	// request (DeclineMembership): nobody becomes a friend or a member.
	[Fact]
	public void NotificationsDeclineRequestsAndInvitations()
	{
		var other = WaitingNotifications();
		TapInRow("imageView_delete_message", "Friend Request Received");
		TapInRow("imageView_delete_message", "Invited To Population");
		TapInRow("imageView_delete_message", "Join Population Request Received");
		var me = GlobalBundle.session;
		Assert.Empty(ServiceHandler.Instance.GetFriends(me.SessionId));
		Assert.Single(ServiceHandler.Instance.GetMyGroups(me.SessionId));
		Assert.Empty(ServiceHandler.Instance.GetMyGroups(other.Session));
		Assert.Single(DatabaseHelper.GetNotifications());
		AppDriver.AssertNoCrashes();
	}
}
