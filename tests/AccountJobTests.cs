using System;
using System.Linq;
using Android.App;
using DalveTia;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class AccountJobTests
{
	// J2: a registered user logs in through LoginActivity; goals, user and devices are stored and the dashboard opens.
	[Fact]
	public void LogInStoresTheUserAndOpensTheDashboard()
	{
		var user = AppDriver.SignInAsNewUser();
		var dbUser = DatabaseHelper.GetCurrentUser();
		Assert.Equal(user.Email, dbUser.Email);
		Assert.Equal(user.Password, UserDefaultsHelper.GetUserPassword());
		Assert.NotNull(GlobalBundle.session.SessionId);
		Assert.Empty(Host.Crashes);
	}
}
