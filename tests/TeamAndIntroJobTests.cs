using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Widget;
using DalveTia;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class TeamAndIntroJobTests
{
	// U7: the intro the system starts pages through with Next (Back turns one back), and its last page's
	// Done button opens the sign-up's first screen.
	[Fact]
	public void IntroPagesThroughAndEndsInSignUp()
	{
		SignIn();
		HostShell.Execute("start AboutObbeTecActivity");
		for (int i = 0; i < 6; i++)
			HostShell.Execute("tap buttonNext");
		Assert.Contains("page=5/7", HostShell.Execute("tap buttonBack"));
		var last = HostShell.Execute("tap buttonNext");
		Assert.Contains("page=6/7", last);
		Assert.DoesNotContain("#buttonNext", last);
		HostShell.Execute("tap buttonDone");
		AppDriver.WaitFor<DalveTia.Activities.CreateAccountActivity>();
		AppDriver.AssertNoCrashes();
	}

	// U8: the older band pairing scans, finds the simulated band, and once the user confirms it ("Yes") sets
	// the band's clock and settings and goes on to the profile screen with the band as the new user's device.
	[Fact]
	public void OlderBandPairingFindsTheBandAndGoesOnToTheProfile()
	{
		SignIn();
		var band = new SimulatedBand();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(band);
		HostShell.Execute("start PeripheralsActivity");
		Assert.Equal("Band Verification", Host.RunOnUi(() => (Host.Dialogs.Last() as AlertDialog)?.Title));
		HostShell.Execute("dialog Yes");
		var profile = AppDriver.WaitFor<CreateProfileActivity>();
		Assert.Equal(band.Address, profile.Intent.GetStringExtra("_address"));
		var device = Assert.Single(GlobalBundle.newUser.Devices);
		Assert.Equal((int)DBEnums.DeviceType.Band, device.DeviceTypeId);
		Assert.False(string.IsNullOrEmpty(device.DeviceCode));
		Assert.NotNull(band.Settings);
		AppDriver.AssertNoCrashes();
	}

	/// <summary>A registered user signed in, the dashboard settled (its first render done) before the system
	/// starts another screen.</summary>
	static (string Email, string Password, int UserId) SignIn()
	{
		var user = AppDriver.SignInAsNewUser();
		HostShell.Settle();
		return user;
	}
}
