using System;
using System.Collections.Generic;
using Com.Obbetec.Android.Ble;
using ComObbetecAndroidBle;
using Xunit;

// 005's way of finding a band (ReplaceBandActivity, SupportRequestActivity, SyncBandHelper): the binding
// reaches the Java library through JNIEnv, and the library calls the app's callback back.
public class BandBindingTests
{
	static readonly IBandRadio NoBand;

	static BandBindingTests()
	{
		NoBand = BandRadio.Current;
	}

	class Callback : Java.Lang.Object, IPivotalTrackerIdentifierCallback
	{
		public readonly List<(string Address, byte[] SystemId)> Found = new List<(string, byte[])>();

		public void NotifyIdentifierFound(string p0, byte[] p1) => Found.Add((p0, p1));
	}

	class Band : IBandRadio
	{
		public byte[] SystemId;
		public bool Connected;

		public void StartScan(Action<string> found) => found("C4:BE:84:00:00:01");
		public void StopScan() { }
		public bool Connect(string address) => Connected = true;
		public void Disconnect(string address) => Connected = false;
		public byte[] Read(string address, string service, string characteristic) =>
			characteristic == "00002a23-0000-1000-8000-00805f9b34fb" ? SystemId : null;
		public byte[] Read(string address, Android.Bluetooth.BluetoothGattCharacteristic characteristic) => null;
	}

	static Callback Scan(IBandRadio radio, bool autoDisconnect, out PivotalTrackerIdentifier identifier)
	{
		BandRadio.Current = radio;
		var callback = new Callback();
		identifier = new PivotalTrackerIdentifier(new Android.App.Activity(), callback, null);
		Assert.True(identifier.Initialize());
		identifier.SetAutoDisconnect(autoDisconnect);
		identifier.StartScanning();
		return callback;
	}

	[Fact]
	public void FoundBandReportsItsAddressAndSystemIdAndStaysConnected()
	{
		var band = new Band { SystemId = new byte[] { 0x12, 0x34, 0xAB } };
		var callback = Scan(band, false, out var identifier);
		Assert.Equal(new[] { ("C4:BE:84:00:00:01", new byte[] { 0x12, 0x34, 0xAB }) }, callback.Found);
		Assert.Equal("C4:BE:84:00:00:01", identifier.DeviceAddress);
		Assert.Equal(new byte[] { 0x12, 0x34, 0xAB }, identifier.GetSystemId());
		identifier.Close();
		Assert.False(band.Connected);
	}

	[Fact]
	public void UnreadableBandIsReportedAsNullsAndDisconnected()
	{
		var band = new Band();
		var callback = Scan(band, true, out var identifier);
		Assert.Equal(new[] { ((string)null, (byte[])null) }, callback.Found);
		Assert.False(band.Connected);
		Assert.Equal(0, identifier.ConnectionState);
	}

	[Fact]
	public void WithoutABandNothingIsReported()
	{
		BandRadio.Current = NoBand;
		var callback = new Callback();
		var identifier = new PivotalTrackerIdentifier(new Android.App.Activity(), callback);
		Assert.True(identifier.Initialize());
		identifier.StartScanning();
		identifier.StopScanning();
		Assert.Empty(callback.Found);
		Assert.Null(identifier.DeviceAddress);
	}
}
