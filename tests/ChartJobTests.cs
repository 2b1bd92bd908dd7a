using System;
using System.Linq;
using Android.App;
using System.Collections.Generic;
using DalveTia;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class ChartJobTests
{
	/// <summary>The days and metric hydration of the week's bars the chart shows (its newest bar fragment).</summary>
	static (DateTime, float)[] HydrationBars() => Host.RunOnUi(() =>
		Host.Current.FragmentManager.Fragments.OfType<HydrationBarFragment>().Last().BChart.BarCharts
			.Select(b => (b.DailyData.dayOfWeek.Date, b.DailyData.Hydration.MeasurementValue)).ToArray());

	// J13: the hydration petal opens ChartActivity on that measure and day; the week's bars are read from
	// the database; paging back a week and tapping a day shows that week.
	[Fact]
	public void PetalOpensTheWeekChartAndDayTapsMoveTheWeek()
	{
		AppDriver.SignInAsNewUser();
		var lastWeek = DateTime.Today.AddDays(-7);
		GlobalBundle.localUser.RegistrationDate = lastWeek.ToString(UserDefaultsHelper.DATE_FORMAT_FROM_SERVER);
		var me = DatabaseHelper.GetCurrentUser();
		me.RegistrationDate = lastWeek;
		DatabaseHelper.InsertOrUpdateUser(me);
		MeasurementsHelper.InsertHydration(500, lastWeek.AddHours(9), lastWeek.AddHours(9));
		MeasurementsHelper.InsertHydration(1000, DateTime.Today.AddHours(8), DateTime.Today.AddHours(8));
		HostShell.Settle();

		// The hydration petal is the view the flower looks up under the nutrition id.
		HostShell.Execute("tap progressBarNutrition");
		var chart = AppDriver.WaitFor<ChartActivity>();
		Assert.Equal("Hydration", chart.chartNameFromExtra);
		Assert.Equal(DateTime.Today, chart.selectedDate.Date);
		Assert.Equal((DateTime.Today, 1000f), HydrationBars()[(int)DateTime.Today.DayOfWeek]);
		// The track rate: the week's one tracked day over the week's days so far, all after the registration.
		Assert.Equal(100 / ((int)DateTime.Today.DayOfWeek + 1) + "%", Host.RunOnUi(() => Host.Current.FindViewById<Android.Widget.TextView>(DalveTia.Resource.Id.UsersPercentageValue).Text));

		HostShell.Execute("swipe chartPager right");
		HostShell.Execute("tap " + lastWeek.DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant());
		Assert.Equal(lastWeek, chart.selectedDate.Date);
		Assert.Equal((lastWeek, 500f), HydrationBars()[(int)lastWeek.DayOfWeek]);
		HostShell.Settle();
		AppDriver.AssertNoCrashes();
	}

	// J13: a chart's scale reaches its highest goal or value, rounded up on its first two digits.
	[Fact]
	public void ChartScaleReachesTheHighestValue()
	{
		Assert.Equal(50, ChartHelper.GetMaxChartValue(45));
		Assert.Equal(1000, ChartHelper.GetMaxChartValue(970));
		Assert.Equal(2100, ChartHelper.GetMaxChartValue(2050));
	}

	// J14: a user whose water entries are on the service logs in (the entries come down) and logs water that
	// is not uploaded yet, opens today's hydration chart, edits it and removes that entry and the first one:
	// the service drops what it holds, then the local rows go.
	[Fact]
	public void EditHydrationRemovesTheEntryOnTheServiceAndLocally()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		string day = DateTime.Today.ToString("yyyy-MM-dd ");
		Measurement Water(string time, decimal ml) => new Measurement { MeasurementStart = day + time, MeasurementEnd = day + time, MeasurementTypeId = 2, ValueMetric = ml };
		var sid = ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2)).Session.SessionId;
		Assert.True(ServiceHandler.Instance.RegisterMultipleMeasurements(sid, new List<Measurement> { Water("08:00:00", 250), Water("12:00:00", 500) }));
		AppDriver.LogIn(user.Email, user.Password);
		AppDriver.WaitFor<MainScreenActivity>();
		// As the user waits for the day to show the service's water (the login's downloads of the day overlap,
		// and one of them stores it), then for the ruler's.
		Assert.True(Host.WaitFor(() => DatabaseHelper.GetDailyHydration(DateTime.Today).Count == 2, AppDriver.Timeout));
		HostShell.Settle();
		HostShell.Execute("seek HydrationHorizontalScrollView 380");
		Assert.True(Host.WaitFor(() => DatabaseHelper.GetDailyHydration(DateTime.Today).Count == 3, AppDriver.Timeout));

		HostShell.Execute("tap progressBarNutrition");
		AppDriver.WaitFor<ChartActivity>();
		HostShell.Execute("tap editOnChart");
		AppDriver.WaitFor<EditMeasurementsActivity>();
		Assert.True(Host.WaitFor(() => HostShell.Screen().Contains("items=3"), AppDriver.Timeout), HostShell.Screen());
		HostShell.Execute("tap imageViewRemoveMeasurement@2");
		Assert.True(Host.WaitFor(() => HostShell.Screen().Contains("items=2"), AppDriver.Timeout), HostShell.Screen());
		HostShell.Execute("tap imageViewRemoveMeasurement@0");
		Assert.True(Host.WaitFor(() => HostShell.Screen().Contains("items=1"), AppDriver.Timeout), HostShell.Screen());

		Assert.Equal(new[] { 500m }, DatabaseHelper.GetDailyHydration(DateTime.Today).Select(m => m.Value));
		var left = ServiceHandler.Instance.GetFilteredMeasurements(sid, new Filters.MeasurementsFilter { NoWindowFilter = true, StartDate = day + "00:00:00", EndDate = day + "23:59:59" });
		Assert.Equal(new decimal?[] { 500 }, left.Where(m => m.MeasurementTypeId == 2).Select(m => m.ValueMetric));
		HostShell.Settle();
		AppDriver.AssertNoCrashes();
	}
}
