using System;
using Android.App;
using DalveTia;
using Xunit;

[Collection("Android host")]
public class ReminderJobTests
{
	// B4: the user turns the hydration and weight reminders on in Settings; after a restart the dashboard
	// sets the daily alarm; when it goes off the reminder is posted, and its tap opens the app.
	[Fact]
	public void DailyReminderAlarmPostsTheNotificationThatOpensTheApp()
	{
		AppDriver.SignInAsNewUser();
		HostShell.Settle();
		foreach (var command in new[] { "tap profileButton", "tap settingsButton", "check dailyNotificationSwitch on", "check dailyWeightNotificationSwitch on", "menu saveButton" })
			HostShell.Execute(command);
		Assert.Single(Host.Alarms);

		// A restart: the alarms are gone, and so is the alarm manager the old process kept (a static).
		Host.Reset();
		MainScreenActivity.alarmManager = null;
		Host.StartMain();
		AppDriver.WaitFor<MainScreenActivity>();
		var alarm = Assert.Single(Host.Alarms);
		Assert.Equal((AlarmType.Rtc, AlarmManager.IntervalDay), (alarm.Type, alarm.IntervalMillis));

		HostShell.Execute("alarm 0");
		var (id, reminder) = Assert.Single(Host.Notifications);
		Assert.Equal(("Notification", "Don't forget to track your weight!"), (reminder.ContentTitle, reminder.ContentText));
		Assert.Equal("false", UserDefaultsHelper.GetIsFirstNotification());

		// The tap starts MainActivity, which logs the stored user in and opens a dashboard.
		var dashboard = Host.Current;
		HostShell.Execute("notification " + id);
		Assert.True(Host.WaitFor(() => Host.Current is MainScreenActivity && Host.Current != dashboard, AppDriver.Timeout), Host.Describe());
		Assert.Empty(Host.Notifications);
		HostShell.Settle();
		AppDriver.AssertNoCrashes();
	}
}
