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
public class ReplaceBandJobTests
{
	// U1: the system starts ReplaceBandActivity for a user whose band is lost; the scan (its button is hidden
	// on the screen, the click is the scan it holds) finds the simulated band through the band library,
	// "Yes" keeps it, Confirm replaces the band on the server (ReplaceMyBand), reloads the profile
	// (GetProfileData) and the old band's tracker settings are gone from the device.
	[Fact]
	public void ReplaceBandPutsTheScannedBandInPlaceOfTheOldOne()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		var session = ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2)).Session.SessionId;
		Assert.True(ServiceHandler.Instance.RegisterDevice(session, new Device { DeviceCode = "OLDBAND1", DeviceTypeId = 1, IsActive = true }));
		AppDriver.LogIn(user.Email, user.Password);
		AppDriver.WaitFor<MainScreenActivity>();
		AppDriver.Settle();
		DatabaseHelper.InsertOrUpdateLifeTracker(new DbLifeTracker { AlarmHour = 7 });
		var band = new SimulatedBand();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(band);

		HostShell.Execute("start ReplaceBandActivity");
		Assert.Equal(user.Email, Host.RunOnUi(() => Host.Current.FindViewById<EditText>(Id.editTxtEmail).Text));
		AppDriver.Tap(Id.buttonScanForBands);
		Assert.StartsWith("Please checking your new band", AppDriver.WaitForDialog());
		HostShell.Execute("dialog Yes");
		string code = Host.RunOnUi(() => Host.Current.FindViewById<EditText>(Id.editTxtDeviceCode).Text);
		Assert.False(string.IsNullOrEmpty(code));
		Assert.Equal(band.Address, Host.RunOnUi(() => Host.Current.FindViewById<EditText>(Id.editTxtBluetoothAddress).Text));

		HostShell.Execute("tap btnConfirmReplace");
		Assert.StartsWith("Your Band is replaced successful!", AppDriver.WaitForDialog());
		HostShell.Execute("dialog OK");
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.Equal(new[] { code }, ServiceHandler.Instance.GetUser(session).Devices.Where(d => d.DeviceTypeId == 1).Select(d => d.DeviceCode));
		Assert.Equal(new[] { code }, GlobalBundle.localUser.Devices.Where(d => d.DeviceTypeId == 1).Select(d => d.DeviceCode));
		Assert.Contains(DatabaseHelper.GetPedometerDevices(), d => d.DeviceCode == code);
		Assert.Equal(band.Address, UserDefaultsHelper.GetStringForKey(code));
		Assert.Null(DatabaseHelper.GetCurrentLifeTracker());
		AppDriver.AssertNoCrashes();
	}
}
