/*
 * Tests BandBluetoothManager over DroidDeviceBluetooth against a simulated band and scale:
 * syncing, writing settings, reading the scale and losing Bluetooth mid-sync. xUnit builds a new
 * instance per test, so every test gets a fresh band, scale and manager. Each starts with the
 * adapter on, both devices in range and the manager pointed at the band's system id. Run gathers
 * the manager's callbacks and returns once a final status arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using GalriVel;
using Pivotal.Core;
using Pivotal.Core.Droid;
using Xunit;
using static Pivotal.Core.BluetoothConstant;

// BandBluetoothManager over DroidDeviceBluetooth, as DalveTia's BluetoothHelper.GlobalBandBluetoothManager builds it,
// against the simulated band and scale of the Android stand-in.
[Collection("Android host")]
public class BluetoothTests
{
	private readonly BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
	private readonly SimulatedBand band = new SimulatedBand();
	private readonly SimulatedScale scale = new SimulatedScale();
	private readonly BandBluetoothManager manager;

	public BluetoothTests()
	{
		AppHost.Start();
		manager = new BandBluetoothManager(new DroidDeviceBluetooth());
		adapter.Enable();
		SpinWait.SpinUntil(() => adapter.IsEnabled, 1000);
		adapter.SetDevicesInRange(band, scale);
		manager.DeviceId = BluetoothHelper.ByteArrayToStringAndroid(band.SystemId);
	}

	private static List<BluetoothResponse> Run(Action<Action<BluetoothResponse>> start, Action<BluetoothResponse> each = null)
	{
		var responses = new List<BluetoothResponse>();
		var done = new ManualResetEventSlim();
		start(response => {
			lock (responses) {
				responses.Add(response);
			}
			each?.Invoke(response);
			// STATE_CHANGE and VALUE_CHANGE are progress reports. Any other status ends the wait,
			// and if none comes the test fails after 15 seconds.
			if (response.StatusCode != BluetoothStatus.STATE_CHANGE && response.StatusCode != BluetoothStatus.VALUE_CHANGE) {
				done.Set();
			}
		});
		Assert.True(done.Wait(TimeSpan.FromSeconds(15)), "no result");
		return responses;
	}

	private static byte[] Frame(params byte[] head)
	{
		var frame = new byte[20];
		head.CopyTo(frame, 0);
		// The last byte is the sum of the first 19 bytes modulo 256. For the units frame, 0xAA +
		// 0xD1 + 0x00 + 0x01 = 380, which gives 124.
		frame[19] = (byte)(frame.Take(19).Sum(b => b) % 256);
		return frame;
	}

	[Fact]
	public void SyncFindsTheBandAndDownloadsItsEpochsNewestFirst()
	{
		band.WornSince = DateTime.Now.AddMinutes(-50);
		BluetoothResponse result = Run(r => manager.SyncData(r, DateTime.Now.AddMinutes(-65))).Last();

		Assert.Equal(BluetoothStatus.SUCCESS, result.StatusCode);
		IList<MeasurementRecord> records = result.MeasurementData;
		DateTime newest = BluetoothHelper.GetStartTime(DateTime.Now);
		// Counts every 20-minute slot from WornSince's slot to the newest, both included. For
		// example, slots at 9:40 and 10:40 give 60 / 20 + 1 = 4 records.
		int worn = (int)(newest - BluetoothHelper.GetStartTime(band.WornSince)).TotalMinutes / 20 + 1;
		Assert.Equal(Enumerable.Range(0, worn).Select(i => newest.AddMinutes(-20 * i)), records.Select(r => r.start));
		Assert.Equal(newest.AddMinutes(19).AddSeconds(59), records[0].end);
		Assert.True(records.Last().isEnd);
		Assert.Equal(band.Battery, records[0].battery);
	}

	[Fact]
	public void SettingsReachTheBandUnitsFirst()
	{
		DateTime later = DateTime.Now.AddHours(3);
		byte[] units = Frame(0xAA, 0xD1, 0x00, 0x01);
		byte[] settings = Frame(0xAA, 0x00, (byte)(later.Year - 2000), (byte)later.Month, (byte)later.Day, (byte)later.Hour, (byte)later.Minute, 180, 80, 75);

		BluetoothResponse result = Run(r => manager.SetSettingOnDevice(settings, units, r, DeviceType.Pivotal)).Last();

		Assert.Equal(BluetoothStatus.SUCCESS, result.StatusCode);
		Assert.Equal(units, band.UnitSettings);
		Assert.Equal(settings, band.Settings);
		// The band's clock follows the frame's date bytes, three hours ahead, rather than the
		// host's clock.
		Assert.InRange(band.Clock, later.AddMinutes(-2), later.AddMinutes(1));
	}

	[Fact]
	public void ScaleReportsLiveWeightsThenTheReading()
	{
		scale.StandingWeight = 79.4f;
		manager.DeviceId = scale.Address;
		byte[] profile = CommonBusiness.GetDataToSetupScale(7, 180, true, 40, 60, 95, 8250, true);

		List<BluetoothResponse> responses = Run(r => manager.ReadValueFromDevice(r, BluetoothProgress.ReadWeight, profile));

		Assert.Equal(profile, scale.Profile);
		Assert.Equal(79.4f, responses.Last(r => r.StatusCode == BluetoothStatus.VALUE_CHANGE).Value, 2);
		BluetoothResponse result = responses.Last();
		Assert.Equal(BluetoothStatus.SUCCESS, result.StatusCode);
		MeasurementRecord reading = Assert.Single(result.MeasurementData);
		Assert.Equal(79.4f, reading.ScaleValue, 2);
		Assert.InRange(reading.fat, 5f, 40f);
		Assert.InRange(reading.end, DateTime.Now.AddMinutes(-1), DateTime.Now);
	}

	[Fact]
	public void BluetoothSwitchedOffDuringSyncFailsTheSync()
	{
		try {
			BluetoothResponse result = Run(r => manager.SyncData(r, DateTime.Now.AddHours(-2)), r => {
				if (r.StringMessage == "Reading measurement") {
					// Bluetooth is switched off from inside the progress callback once reading has
					// started, so the failure hits the sync mid-read.
					adapter.Disable();
				}
			}).Last();

			Assert.Equal(BluetoothStatus.FAILED, result.StatusCode);
			Assert.Equal("Read data failed", result.StringMessage);
		} finally {
			// The shared default adapter is re-enabled even when an assertion throws.
			adapter.Enable();
		}
	}
}
