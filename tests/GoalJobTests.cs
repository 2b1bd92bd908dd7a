using System;
using System.Linq;
using Android.App;
using Android.Widget;
using DalveTia;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class GoalJobTests
{
	// J17: Goals -> steps on at 12000 every day, hydration on with per-day values, weight on (lose 5 lbs through the
	// picker) -> Save: stored locally and registered on the server. Again: steps 10000, hydration off, lose 10 lbs ->
	// updated and deleted on the server, and the goals the dashboard reads follow.
	[Fact]
	public void GoalsAreSavedLocallyAndOnTheServer()
	{
		var user = DeviceJobTests.SignInWithDevices();
		Assert.True(Host.WaitFor(() => Host.Current.Window.DecorView.FindViewById(Resource.Id.textViewLifeTrackerListLabel) != null, AppDriver.Timeout));
		HostShell.Execute("tap left_drawer[1]");
		AppDriver.WaitFor<GoalSettingsActivity>();
		foreach (var line in new[] { "check stepsSwitch on", "type stepsEverydayValue 12000",
			"check hydrationSwitch on", "check hydrationEverydaySwitch on", "type mondayHydrationSetting 64", "type sundayHydrationSetting 32",
			"check weightSwitch on", "tap weightSetting", "seek picker_lose_gain 0", "seek picker_weight 4", "tap done_button" })
			HostShell.Execute(line);
		SettingsJobTests.ExecuteUntilToast("menu save_goals_button", "Goals successfully saved");
		AppDriver.WaitFor<MainScreenActivity>();

		var settings = DatabaseHelper.GetGoalSettings();
		Assert.True(settings.IsStepsGoalOn && settings.IsHydrationGoalOn && settings.IsHydrationDaySpecific && settings.IsWeightGoalOn);
		Assert.Equal(12000, DatabaseHelper.GetGoals(DBEnums.GoalType.Steps).FridayValue);
		var server = DeviceJobTests.ServerUser(user).GoalSettings;
		Assert.Equal(new[] { 12000m }, server.Single(g => g.GoalTypeID == 4).ValMetric);
		Assert.Equal(new[] { 1893m, 0, 0, 0, 0, 0, 946m }, server.Single(g => g.GoalTypeID == 2).ValMetric);
		Assert.Equal(62.7m, Math.Round(server.Single(g => g.GoalTypeID == 5).ValMetric.Single(), 1));

		// Again: steps changed for all days, hydration off, lose 10 lbs instead.
		HostShell.Execute("tap left_drawer[1]");
		AppDriver.WaitFor<GoalSettingsActivity>();
		foreach (var line in new[] { "type stepsEverydayValue 10000", "check hydrationSwitch off",
			"tap weightSetting", "seek picker_lose_gain 0", "seek picker_weight 9", "tap done_button" })
			HostShell.Execute(line);
		SettingsJobTests.ExecuteUntilToast("menu save_goals_button", "Goals successfully saved");
		AppDriver.WaitFor<MainScreenActivity>();
		server = DeviceJobTests.ServerUser(user).GoalSettings;
		Assert.Equal(new byte[] { 4, 5 }, server.Select(g => g.GoalTypeID).OrderBy(t => t));
		Assert.Equal(new[] { 10000m }, server.Single(g => g.GoalTypeID == 4).ValMetric);
		Assert.Equal(60.5m, Math.Round(server.Single(g => g.GoalTypeID == 5).ValMetric.Single(), 1));
		Assert.False(GlobalBundle.dbAllGoalSettings.IsHydrationGoalOn);
		AppDriver.AssertNoCrashes();
	}
}
