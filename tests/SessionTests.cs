using System;
using Android.App;
using Android.Content;
using DalveTia;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class SessionTests
{
	// B7: a call refused with 403 raises ErrorHandeler; the dashboard (BaseActivity) logs in again. When that
	// fails too (the account is gone), its dialog's OK logs out to the launcher.
	[Fact]
	public void RefusedSessionRelogsInOrLogsOut()
	{
		AppDriver.SignInAsNewUser();
		string stale = GlobalBundle.session.SessionId + "x";
		Assert.Throws<Exception>(() => ServiceHandler.Instance.GetMyGroups(stale));
		Assert.Equal("Your session was expired! It is refreshed now! Please try again!", AppDriver.WaitForDialog());
		Host.PressDialogButton("OK");
		Assert.NotEmpty(ServiceHandler.Instance.GetUser(GlobalBundle.session.SessionId).Email);

		Assert.True(ServiceHandler.Instance.DeleteUser(GlobalBundle.session.SessionId));
		Assert.Throws<Exception>(() => ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId));
		Assert.StartsWith("Your session is expired!", AppDriver.WaitForDialog());
		Host.PressDialogButton("OK");
		AppDriver.WaitFor<MainActivity>();
		Assert.Null(GlobalBundle.session);
		Assert.Equal(string.Empty, UserDefaultsHelper.GetUserEmail());
		AppDriver.AssertNoCrashes();
	}

	// B9: a locale change broadcast finishes the screen (a BaseActivity); the launcher below stays. On the
	// dashboard it is a configuration change first, which logs the user out.
	[Fact]
	public void LocaleChangeFinishesTheScreen()
	{
		AppDriver.FreshDevice();
		Host.StartMain();
		AppDriver.WaitFor<MainActivity>();
		AppDriver.Tap(Id.buttonLogin);
		AppDriver.WaitFor<LoginActivity>();
		Host.Broadcast(new Intent(Intent.ActionLocaleChanged));
		AppDriver.WaitFor<MainActivity>();

		AppDriver.SignInAsNewUser();
		Host.Broadcast(new Intent(Intent.ActionLocaleChanged));
		AppDriver.WaitFor<MainActivity>();
		Assert.Equal(string.Empty, UserDefaultsHelper.GetUserEmail());
		Host.StartMain();
		Assert.Contains("#buttonNewAccount", HostShell.Execute("wait 300"));
		AppDriver.AssertNoCrashes();
	}
}
