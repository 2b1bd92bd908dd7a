using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using DalveTia;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class AccountJobTests
{
	// J2: a registered user logs in through LoginActivity; the user, devices, groups and the day's
	// measurements from the server are stored, and the dashboard opens.
	[Fact]
	public void LogInStoresTheUsersDataAndOpensTheDashboard()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		string sid = ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2)).Session.SessionId;
		Assert.True(ServiceHandler.Instance.RegisterDevice(sid, new Device { DeviceCode = "D0:39:72:00:00:" + user.UserId % 100, DeviceTypeId = 2, IsActive = true }));
		ServiceHandler.Instance.RegisterGroup(sid, new Population { Name = "Walkers " + user.Email });
		string today = DateTime.Now.ToString("yyyy-MM-dd");
		Assert.True(ServiceHandler.Instance.RegisterMultipleMeasurements(sid, new List<Measurement> {
			new Measurement { MeasurementStart = today + " 00:10:00", MeasurementEnd = today + " 00:30:00", MeasurementTypeId = 4, ValueMetric = 1200, UserId = user.UserId } }));

		AppDriver.LogIn(user.Email, user.Password);
		AppDriver.WaitFor<MainScreenActivity>();
		// The database is read once the login's overlapping downloads have stored the day's steps and ended (a read
		// during their writes finds it locked).
		Assert.True(Host.WaitFor(() => DatabaseHelper.GetDailySteps(DateTime.Now).Count == 1, AppDriver.Timeout));
		AppDriver.Settle();
		Assert.Equal(user.Email, DatabaseHelper.GetCurrentUser().Email);
		Assert.Equal(user.UserId, GlobalBundle.session.UserId);
		Assert.Single(DatabaseHelper.GetScaleDevices());
		Assert.Single(DatabaseHelper.GetTeams());
		AppDriver.AssertNoCrashes();
	}

	// J2: a malformed email is refused before any call; a wrong password shows the server's refusal.
	[Fact]
	public void LogInRefusesMalformedEmailAndWrongPassword()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		AppDriver.LogIn("anna@mail", user.Password);
		Assert.Equal("Please enter a valid e-mail address!", AppDriver.WaitForDialog());
		Assert.Null(GlobalBundle.login);
		Host.PressDialogButton("OK");

		AppDriver.Type(Id.loginEmailEditText, user.Email);
		AppDriver.Type(Id.loginPasswordEditText, "wrong");
		AppDriver.Tap(Id.loginButton);
		Assert.Equal("The password you entered is invalid", AppDriver.WaitForDialog());
		Assert.IsType<LoginActivity>(Host.Current);
		Assert.Null(GlobalBundle.session);
	}

	// J1: with the session still in memory the launcher opens the dashboard at once; after a restart
	// (no session) it logs the stored user in through the server and the bound CommunicationService.
	[Fact]
	public void LauncherLogsTheStoredUserInAgain()
	{
		var user = AppDriver.SignInAsNewUser();
		var session = GlobalBundle.session.SessionId;
		Host.Reset();
		Host.StartMain();
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.Equal(session, GlobalBundle.session.SessionId);

		Host.Reset();
		GlobalBundle.session = null;
		Host.StartMain();
		AppDriver.WaitFor<MainScreenActivity>();
		AppDriver.Settle();
		Assert.NotEqual(session, GlobalBundle.session.SessionId);
		Assert.Equal(user.Email, DatabaseHelper.GetCurrentUser().Email);
		AppDriver.AssertNoCrashes();
	}

	// J24: Profile tab -> Logout -> the launcher; the stored credentials are gone, so a restart logs nobody in.
	[Fact]
	public void LogOutForgetsTheCredentials()
	{
		AppDriver.SignInAsNewUser();
		AppDriver.Tap(Id.profileButton);
		AppDriver.Tap(Id.logoutButton);
		AppDriver.WaitFor<MainActivity>();
		Assert.Equal(string.Empty, UserDefaultsHelper.GetUserPassword());
		Assert.Null(GlobalBundle.session);

		Host.Reset();
		Host.StartMain();
		Host.WaitIdle(AppDriver.Timeout);
		Assert.IsType<MainActivity>(Host.Current);
		Assert.True(Host.RunOnUi(() => Host.Current.FindViewById(Id.buttonLogin).Enabled));
		AppDriver.AssertNoCrashes();
	}

	// J21: Profile -> Settings -> Delete account -> OK: the server drops the user, the local data goes,
	// and the launcher shows with nobody to log in. A delete the server fails keeps the local data.
	[Fact]
	public void DeleteAccountRemovesTheUserEverywhere()
	{
		var user = AppDriver.SignInAsNewUser();
		AppDriver.Tap(Id.profileButton);
		AppDriver.Tap(Id.settingsButton);
		AppDriver.WaitFor<SettingsActivity>();
		AppDriver.Settle();
		string endpoint = ServiceHandler.Instance.endpoint;
		ServiceHandler.Instance.endpoint = endpoint + "unavailable/";
		try
		{
			AppDriver.Tap(Id.deleteAccountButton);
			AppDriver.WaitForDialog();
			Host.PressDialogButton("OK");
			Assert.True(Host.WaitFor(() => Host.Dialogs.Any(d => (d as AlertDialog)?.Message == "Unable to deactivate!"), AppDriver.Timeout), Host.Describe());
		}
		finally
		{
			ServiceHandler.Instance.endpoint = endpoint;
		}
		Host.PressDialogButton("OK");
		Assert.Equal(user.Email, DatabaseHelper.GetCurrentUser().Email);
		AppDriver.Tap(Id.deleteAccountButton);
		Assert.Equal("Are you sure you want to delete your Revive account?", AppDriver.WaitForDialog());
		Host.PressDialogButton("OK");
		AppDriver.WaitFor<MainActivity>();

		Assert.Null(GlobalBundle.session);
		Assert.Null(DatabaseHelper.GetCurrentUser().Email);
		Assert.Throws<Exception>(() => ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2)));
		AppDriver.AssertNoCrashes();
	}
}
