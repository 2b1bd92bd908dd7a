using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using DalveTia;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class TrackingJobTests
{
	static readonly Random random = new Random();

	static byte[] Bytes(int n)
	{
		var b = new byte[n];
		random.NextBytes(b);
		return b;
	}

	static string Screen(string command)
	{
		HostShell.Execute("wait 300");
		return HostShell.Execute(command);
	}

	/// <summary>A new user signed in whose account then got these devices; the app is restarted and logs in again.</summary>
	static void SignInWithDevices(params (DBEnums.DeviceType Type, string Code)[] devices)
	{
		AppDriver.SignInAsNewUser();
		foreach (var d in devices)
			Assert.True(ServiceHandler.Instance.RegisterDevice(GlobalBundle.session.SessionId, new Device { DeviceTypeId = (int)d.Type, DeviceCode = d.Code, IsActive = true }));
		Host.Reset();
		GlobalBundle.session = null;
		Host.StartMain();
		AppDriver.WaitFor<MainScreenActivity>();
	}

	static SimulatedScale Scale() => new SimulatedScale(address: "D0:39:" + BitConverter.ToString(Bytes(4)).Replace('-', ':'));

	static (SimulatedBand Band, string Code) Band()
	{
		var band = new SimulatedBand(address: "C4:BE:" + BitConverter.ToString(Bytes(4)).Replace('-', ':'), systemId: Bytes(8)) { WornSince = DateTime.Now.AddHours(-3) };
		return (band, Pivotal.Core.BluetoothHelper.ByteArrayToStringAndroid(band.SystemId));
	}

	/// <summary>Today's measurements the service holds for the signed-in user.</summary>
	static List<Measurement> OnServer() => ServiceHandler.Instance.GetMeasurementsLastSynceDateFromDate(GlobalBundle.session.SessionId,
		new List<SyncDate> { new SyncDate(DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER), "2000-01-01 00:00:00") });

	static decimal[] OnServer(DBEnums.MeasurementType type) =>
		OnServer().Where(m => m.MeasurementTypeId == (short)type).Select(m => Math.Round(m.ValueMetric.Value, 2)).ToArray();

	// J9: dragging the weight ruler on today stores the weight, in kg, and sends it for the user's scale.
	[Fact]
	public void DraggingTheWeightRulerLogsAndSendsTheWeight()
	{
		SignInWithDevices((DBEnums.DeviceType.Scale, Scale().Address));
		var screen = Screen("seek WeightHorizontalScrollView 377");
		Assert.Contains("#weightListNumber \"150 lbs\"", screen);
		Assert.Contains("#weightNumber \"150.0\"", screen);
		Assert.Equal(68.04m, Math.Round(DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value, 2));
		Assert.True(Host.WaitFor(() => OnServer(DBEnums.MeasurementType.Weight).Length > 0, AppDriver.Timeout));
		Assert.Equal(new[] { 68.04m }, OnServer(DBEnums.MeasurementType.Weight));
		AppDriver.AssertNoCrashes();
	}

	// J10: the scale card's sync weighs the user on the scale, stores weight and fat, writes the profile to
	// the scale and sends the measurements. Yesterday's weight stays.
	[Fact]
	public void ScaleSyncStoresAndSendsTheWeighIn()
	{
		var scale = Scale();
		scale.StandingWeight = 70.4f;
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(scale);
		SignInWithDevices((DBEnums.DeviceType.Scale, scale.Address));
		var yesterday = DateTime.Now.AddDays(-1);
		MeasurementsHelper.InsertWeightWithSubtype(72m, MeasurementsHelper.GetStartTime(yesterday), MeasurementsHelper.GetEndTime(yesterday));
		Screen("tap buttonSynWeightScale");
		Assert.True(Host.WaitFor(() => OnServer(DBEnums.MeasurementType.Fat).Length > 0, AppDriver.Timeout));
		Assert.Contains("#weightNumber \"155.2\"", Screen("screen"));
		Assert.Equal(70.4m, Math.Round(DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value, 2));
		Assert.Equal(70.4m, Math.Round(GlobalBundle.localUser.WeightMetric.Value, 2));
		Assert.Equal(new[] { 70.4m }, OnServer(DBEnums.MeasurementType.Weight));
		Assert.Equal(GlobalBundle.localUser.UserId, scale.Profile[5] << 8 | scale.Profile[6]);
		Assert.Equal(new[] { 72m }, DatabaseHelper.GetMeasurementsFromStartDate(yesterday.Date)
			.Where(m => m.MeasurementTypeId == (byte)DBEnums.MeasurementType.Weight && m.MeasurementEnd.Date == yesterday.Date).Select(m => m.Value));
		AppDriver.AssertNoCrashes();
	}

	// J11: the band card's sync downloads the band's epochs, sends steps, sleep and calories, and the cards show them.
	[Fact]
	public void BandSyncSendsAndShowsTheBandData()
	{
		var band = Band();
		band.Band.WornSince = DateTime.Now.AddHours(-17);
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(band.Band);
		SignInWithDevices((DBEnums.DeviceType.Band, band.Code));
		Screen("tap imageButtonSyndBand");
		Assert.True(Host.WaitFor(() => UserDefaultsHelper.GetServiceSyncDate() != "", AppDriver.Timeout));
		var screen = Screen("wait 500");
		var steps = OnServer(DBEnums.MeasurementType.Steps).Sum();
		Assert.True(steps > 0);
		// Worn since before the day began: of the day's epochs, only those of the night (23:00 to 07:00) are sleep.
		var sleep = OnServer().Where(m => m.MeasurementTypeId == (short)DBEnums.MeasurementType.Sleep).ToList();
		Assert.NotEmpty(sleep);
		Assert.All(sleep, m => Assert.True(DateTime.Parse(m.MeasurementStart).Hour is >= 23 or < 7, m.MeasurementStart));
		Assert.Contains($"#textViewStepsListNumber \"{steps:0}\"", screen);
		Assert.Contains($"#caloriesListNumber \"{OnServer(DBEnums.MeasurementType.Calories).Sum():0} Cal\"", screen);
		AppDriver.AssertNoCrashes();
	}

	// J10, J11: without a scale or a band the sync offers the device manager.
	[Fact]
	public void SyncWithoutADeviceOffersTheDeviceManager()
	{
		AppDriver.SignInAsNewUser();
		Assert.Contains("No band paired.", Screen("tap imageButtonSyndBand"));
		Screen("tap connectNewDeviceTextviewLink");
		AppDriver.WaitFor<DalveTia.Activities.DeviceManagerActivity>();
		Screen("back");
		Screen("tap buttonSynWeightScale");
		Screen("tap txtUpdate");
		AppDriver.WaitFor<DalveTia.Activities.DeviceManagerActivity>();
		AppDriver.AssertNoCrashes();
	}

	// J11, B8: with Bluetooth off the band sync asks to turn it on; after the fourth failed sync in a row the
	// app turns Bluetooth off and its state receivers turn it back on.
	[Fact]
	public void BandSyncTurnsBluetoothOnAndRestartsItAfterFailures()
	{
		SignInWithDevices((DBEnums.DeviceType.Band, Band().Code));
		BluetoothAdapter.DefaultAdapter.Disable();
		Assert.Contains("An app wants to turn on Bluetooth.", Screen("tap imageButtonSyndBand"));
		Screen("dialog Allow");
		Assert.True(Host.WaitFor(() => BluetoothAdapter.DefaultAdapter.IsEnabled, AppDriver.Timeout));

		UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT);
		Screen("tap imageButtonSyndBand");
		Assert.True(Host.WaitFor(() => !BluetoothAdapter.DefaultAdapter.IsEnabled, TimeSpan.FromSeconds(60)));
		Assert.True(Host.WaitFor(() => BluetoothAdapter.DefaultAdapter.IsEnabled, AppDriver.Timeout));
		AppDriver.AssertNoCrashes();
	}

	// B6: a band sync whose upload the service refuses leaves the auto-sync date set; the next start of the
	// dashboard sends the measurements waiting in the local database.
	[Fact]
	public void UploadThatFailedIsSentOnTheNextStart()
	{
		var band = Band();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(band.Band);
		SignInWithDevices((DBEnums.DeviceType.Band, band.Code));
		Screen("seek HydrationHorizontalScrollView 380");
		GlobalBundle.session = new Session { SessionId = "expired", UserId = GlobalBundle.session.UserId };
		Screen("tap imageButtonSyndBand");
		Assert.True(Host.WaitFor(() => UserDefaultsHelper.GetAutoServiceSyncDate() != "", AppDriver.Timeout));
		Screen("wait 1000");
		Assert.NotEqual("", UserDefaultsHelper.GetAutoServiceSyncDate());

		Host.Reset();
		GlobalBundle.session = null;
		Host.StartMain();
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.True(Host.WaitFor(() => UserDefaultsHelper.GetAutoServiceSyncDate() == "", AppDriver.Timeout));
		Assert.Equal(new[] { 355m }, OnServer(DBEnums.MeasurementType.Hydration));
		AppDriver.Settle();

		// Logged out and in again: the uploaded water comes down as the row the phone has, not a second one.
		var me = DatabaseHelper.GetCurrentUser();
		Host.Reset();
		UserDefaultsHelper.SetUserEmail(string.Empty);
		AppDriver.LogIn(me.Email, me.Password);
		AppDriver.WaitFor<MainScreenActivity>();
		AppDriver.Settle();
		Assert.Equal(new[] { 355m }, DatabaseHelper.GetDailyHydration(DateTime.Today).Select(m => m.Value));
		AppDriver.AssertNoCrashes();
	}
}
