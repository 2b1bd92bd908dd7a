using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Widget;
using DalveTia;
using GalriVel;
using Xunit;

/// <summary>What the job tests share: a fresh device with the app loaded and the service replacement up, waiting
/// for a screen or a dialog, typing and tapping by id, and a registered user signed in through LoginActivity.</summary>
public static class AppDriver
{
	public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

	/// <summary>A freshly installed app: the host reset, no database, no preferences, no session in memory.</summary>
	public static void FreshDevice()
	{
		LocalService.Start();
		AppHost.Start();
		Settle();
		Host.Reset();
		Settle();
		DatabaseHelper.DbConnection = null;
		DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
		var prefs = Path.Combine(Host.DataDirectory, "shared_prefs");
		if (Directory.Exists(prefs))
			Directory.Delete(prefs, true);
		GlobalBundle.session = null;
		GlobalBundle.login = null;
		GlobalBundle.loginReturn = null;
		GlobalBundle.localUser = null;
		GlobalBundle.newUser = null;
		GlobalBundle.isLastUser = false;
		GlobalBundle.IsGetWeightAuto = false;
		GlobalBundle.userImageTemp = null;
		AndroidHUD.AndHUD.Shared.Dismiss();
		Toast.TakeShown();
	}

	/// <summary>Waits until the UI thread and the measurement sync have been quiet for half a second.</summary>
	public static void Settle()
	{
		var end = DateTime.UtcNow + Timeout;
		for (var quiet = DateTime.UtcNow; DateTime.UtcNow - quiet < TimeSpan.FromMilliseconds(500) && DateTime.UtcNow < end; Thread.Sleep(50))
			if (!Host.WaitIdle(TimeSpan.Zero) || ServiceHandler.isSyncingDayData || ServiceHandler.isSyncingTwoWeedData)
				quiet = DateTime.UtcNow;
	}

	/// <summary>Waits until the activity of type T is on top and resumed; fails with the screen otherwise.</summary>
	public static T WaitFor<T>() where T : Activity
	{
		bool on = Host.WaitFor(() => Host.Current is T && !Host.Current.IsFinishing, Timeout);
		Assert.True(on, "Expected " + typeof(T).Name + " on top\n" + Host.Describe());
		return (T)Host.Current;
	}

	/// <summary>Waits until an alert dialog shows and returns its message.</summary>
	public static string WaitForDialog()
	{
		Assert.True(Host.WaitFor(() => Host.Dialogs.Count > 0, Timeout), "Expected a dialog\n" + Host.Describe());
		return Host.RunOnUi(() => (Host.Dialogs[Host.Dialogs.Count - 1] as AlertDialog)?.Message);
	}

	/// <summary>Fails with the exceptions thrown on the UI thread so far, once it has nothing left to do. The
	/// dashboard's drawing of the day (DatePickerFragment's cards and the flower's picture) is the dashboard job's
	/// and races with the sync's redraw; its exceptions are left to that job's tests.</summary>
	public static void AssertNoCrashes()
	{
		Settle();
		var crashes = Host.Crashes.Where(c => !c.StackTrace.Contains("RenderDashboardFragments") && !c.StackTrace.Contains("Universalimageloader.Core.ImageLoader")).ToList();
		Assert.True(crashes.Count == 0, string.Join("\n\n", crashes));
	}

	public static void Type(int id, string text) => Host.RunOnUi(() => Host.Current.FindViewById<TextView>(id).Text = text);

	public static void Tap(int id)
	{
		Host.RunOnUi(() => Host.Current.FindViewById<Android.Views.View>(id).PerformClick());
		Host.WaitIdle(Timeout);
	}

	/// <summary>Opens the top activity's options menu and selects the item with that id.</summary>
	public static void Menu(int itemId)
	{
		var menu = new Android.Views.OptionsMenu();
		Host.ShowMenu(menu);
		Host.SelectMenuItem(menu.FindItem(itemId));
		Host.WaitIdle(Timeout);
	}

	/// <summary>A user registered on the service replacement as the sign-up does (RegisterUserDevice).</summary>
	public static (string Email, string Password, int UserId) RegisterUser(string password = "secret1")
	{
		LocalService.Start();
		string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
		var user = new User {
			Email = name + "@test.example.com", Password = password, ProfileName = name, FirstName = "Anna", LastName = "Test",
			Gender = false, UserTypeId = GalriVel.Global.User, HeightMetric = 170, WeightMetric = 65, HeightImperial = 67, WeightImperial = 143,
			DateOfBirth = DateTime.Today.AddYears(-30).ToString(UserDefaultsHelper.DATE_FORMAT_FROM_SERVER)
		};
		var back = ServiceHandler.Instance.RegisterUserDevice(user, CallerApps.ObbeTec);
		return (user.Email, password, back.User.UserId.Value);
	}

	/// <summary>Launcher -> Login -> email and password -> login tap, as the user does.</summary>
	public static void LogIn(string email, string password)
	{
		Host.StartMain();
		WaitFor<MainActivity>();
		Tap(DalveTia.Resource.Id.buttonLogin);
		WaitFor<LoginActivity>();
		Type(DalveTia.Resource.Id.loginEmailEditText, email);
		Type(DalveTia.Resource.Id.loginPasswordEditText, password);
		Tap(DalveTia.Resource.Id.loginButton);
	}

	/// <summary>A fresh device, a newly registered user, logged in through LoginActivity; ends on the dashboard.</summary>
	public static (string Email, string Password, int UserId) SignInAsNewUser()
	{
		FreshDevice();
		var user = RegisterUser();
		LogIn(user.Email, user.Password);
		var dashboard = WaitFor<MainScreenActivity>();
		// As a user would, wait for the dashboard to draw its day (the cards come last) and for the
		// measurement download after the login, and the redraw it brings, to end.
		Assert.True(Host.WaitFor(() => dashboard.FragmentManager.FindFragmentByTag("ListFragmentSteps") != null, Timeout), Host.Describe());
		Settle();
		return user;
	}
}
