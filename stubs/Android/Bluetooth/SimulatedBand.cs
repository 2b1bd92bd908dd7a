// Stands in for the wrist band ("LifeTracker"): it counts steps, calories and sleep in 20-minute epochs on its own
// clock and answers the app over GATT: system id read (0x180A/0x2A23), and on 0xFFF0/0xFFF1 the settings write
// (AA 00|01 time, height, weight, stride, alarms; 01 = reset), the units write (AA D1) and the epoch request
// (AA A1 n), which it answers with a notification holding epoch n back from now (empty before it was worn).
using System;
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
	public partial class SimulatedBand : SimulatedDevice
	{
		private static readonly UUID SystemIdCharacteristic = Uuid16("2a23");
		private static readonly UUID CommunicationCharacteristic = Uuid16("fff1");

		private TimeSpan clockOffset = TimeSpan.Zero;

		public SimulatedBand(string name = "LifeTracker1", string address = "C4:BE:84:20:14:01", byte[] systemId = null)
			: base(name, address)
		{
			SystemId = systemId ?? new byte[] { 0x01, 0x14, 0x20, 0x00, 0x00, 0x84, 0xBE, 0xC4 };
			WornSince = DateTime.Now.AddDays(-1);
			Battery = 80;
			Settings = new byte[20];
			Settings[7] = 170;
			Settings[8] = 60;
			Settings[9] = 65;
		}

		public byte[] SystemId { get; }

		/// <summary>Epochs that began before this time (on the band's clock) hold no data.</summary>
		public DateTime WornSince { get; set; }

		public int Battery { get; set; }

		/// <summary>The last settings frame written (bytes 7-9: height cm, weight kg, stride cm).</summary>
		public byte[] Settings { get; private set; }

		/// <summary>The last units frame written, or null.</summary>
		public byte[] UnitSettings { get; private set; }

		public DateTime Clock {
			get { return DateTime.Now + clockOffset; }
		}

		internal override IEnumerable<BluetoothGattService> CreateServices()
		{
			yield return Service("180a", Characteristic("2a23"));
			yield return Service("fff0", Characteristic("fff1", "2902"));
		}

		internal override byte[] Read(UUID characteristic)
		{
			return characteristic.Equals(SystemIdCharacteristic) ? (byte[])SystemId.Clone() : null;
		}

		internal override void Write(UUID characteristic, byte[] command, Action<UUID, byte[]> notify)
		{
			byte[] reply = characteristic.Equals(CommunicationCharacteristic) ? Answer(command) : null;
			if (reply != null) {
				notify(CommunicationCharacteristic, reply);
			}
		}

		/// <summary>
		/// Takes one command written to 0xFFF1 and returns the notification it gets (the epoch frame), or null.
		/// Also a seam for the band library's stand-in; the band must be in range and Bluetooth on.
		/// </summary>
		public byte[] Answer(byte[] command)
		{
			if (command == null || command.Length != 20 || command[0] != 0xAA || command[19] != Checksum(command)) {
				return null;
			}
			switch (command[1]) {
			case 0xA1:
				return Epoch(command[2]);
			case 0x00:
			case 0x01:
				try {
					var time = new DateTime(2000 + command[2], command[3], command[4], command[5], command[6], 0);
					clockOffset = time - DateTime.Now;
				} catch (ArgumentOutOfRangeException) {
					return null;
				}
				if (command[1] == 0x01) {
					WornSince = Clock;
				}
				Settings = command;
				break;
			case 0xD1:
				UnitSettings = command;
				break;
			}
			return null;
		}

		/// <summary>
		/// Epochs begin at minutes 59, 19 and 39. The frame: AA A1, steps (LE, bytes 2-3), calories (LE, 4-5),
		/// sleep movement (6; 255 when awake), battery (7), the epoch's start as band time (8-11), checksum (19).
		/// </summary>
		private byte[] Epoch(int back)
		{
			var frame = new byte[20];
			frame[0] = 0xAA;
			frame[1] = 0xA1;
			DateTime start = EpochStart(Clock).AddMinutes(-20 * back);
			if (start >= EpochStart(WornSince)) {
				int seed = (int)(start.Ticks / TimeSpan.TicksPerMinute / 20 % 9973);
				bool asleep = start.Hour >= 23 || start.Hour < 7;
				int steps = asleep ? seed % 15 : 200 + seed * 37 % 1200;
				// Walking burns about 0.53 kcal per kg and km; the distance is steps times the stride.
				int calories = steps * Settings[9] * Settings[8] * 53 / 10000000;
				frame[2] = (byte)steps;
				frame[3] = (byte)(steps >> 8);
				frame[4] = (byte)calories;
				frame[5] = (byte)(calories >> 8);
				frame[6] = (byte)(asleep ? 1 + seed % 3 : 255);
				frame[7] = (byte)Battery;
				PutTime(frame, 8, start);
			}
			frame[19] = Checksum(frame);
			return frame;
		}

		private static DateTime EpochStart(DateTime time)
		{
			DateTime shifted = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0).AddMinutes(1);
			return shifted.AddMinutes(-(shifted.Minute % 20) - 1);
		}
	}
}
