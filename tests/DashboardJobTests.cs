using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using DalveTia;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class DashboardJobTests
{
	static string Screen(string command)
	{
		HostShell.Execute("wait 300");
		return HostShell.Execute(command);
	}

	static DbDailyProgress Today() => DatabaseHelper.GetDailyProgress(DateTime.Now, DatabaseHelper.GetGoalValuesForDate(DateTime.Now), null);

	// J7 + B5: a user registered in the previous week: the strip pages back to the registration day and no
	// further; a tap on an empty day downloads its measurements and redraws the cards; the drawer shows the
	// last sync, the membership (unpaid: none) and the version.
	[Fact]
	public void DashboardShowsTheDaysSinceRegistrationAndDownloadsAnEmptyDay()
	{
		AppDriver.SignInAsNewUser();
		var weekStart = DatePickerWeek.StartOfWeek(DateTime.Today);
		GlobalBundle.localUser.RegistrationDate = weekStart.AddDays(-5).AddHours(12).ToString(UserDefaultsHelper.DATE_FORMAT_FROM_SERVER);
		var day = weekStart.AddDays(-2);
		var calories = MeasurementsHelper.CreateCalories(700, day.AddHours(9), day.AddHours(10)).ToServiceContract();
		Assert.True(ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, new List<Measurement> { calories }));
		Host.Reset();
		Host.StartMain();
		AppDriver.WaitFor<MainScreenActivity>();

		// Today's week holds the flower and the cards.
		var screen = Screen("screen");
		Assert.Contains("#imageButtonSyndBand", screen);
		Assert.Contains("#caloriesListNumber \"0 Cal\"", screen);
		screen = Screen("swipe pager right");
		Assert.Contains($"#dayWeek2 \"{weekStart.AddDays(-6).Day}\" disabled", screen);
		Assert.Contains($"#dayWeek3 \"{weekStart.AddDays(-5).Day}\"\n", screen);
		Screen("tap dayWeek6");
		screen = Screen("swipe pager left");
		Assert.Contains("#caloriesListNumber \"700 Cal\"", screen);
		Assert.Contains("#caloriesNumber \"700\"", screen);

		screen = Screen("tap icDrawer");
		Assert.Contains("#time \"Last synced: N/A\"", screen);
		Assert.Contains("#membership_field \"Membership: 0 days\"", screen);
		Assert.Contains("#versionnumber_profilelabel \"" + UserDefaultsHelper.GetVersionNumber() + "\"", screen);
		AppDriver.AssertNoCrashes();
	}

	// J8: dragging the hydration ruler on today stores the water and redraws the card and the flower.
	[Fact]
	public void DraggingTheHydrationRulerLogsWater()
	{
		AppDriver.SignInAsNewUser();
		var screen = Screen("seek HydrationHorizontalScrollView 380");
		Assert.Equal(355, Today().HydrationValue);
		Assert.Contains("#hydrationListNumber \"12 oz\"", screen);
		Assert.Contains("#hydrationNumber \"12\"", screen);
		AppDriver.AssertNoCrashes();
	}
}
