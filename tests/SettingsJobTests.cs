using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Widget;
using DalveTia;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class SettingsJobTests
{
	static void OpenSettings()
	{
		Assert.True(Host.WaitFor(() => Host.Current.Window.DecorView.FindViewById(Resource.Id.textViewLifeTrackerListLabel) != null, AppDriver.Timeout));
		HostShell.Execute("tap left_drawer[4]");
		AppDriver.WaitFor<SettingsActivity>();
		Assert.True(Host.WaitFor(() => AndroidHUD.AndHUD.Shared.Status == null, AppDriver.Timeout), Host.Describe());
	}

	/// <summary>Runs a shell command and waits for the toast, which the shell's screen shows (and takes) if it came at once.</summary>
	internal static void ExecuteUntilToast(string command, string toast)
	{
		var screen = HostShell.Execute(command);
		Assert.True(screen.Contains("toast: " + toast) || Host.WaitFor(() => Toast.TakeShown().Contains(toast), AppDriver.Timeout), screen);
	}

	static void Save() => ExecuteUntilToast("menu saveButton", "Notification settings successfully saved");

	// J19: the settings load from the server; hydration and weight reminders on, imperial -> Save: the server
	// keeps them, the daily alarm is set and the scale gets the imperial unit; both reminders off -> the alarm goes.
	[Fact]
	public void ReminderAndUnitSettingsAreSavedAndApplied()
	{
		var scale = new SimulatedScale(address: "D0:39:72:B7:5A:19");
		var user = DeviceJobTests.SignInWithDevices(scale);
		OpenSettings();
		foreach (var line in new[] { "check dailyNotificationSwitch on", "check dailyWeightNotificationSwitch on", "check coachingNotificationSwitch on", "tap imperialRadioButton" })
			HostShell.Execute(line);
		Save();

		var sid = DeviceJobTests.ServerUser(user).Session.SessionId;
		var saved = ServiceHandler.Instance.GetNotificationsSetting(sid);
		Assert.Equal((true, true, true, (int)DBEnums.MeasurementUnit.Imperial), (saved.IsHydration, saved.IsWeight, saved.IsCoaching, saved.UnitSystemType));
		Assert.Equal("Imperial", UserDefaultsHelper.GetMeasurementUnit());
		Assert.True(Host.WaitFor(() => scale.Profile != null, AppDriver.Timeout));
		Assert.Equal(0x02, scale.Profile[14]);
		var alarm = Assert.Single(Host.Alarms, a => a.IntervalMillis == AlarmManager.IntervalDay);
		Assert.Equal(((int)GlobalStrings.NotificationOption.Both).ToString(), UserDefaultsHelper.GetNotificationOption());

		HostShell.Execute("check dailyNotificationSwitch off");
		HostShell.Execute("check dailyWeightNotificationSwitch off");
		Save();
		Assert.DoesNotContain(alarm, Host.Alarms);
		Assert.False(ServiceHandler.Instance.GetNotificationsSetting(sid).IsWeight);
		AppDriver.AssertNoCrashes();
	}

	// J20: Settings -> Reset scale -> OK clears the profile the scale holds (written by a save, whose link the app
	// closes 1.5 s after the write); Reset time -> OK writes the clock and units to the band.
	[Fact]
	public void ResetScaleAndBandClock()
	{
		var band = DeviceJobTests.Band(20);
		var scale = new SimulatedScale(address: "D0:39:72:B7:5A:20");
		DeviceJobTests.SignInWithDevices(band, scale);
		OpenSettings();
		Save();
		Assert.True(Host.WaitFor(() => scale.Profile != null, AppDriver.Timeout));
		HostShell.Execute("wait 2000");
		HostShell.Execute("tap replaceBandButton");
		Assert.Equal("Are you sure you want to reset your scale?", AppDriver.WaitForDialog());
		HostShell.Execute("dialog OK");
		Assert.True(Host.WaitFor(() => Host.RunOnUi(() => Host.Dialogs.OfType<AlertDialog>().Any(d => d.Message == "Reset scale was successful!")), AppDriver.Timeout), Host.Describe());
		Assert.Null(scale.Profile);
		HostShell.Execute("dialog OK");

		var before = band.Settings;
		HostShell.Execute("tap resetTimeButton");
		Assert.Equal("Are you sure you want to reset time on band?", AppDriver.WaitForDialog());
		ExecuteUntilToast("dialog OK", "Time successufully reset!");
		Assert.True(Host.WaitFor(() => band.Settings != before, AppDriver.Timeout));
		Assert.NotNull(band.UnitSettings);
		AppDriver.AssertNoCrashes();
	}
}
