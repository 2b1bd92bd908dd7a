using System;
using System.Globalization;
using System.Linq;
using Android.App;
using DalveTia;
using Xunit;

[Collection("Android host")]
public class StepsJobTests
{
	// B2: the step service the dashboard starts counts the phone's steps from the counter's total (its first
	// reading is the base), raises StepsToday, stores the finished hour's steps when a new hour begins, and
	// the steps chart marks the hours with phone steps.
	[Fact]
	public void StepServiceCountsStoresHoursAndTheStepsChartShowsThem()
	{
		AppDriver.SignInAsNewUser();
		HostShell.Settle();
		var service = (StepService)Host.Services.Single(s => s is StepService);
		int raised = 0;
		service.PropertyChanged += (s, e) => raised += e.PropertyName == "StepsToday" ? 1 : 0;
		// The phone counted 40 steps in the previous hour, and that hour is not stored yet.
		var hour = DateTime.Today.AddHours(DateTime.Now.Hour);
		StepCounterSettingsHelper.CurrentHour = hour.AddHours(-1);
		StepCounterSettingsHelper.CurrentHourSteps = 40;

		HostShell.Execute("walk 100");
		Assert.Equal(100, service.StepsToday);
		Assert.Equal(1, raised);
		Assert.Equal(new[] { (hour.AddHours(-1), 40L) }, DatabaseHelper.GetAllStepEntriesForDate(hour.AddHours(-1)).Select(e => (e.Date, e.Steps)));
		// A phone set to German finds the same hour.
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal(new[] { 40L }, DatabaseHelper.GetAllStepEntriesForDate(hour.AddHours(-1)).Select(e => e.Steps));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}

		var screen = HostShell.Execute("tap progressBarSteps");
		Assert.Contains("#txtmeasurement_name \"Steps\"", screen);
		Assert.Contains("#BarChartHour" + (hour.Hour + 1) + "Phone", screen);
		Assert.Equal(hour.Hour > 0, screen.Contains("#BarChartHour" + hour.Hour + "Phone\n"));
		HostShell.Settle();
		AppDriver.AssertNoCrashes();
	}
}
