using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Widget;
using DalveTia;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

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
