using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using DalveTia;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class TeamAndIntroJobTests
{
	// U7: the intro the system starts pages through with Next (Back turns one back), and its last page's
	// Done button opens the sign-up's first screen.
	[Fact]
	public void IntroPagesThroughAndEndsInSignUp()
	{
		SignIn();
		HostShell.Execute("start AboutObbeTecActivity");
		for (int i = 0; i < 6; i++)
			HostShell.Execute("tap buttonNext");
		Assert.Contains("page=5/7", HostShell.Execute("tap buttonBack"));
		var last = HostShell.Execute("tap buttonNext");
		Assert.Contains("page=6/7", last);
		Assert.DoesNotContain("#buttonNext", last);
		HostShell.Execute("tap buttonDone");
		AppDriver.WaitFor<DalveTia.Activities.CreateAccountActivity>();
		AppDriver.AssertNoCrashes();
	}

	// U8: the older band pairing scans, finds the simulated band, and once the user confirms it ("Yes") sets
	// the band's clock and settings and goes on to the profile screen with the band as the new user's device.
	[Fact]
	public void OlderBandPairingFindsTheBandAndGoesOnToTheProfile()
	{
		SignIn();
		var band = new SimulatedBand();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(band);
		HostShell.Execute("start PeripheralsActivity");
		Assert.Equal("Band Verification", Host.RunOnUi(() => (Host.Dialogs.Last() as AlertDialog)?.Title));
		HostShell.Execute("dialog Yes");
		var profile = AppDriver.WaitFor<CreateProfileActivity>();
		Assert.Equal(band.Address, profile.Intent.GetStringExtra("_address"));
		var device = Assert.Single(GlobalBundle.newUser.Devices);
		Assert.Equal((int)DBEnums.DeviceType.Band, device.DeviceTypeId);
		Assert.False(string.IsNullOrEmpty(device.DeviceCode));
		Assert.NotNull(band.Settings);
		AppDriver.AssertNoCrashes();
	}

	// U5: a member opens a public team that another user leads: its details (members, the team's steps goal on
	// the flower), notifications toggled off, the team's goals taken as the user's own (locally and on the
	// server), the members' average scores, the message board (post, then delete the own post), and leave.
	[Fact]
	public void MemberUsesTheTeamDetailsBoardAndLeaves()
	{
		var me = SignIn();
		var team = TeamLedByAnother();
		string sid = GlobalBundle.session.SessionId;
		Assert.True(ServiceHandler.Instance.JoinGroup(sid, me.UserId.ToString(), team.Id.ToString()));

		var details = HostShell.Execute("start TeamDetailsActivity groupId=" + team.Id + " isMsgBoardLocked=false adminId=" + team.Lead
			+ " groupName=Walkers usersStatus=2 isPublic=true");
		Assert.Contains("#tvMemberCount \"2 members\"", details);
		Assert.Contains("#flower_steps \"9000\"", details);
		HostShell.Execute("check notificationsSwitch off");
		Assert.False(ServiceHandler.Instance.GetPopulationData(sid, team.Id.ToString()).UsersReceiveMsgNotfFlag);
		HostShell.Execute("tap useTeamGoals");
		HostShell.Execute("dialog Ok");
		Assert.Equal("Use team goals successfully!", AppDriver.WaitForDialog());
		HostShell.Execute("dialog OK");
		Assert.Equal(9000, DatabaseHelper.GetGoals(DBEnums.GoalType.Steps).MondayValue);
		var steps = ServiceHandler.Instance.Login(new Login(me.Email, me.Password, "1", 2)).GoalSettings.Single(g => g.GoalTypeID == 4);
		Assert.Equal(9000m, steps.ValMetric[0]);

		var members = HostShell.Execute("tab 1");
		Assert.Contains("#listView1 items=2", members);
		Assert.Contains("#txtScore \"0%\"", members);
		HostShell.Execute("tab 2");
		HostShell.Execute("type messageEditText Hello team");
		var board = HostShell.Execute("tap sendButton");
		Assert.Contains("#teamMessagesListView items=2", board);
		Assert.Contains("#message \"Hello team\"", board);
		board = HostShell.Execute("tap history@0");
		Assert.Contains("#teamMessagesListView items=1", board);
		Assert.Equal(new[] { "Welcome!" }, ServiceHandler.Instance.SearchBoardMessages(sid, new Filters.BoardMsgFilter { GroupId = team.Id, NoWindowFilter = true }).Select(m => m.Message));

		HostShell.Execute("tab 0");
		HostShell.Execute("tap leaveGroup");
		HostShell.Execute("dialog Yes");
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.True(Host.WaitFor(() => ServiceHandler.Instance.GetMyGroups(sid).Count == 0, AppDriver.Timeout));
		AppDriver.AssertNoCrashes();
	}

	// U6: the user creates a team with a picture and a steps goal, opens it as its admin, edits it (a new
	// description), invites a friend who is not in it, removes a member, and at last deletes the team.
	[Fact]
	public void AdminCreatesEditsInvitesRemovesAndDeletesATeam()
	{
		SignIn();
		string sid = GlobalBundle.session.SessionId;
		var member = FriendOfTheUser();
		var friend = FriendOfTheUser();
		DatabaseHelper.DeleteAndInsertFriendsInDB(ServiceHandler.Instance.GetFriends(sid).Select(f => new DbFriend { UserId = f.UserId, ProfileName = f.ProfileName }).ToList());
		string photo = System.IO.Path.Combine(Host.DataDirectory, "team.png");
		System.IO.File.WriteAllBytes(photo, Photo);

		HostShell.Execute("start CreateTeamActivity");
		HostShell.Execute("type teamNameEditText Runners " + friend.Id);
		HostShell.Execute("tap groupProfileImgView");
		HostShell.Execute("pick " + photo);
		HostShell.Execute("tap goalsSelectedLayout");
		HostShell.Execute("check goal_settings_steps_switch on");
		HostShell.Execute("type goal_settings_steps_everyday_value 8000");
		HostShell.Execute("menu done_button");
		HostShell.Execute("tap actionBarBtnDone");
		AppDriver.WaitFor<MainScreenActivity>();
		var team = Assert.Single(ServiceHandler.Instance.GetMyGroups(sid));
		Assert.False(string.IsNullOrEmpty(team.GroupPicThumbnail));
		Assert.Equal(8000m, Assert.Single(ServiceHandler.Instance.GetPopulationsGoalSettings(sid, team.GroupId.ToString())).ValMetric[0]);
		Assert.True(ServiceHandler.Instance.JoinGroup(member.Sid, member.Id.ToString(), team.GroupId.ToString()));

		HostShell.Execute("start TeamDetailsActivity groupId=" + team.GroupId + " isMsgBoardLocked=false adminId=" + team.Leader.UserId
			+ " groupName=Runners usersStatus=" + team.UsersStatus + " isPublic=true");
		HostShell.Execute("tap inviteFriendsLayout");
		Assert.Contains("\"" + friend.Name + "\"", HostShell.Execute("tap AddFriendToTheTeamAdapterView_ImageView_AddFriend@0"));
		HostShell.Execute("menu close_button");
		AppDriver.WaitFor<TeamDetailsActivity>();
		Assert.Equal((byte)DBEnums.MembershipStatus.Invited, ServiceHandler.Instance.GetMyGroups(friend.Sid).Single().UsersStatus);

		HostShell.Execute("menu EditTeam");
		HostShell.Execute("type teamDescription We run on Sundays");
		HostShell.Execute("tap editMembersRelativeLayout");
		HostShell.Execute("tap AddFriendToTheTeamAdapterView_ImageView_AddFriend@0");
		HostShell.Execute("menu close_button");
		AppDriver.WaitFor<EditTeamActivity>();
		HostShell.Execute("tap doneButton");
		AppDriver.WaitFor<TeamDetailsActivity>();
		var edited = ServiceHandler.Instance.GetPopulationData(sid, team.GroupId.ToString());
		Assert.Equal("We run on Sundays", edited.Description);
		Assert.Equal(1, edited.MemberCount);

		HostShell.Execute("tap deleteTeamImageView");
		HostShell.Execute("dialog Yes");
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.Empty(ServiceHandler.Instance.GetMyGroups(sid));
		AppDriver.AssertNoCrashes();
	}

	// A 1x1 PNG: the team's picture in the gallery.
	static readonly byte[] Photo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

	// U6: the team's admin edits its goals (a steps goal on); the weight goal it had stays as it was.
	[Fact]
	public void EditingTeamGoalsKeepsTheWeightGoal()
	{
		SignIn();
		string sid = GlobalBundle.session.SessionId;
		int id = ServiceHandler.Instance.RegisterGroup(sid, new Population { Name = "Lifters " + GlobalBundle.localUser.UserId, PopulationAppId = 1, IsPublic = true });
		ServiceHandler.Instance.RegisterGoal(sid, new Goal { GoalTypeId = (int)DBEnums.GoalType.Weight, PopulationId = id, ValueMetric = 70, GoalTrackingStart = DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER) });
		HostShell.Execute("start TeamDetailsActivity groupId=" + id + " isMsgBoardLocked=false adminId=" + GlobalBundle.localUser.UserId
			+ " groupName=Lifters usersStatus=" + (int)DBEnums.MembershipStatus.Admin + " isPublic=true");
		HostShell.Execute("menu EditTeam");
		HostShell.Execute("tap teamGoalsRelativeLayout");
		HostShell.Execute("check goal_settings_steps_switch on");
		HostShell.Execute("type goal_settings_steps_everyday_value 8000");
		HostShell.Execute("menu done_button");
		AppDriver.WaitFor<EditTeamActivity>();
		HostShell.Execute("tap doneButton");
		AppDriver.WaitFor<TeamDetailsActivity>();
		var weight = ServiceHandler.Instance.GetPopulationsGoalSettings(sid, id.ToString()).Single(g => g.GoalTypeID == (int)DBEnums.GoalType.Weight);
		Assert.Equal(70m, weight.ValMetric[0]);
		AppDriver.AssertNoCrashes();
	}

	/// <summary>Another registered user who asked the signed-in user for friendship and was accepted.</summary>
	static (int Id, string Name, string Sid) FriendOfTheUser()
	{
		var other = AppDriver.RegisterUser();
		var login = ServiceHandler.Instance.Login(new Login(other.Email, other.Password, "1", 2));
		Assert.True(ServiceHandler.Instance.AddFriend(login.Session.SessionId, GlobalBundle.localUser.UserId.ToString()));
		Assert.True(ServiceHandler.Instance.AcceptFriend(GlobalBundle.session.SessionId, other.UserId.ToString()));
		return (other.UserId, login.User.ProfileName, login.Session.SessionId);
	}

	/// <summary>A public team that another registered user created and leads, with a steps goal of 9000 a day
	/// and a welcome post on its board.</summary>
	static (int Id, int Lead) TeamLedByAnother()
	{
		var service = ServiceHandler.Instance;
		var lead = AppDriver.RegisterUser();
		string sid = service.Login(new Login(lead.Email, lead.Password, "1", 2)).Session.SessionId;
		int id = service.RegisterGroup(sid, new Population { Name = "Walkers " + lead.UserId, Description = "We walk", PopulationAppId = 1, IsPublic = true });
		var goal = service.RegisterGoal(sid, new Goal { GoalTypeId = 4, PopulationId = id, GoalTrackingStart = DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER) });
		service.UpdateGoalValueAllDays(sid, Convert.ToInt32(goal.GoalsDefaultID), "0", "9000", goal.GoalTrackingStart);
		service.PostBoardMessage(sid, new BoardMsg { PopulationId = id, UserId = lead.UserId, Message = "Welcome!" });
		return (id, lead.UserId);
	}

	/// <summary>A registered user signed in, the dashboard settled before the system starts another screen.</summary>
	static (string Email, string Password, int UserId) SignIn()
	{
		var user = AppDriver.SignInAsNewUser();
		HostShell.Settle();
		return user;
	}
}
