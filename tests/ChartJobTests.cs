using System;
using System.Linq;
using Android.App;
using DalveTia;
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
		MeasurementsHelper.InsertHydration(500, lastWeek.AddHours(9), lastWeek.AddHours(9));
		MeasurementsHelper.InsertHydration(1000, DateTime.Today.AddHours(8), DateTime.Today.AddHours(8));
		HostShell.Settle();

		// The hydration petal is the view the flower looks up under the nutrition id.
		HostShell.Execute("tap progressBarNutrition");
		var chart = AppDriver.WaitFor<ChartActivity>();
		Assert.Equal("Hydration", chart.chartNameFromExtra);
		Assert.Equal(DateTime.Today, chart.selectedDate.Date);
		Assert.Equal((DateTime.Today, 1000f), HydrationBars()[(int)DateTime.Today.DayOfWeek]);

		HostShell.Execute("swipe chartPager right");
		HostShell.Execute("tap " + lastWeek.DayOfWeek.ToString().Substring(0, 3).ToLowerInvariant());
		Assert.Equal(lastWeek, chart.selectedDate.Date);
		Assert.Equal((lastWeek, 500f), HydrationBars()[(int)lastWeek.DayOfWeek]);
		AppDriver.AssertNoCrashes();
	}
}
