using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using DalveTia;
using DalveTia.Activities;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class DeviceJobTests
{
	/// <summary>A registered user whose devices are registered on the server (a band by its system id, a scale by
	/// its address, as the device manager does) and in range, signed in through LoginActivity.</summary>
	internal static (string Email, string Password, int UserId) SignInWithDevices(params SimulatedDevice[] devices)
	{
		AppDriver.FreshDevice();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(devices);
		var user = AppDriver.RegisterUser();
		var session = ServerUser(user).Session.SessionId;
		foreach (var device in devices)
			ServiceHandler.Instance.RegisterDevice(session, device is SimulatedBand band
				? new Device { DeviceId = 0, DeviceTypeId = 1, DeviceCode = Pivotal.Core.BluetoothHelper.ByteArrayToStringAndroid(band.SystemId) }
				: new Device { DeviceId = 0, DeviceTypeId = 2, DeviceCode = device.Address.ToUpper() });
		AppDriver.LogIn(user.Email, user.Password);
		AppDriver.WaitFor<MainScreenActivity>();
		return user;
	}

	internal static LoginReturn ServerUser((string Email, string Password, int UserId) user)
		=> ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2));

	static bool Visible(int id) => Host.RunOnUi(() => Host.Current.FindViewById(id).Visibility == Android.Views.ViewStates.Visible);

	// J18: Devices -> add band (found, confirmed, registered, clock and units written to it) -> add scale
	// (registered, profile written) -> remove band (unregistered on the server and locally).
	[Fact]
	public void DeviceManagerAddsBandAndScaleAndRemovesBand()
	{
		var user = AppDriver.SignInAsNewUser();
		var band = new SimulatedBand();
		var scale = new SimulatedScale();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(band, scale);
		HostShell.Execute("tap left_drawer[3]");
		AppDriver.WaitFor<DeviceManagerActivity>();

		var factorySettings = band.Settings;
		HostShell.Execute("tap addBandButton");
		Assert.Contains("bluetooth icon on your Band", AppDriver.WaitForDialog());
		HostShell.Execute("dialog Yes");
		Assert.True(Host.WaitFor(() => Visible(Id.removeBandButton), AppDriver.Timeout), Host.Describe());
		var bandCode = Assert.Single(DatabaseHelper.GetPedometerDevices()).DeviceCode;
		Assert.Contains(ServerUser(user).User.Devices, d => d.DeviceTypeId == 1 && d.DeviceCode == bandCode);
		Assert.NotNull(band.UnitSettings);
		Assert.NotSame(factorySettings, band.Settings);

		HostShell.Execute("tap addScaleButton");
		Assert.Contains("bluetooth icon on your scale", AppDriver.WaitForDialog());
		HostShell.Execute("dialog Yes");
		Assert.True(Host.WaitFor(() => Visible(Id.removeScaleButton) && scale.Profile != null, AppDriver.Timeout), Host.Describe());
		Assert.Contains(ServerUser(user).User.Devices, d => d.DeviceTypeId == 2);

		HostShell.Execute("tap removeBandButton");
		Assert.Equal("Do you want to remove Band?", AppDriver.WaitForDialog());
		HostShell.Execute("dialog Yes");
		Assert.True(Host.WaitFor(() => Visible(Id.addBandButton), AppDriver.Timeout), Host.Describe());
		Assert.DoesNotContain(ServerUser(user).User.Devices, d => d.DeviceTypeId == 1);
		Assert.Empty(DatabaseHelper.GetPedometerDevices());
		AppDriver.AssertNoCrashes();
	}
}
