/*
 * Unit tests of the Bluetooth helper's pure functions, outside the Android host collection: device
 * type by advertised name, the epoch request frame, band date decoding, the 20-minute epoch window
 * and the epoch count.
 */
using System;
using Pivotal.Core;
using Xunit;

public class PivotalCoreTests
{
	[Theory]
	[InlineData("PL Smart Scale 01", BluetoothConstant.DeviceType.SCALE)]
	[InlineData("LifeTracker1-AB", BluetoothConstant.DeviceType.BAND)]
	[InlineData("Pivotal Tracker 1", BluetoothConstant.DeviceType.BAND)]
	[InlineData("ObbeTecBand", BluetoothConstant.DeviceType.BAND)]
	[InlineData("Headset", BluetoothConstant.DeviceType.INVALID)]
	public void DeviceTypeIsToldByName(string name, BluetoothConstant.DeviceType expected)
	{
		Assert.Equal(expected, BluetoothHelper.GetDeviceType(name));
	}

	[Fact]
	public void EpochRequestCarriesHourAndChecksum()
	{
		byte[] request = BluetoothHelper.RequestBLE20MinData(5);
		Assert.Equal(20, request.Length);
		Assert.Equal(new byte[] { 0xAA, 0xA1, 5 }, request[..3]);
		// The last byte is the first three summed modulo 256: 170 + 161 + 5 = 336, which wraps to
		// 80.
		Assert.Equal((byte)((0xAA + 0xA1 + 5) % 256), request[19]);
	}

	[Fact]
	public void BandDateIsLittleEndianSecondsSince2000LessOneMinute()
	{
		// 86400 s = 0x00015180: one day after 2000-01-01.
		DateTime date = BluetoothHelper.GetDateFromBand(0x80, 0x51, 0x01, 0x00);
		Assert.Equal(new DateTime(2000, 1, 1, 23, 59, 0), date);
	}

	/// <summary>
	/// Windows start at minutes 59, 19 and 39 and run 20 minutes to second 59; minute 59 itself
	/// opens the next window, 10:59 to 11:18:59.
	/// </summary>
	[Theory]
	[InlineData(5, 9, 59, 10, 18)]
	[InlineData(25, 10, 19, 10, 38)]
	[InlineData(45, 10, 39, 10, 58)]
	[InlineData(59, 10, 59, 11, 18)]
	public void EpochWindowHoldsTheTime(int minute, int startHour, int startMinute, int endHour, int endMinute)
	{
		var time = new DateTime(2026, 3, 4, 10, minute, 30);
		Assert.Equal(new DateTime(2026, 3, 4, startHour, startMinute, 0), BluetoothHelper.GetStartTime(time));
		Assert.Equal(new DateTime(2026, 3, 4, endHour, endMinute, 59), BluetoothHelper.GetEndTime(time));
	}

	[Fact]
	public void EpochCountHasMarginAndBounds()
	{
		// 216 epochs of 20 minutes span 72 hours, the count for 30 days back; 72 epochs span 24
		// hours, the count for a future time.
		Assert.Equal(7, BluetoothHelper.GetNumberOfEpochs(DateTime.Now.AddMinutes(-65)));
		Assert.Equal(216, BluetoothHelper.GetNumberOfEpochs(DateTime.Now.AddDays(-30)));
		Assert.Equal(72, BluetoothHelper.GetNumberOfEpochs(DateTime.Now.AddDays(1)));
	}
}
