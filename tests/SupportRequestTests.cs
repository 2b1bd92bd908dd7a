/*
 * Walks a fresh device from the launcher through Login to the support request screen, with a
 * simulated band in Bluetooth range for the scan to find. Once the scan fills in the band's
 * address and code, the test picks a subject, types an email and a message, and sends. It then
 * checks the toast and the exact line the service wrote to ServerLog.
 */
using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Widget;
using DalveTia;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class SupportRequestTests
{
	// J5: Login -> Support request: the scan finds the simulated band's code, a subject is picked, the text
	// written, Done -> the request reaches the server (its log) and the screen closes.
	[Fact]
	public void SupportRequestWithTheScannedBandReachesTheServer()
	{
		AppDriver.FreshDevice();
		var band = new SimulatedBand();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(band);
		Host.StartMain();
		AppDriver.WaitFor<MainActivity>();
		AppDriver.Tap(Id.buttonLogin);
		AppDriver.WaitFor<LoginActivity>();
		AppDriver.Tap(Id.loginSupportRequestButton);
		AppDriver.WaitFor<SupportRequestActivity>();

		AppDriver.Tap(Id.scanForDeviceCodeSupportReq);
		// The filled-in address shows that the scan has finished, so the device code read next is
		// the one that scan produced.
		Assert.True(Host.WaitFor(() => Host.Current.FindViewById<EditText>(Id.supoortBluetoothAddress).Text == band.Address, AppDriver.Timeout), Host.Describe());
		string code = Host.RunOnUi(() => Host.Current.FindViewById<EditText>(Id.supoortDeviceCode).Text);
		Assert.False(string.IsNullOrEmpty(code));
		Host.RunOnUi(() => Host.Current.FindViewById<Spinner>(Id.supoortSubject).SetSelection(3));
		AppDriver.Type(Id.supoortEmail, "anna@test.example.com");
		AppDriver.Type(Id.supoortMessage, "I forgot the email I registered with.");
		AppDriver.Menu(Id.actionbar_done);

		AppDriver.WaitFor<LoginActivity>();
		Assert.Contains("Your request has been sent!", Toast.TakeShown());
		// The expected line combines the scanned code, the band's address and the typed text, so
		// it only matches if each field reached the server.
		Assert.Contains("Support request 5 from anna@test.example.com, device " + code + ", bluetooth " + band.Address + ": I forgot the email I registered with.", ServerLog.Lines);
		AppDriver.AssertNoCrashes();
	}
}
