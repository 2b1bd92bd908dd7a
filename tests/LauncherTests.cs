/*
 * Checks a cold start through the host shell's plain "start" command: the launch screen, its setup
 * and the screens its two buttons open. xUnit builds a new instance for each test, so the
 * constructor wipes the device before each test and Dispose resets the host after it.
 */
using System;
using System.Linq;
using Android.App;
using Xunit;

/// <summary>The app starts as the system starts it, through the host shell the host runner uses.</summary>
[Collection("Android host")]
public class LauncherTests : IDisposable
{
	public LauncherTests()
	{
		AppDriver.FreshDevice();
	}

	public void Dispose() => Host.Reset();

	[Fact]
	public void LauncherOpensLoginAndNewAccount()
	{
		var screen = HostShell.Execute("start");
		Assert.Contains("screen: MainActivity", screen);
		Assert.Contains("Button #buttonLogin", screen);
		Assert.True(((DalveTia.MainActivity)Host.Current).IsBound);
		Assert.True(Com.Nostra13.Universalimageloader.Core.ImageLoader.Instance.IsInited);
		Assert.DoesNotContain("crash:", screen);
		Assert.DoesNotContain("dialog:", screen);
		// Single fails unless the launch sent exactly one intent to other apps, the push
		// registration request.
		Assert.Equal("com.google.android.c2dm.intent.REGISTER", Host.OtherAppIntents.Single().Action);

		Assert.Contains("screen: LoginActivity", HostShell.Execute("tap buttonLogin"));
		Assert.Contains("screen: MainActivity", HostShell.Execute("back"));
		screen = HostShell.Execute("tap buttonNewAccount");
		Assert.Contains("screen: CreateAccountActivity", screen);
		Assert.DoesNotContain("crash:", screen);
	}
}
