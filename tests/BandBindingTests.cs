using System;
using System.Collections.Generic;
using System.Threading;
using Android.Bluetooth;
using Com.Obbetec.Android.Ble;
using Xunit;

// DalveTia's way of finding a band (ReplaceBandActivity, SupportRequestActivity, SyncBandHelper): the binding
// reaches the Java library through JNIEnv, the library reaches the simulated band over Android.Bluetooth,
// and calls the app's callback back.
[Collection("Android host")]
public class BandBindingTests
{
	class Callback : Java.Lang.Object, IPivotalTrackerIdentifierCallback
	{
		public readonly List<(string Address, byte[] SystemId)> Found = new List<(string, byte[])>();

		public void NotifyIdentifierFound(string p0, byte[] p1)
		{
			lock (Found)
				Found.Add((p0, p1));
		}
	}

	static PivotalTrackerIdentifier Scan(Callback callback, bool autoDisconnect)
	{
		AppHost.Start();
		BluetoothAdapter.DefaultAdapter.Enable();
		// The wait gives up after one second without failing, and its result is not checked.
		SpinWait.SpinUntil(() => BluetoothAdapter.DefaultAdapter.IsEnabled, 1000);
		var identifier = new PivotalTrackerIdentifier(new Android.App.Activity(), callback, null);
		Assert.True(identifier.Initialize());
		identifier.SetAutoDisconnect(autoDisconnect);
		identifier.StartScanning();
		return identifier;
	}

	[Fact]
	public void FoundBandReportsItsAddressAndSystemId()
	{
		var band = new SimulatedBand();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(band);
		var callback = new Callback();
		var identifier = Scan(callback, false);
		Assert.True(SpinWait.SpinUntil(() => callback.Found.Count > 0, 10000));
		Assert.Equal(band.Address, callback.Found[0].Address);
		Assert.Equal(band.SystemId, callback.Found[0].SystemId);
		Assert.Equal(band.Address, identifier.DeviceAddress);
		identifier.Close();
		Assert.Null(identifier.DeviceAddress);
	}

	[Fact]
	public void WithoutABandNothingIsReported()
	{
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(new SimulatedScale());
		var callback = new Callback();
		var identifier = Scan(callback, true);
		// With nothing to be reported there is no event to wait for, so the scan gets a fixed 1.5
		// seconds before it is stopped.
		Thread.Sleep(1500);
		identifier.StopScanning();
		Assert.Empty(callback.Found);
		Assert.Null(identifier.DeviceAddress);
	}
}
