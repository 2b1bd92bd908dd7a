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
	/// its address, as the device manager does) and alone in range, signed in through LoginActivity.</summary>
	internal static (string Email, string Password, int UserId) SignInWithDevices(params SimulatedDevice[] devices)
	{
		AppDriver.FreshDevice();
		DalveTia.BluetoothHelper.ReleaseBluetoothManager();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(); // drops the links to the last test's devices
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

	/// <summary>A band of its own: the server keeps a device with the user who registered it first.</summary>
	internal static SimulatedBand Band(byte n) => new SimulatedBand(address: "C4:BE:84:20:14:" + n, systemId: new byte[] { n, 0x14, 0x20, 0x00, 0x00, 0x84, 0xBE, 0xC4 });

	internal static LoginReturn ServerUser((string Email, string Password, int UserId) user)
		=> ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2));

	static bool Visible(int id) => Host.RunOnUi(() => Host.Current.FindViewById(id).Visibility == Android.Views.ViewStates.Visible);

	// J18: Devices -> add band (found, confirmed, registered, clock and units written to it) -> add scale
	// (registered, profile written) -> remove band (unregistered on the server and locally).
	[Fact]
	public void DeviceManagerAddsBandAndScaleAndRemovesBand()
	{
		var user = SignInWithDevices();
		var band = Band(18);
		var scale = new SimulatedScale(address: "D0:39:72:B7:5A:18");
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
		AppDriver.WaitForDialog();
		HostShell.Execute("back");
		HostShell.Execute("dialog No");
		Assert.True(Host.RunOnUi(() => Host.Current.FindViewById(Id.removeScaleButton).Enabled));

		HostShell.Execute("tap removeBandButton");
		Assert.Equal("Do you want to remove Band?", AppDriver.WaitForDialog());
		HostShell.Execute("dialog Yes");
		Assert.True(Host.WaitFor(() => Visible(Id.addBandButton), AppDriver.Timeout), Host.Describe());
		Assert.DoesNotContain(ServerUser(user).User.Devices, d => d.DeviceTypeId == 1);
		Assert.Empty(DatabaseHelper.GetPedometerDevices());
		AppDriver.AssertNoCrashes();
	}
}
