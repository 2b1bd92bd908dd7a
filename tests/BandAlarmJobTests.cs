/*
 * Sets the wake-up alarm and activity reminder on the LifeTracker screen through HostShell
 * commands, for a signed-in user with one simulated band. It then checks that the settings reached
 * the service, the local LifeTracker rows and the band's settings frame. DeviceJobTests supplies
 * the band and the sign-in, and SettingsJobTests supplies the wait for the sync's toast.
 */
using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Widget;
using DalveTia;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class BandAlarmJobTests
{
	// J12: the LifeTracker card opens the alarm screen; wake-up at 6:30 on Monday and Friday with a 30-minute
	// intelligent wake-up, activity reminder every day 9-17 each 40 minutes; Sync writes them to the band,
	// then to the server and the local rows.
	[Fact]
	public void BandAlarmsAreWrittenToTheBandTheServerAndTheDatabase()
	{
		var band = DeviceJobTests.Band(12);
		var user = DeviceJobTests.SignInWithDevices(band);
		// Polls the current window until the LifeTracker label exists, since the tap below looks
		// that view up by name.
		Assert.True(Host.WaitFor(() => Host.Current.Window.DecorView.FindViewById(Id.textViewLifeTrackerListLabel) != null, AppDriver.Timeout));
		HostShell.Execute("tap textViewLifeTrackerListLabel");
		AppDriver.WaitFor<LifeTrackerActivity>();
		Host.WaitIdle(AppDriver.Timeout);
		foreach (var line in new[] { "check swWakeUpAlarm on", "check swEveryDayWakeUpAlarm off", "check swMondayWakeUpAlarm on", "check swFridayWakeUpAlarm on",
			"seek tpWakeUpAlarm 06:30", "check swEnableIntelligentWakeUp on", "seek npIntelligentWakeUpAlarm 2",
			"check swActivityReminder on", "check swEveryDayActivityReminder on", "seek npActivityInterval 1",
			"tap rlFrom", "seek npFrom 9", "tap rlTo", "seek npTo 17" })
			HostShell.Execute(line);
		SettingsJobTests.ExecuteUntilToast("menu MenuItemSync", "Settings successfully saved");

		// A separate login reads back what the sync stored. Single fails unless the user has
		// exactly one device.
		var session = ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2));
		var saved = ServiceHandler.Instance.GetAlarmSetting(session.Session.SessionId, session.User.Devices.Single().DeviceId.ToString());
		Assert.Equal("6:30 17, 30, 9-17 127 40", $"{saved.AlarmHour}:{saved.AlarmMinute} {saved.AlarmDays}, {saved.IntelligentAwake}, "
			+ $"{saved.ActiveAlarmStartHour}-{saved.ActiveAlarmEndHour} {saved.ActiveAlarmDays} {saved.ActiveAlarmInterval}");
		Assert.True(saved.IntelligentAwakeSwitchOn);
		var local = DatabaseHelper.GetCurrentLifeTracker();
		Assert.Equal("6:30 17", $"{local.AlarmHour}:{local.AlarmMinute} {local.AlarmDays}");
		Assert.True(DatabaseHelper.GetCurrentLifeTrackerSettings().WakeUpFridaySwitchOn);
		// Bytes 10 to 17 of the band's settings hold the service's eight values in this order:
		// days, hour, minute, intelligent wake-up, reminder days, start hour, end hour, interval.
		Assert.Equal(new byte[] { 17, 6, 30, 30, 127, 9, 17, 40 }, band.Settings.Skip(10).Take(8));
		AppDriver.AssertNoCrashes();
	}
}
