// Stands in for the smart scale ("PL Smart Scale"): on the user profile written to 0xFFE5/0xFFE9 (0F 90 01, user id,
// height, sex, age, waist, hips, weight, units), or with none when the phone turns notifications on, it weighs whoever stands on it and notifies on 0xFFE0/0xFFE4 live
// 8-byte frames (weight in bytes 6-7), then a 17-byte frame (82 in byte 1: time 3-6, weight 11-12, impedance 13-14,
// body fat 15-16, big-endian hundredths). 02 95 clears the profile. 0x1800/0x2A00 reads its name.
using System;
using System.Collections.Generic;
using System.Text;
using Java.Util;

namespace Android.Bluetooth
{
	public partial class SimulatedScale : SimulatedDevice
	{
		private static readonly UUID NameCharacteristic = Uuid16("2a00");
		private static readonly UUID DataCharacteristic = Uuid16("ffe4");
		private static readonly UUID SettingsCharacteristic = Uuid16("ffe9");

		public SimulatedScale(string name = "PL Smart Scale", string address = "D0:39:72:B7:5A:10")
			: base(name, address)
		{
		}

		/// <summary>The weight in kg of the person on the scale: null is the weight in the profile, 0 nobody.</summary>
		public float? StandingWeight { get; set; }

		/// <summary>The last user profile written, or null.</summary>
		public byte[] Profile { get; private set; }

		internal override IEnumerable<BluetoothGattService> CreateServices()
		{
			yield return Service("1800", Characteristic("2a00"));
			yield return Service("ffe0", Characteristic("ffe4", "2901"));
			yield return Service("ffe5", Characteristic("ffe9"));
		}

		internal override byte[] Read(UUID characteristic)
		{
			return characteristic.Equals(NameCharacteristic) ? Encoding.ASCII.GetBytes(Name) : null;
		}

		internal override void Write(UUID characteristic, byte[] value, Action<UUID, byte[]> notify)
		{
			if (!characteristic.Equals(SettingsCharacteristic) || value == null) {
				return;
			}
			if (value.Length == 2 && value[0] == 0x02 && value[1] == 0x95) {
				Profile = null;
			} else if (value.Length == 15 && value[0] == 0x0F && value[1] == 0x90) {
				Profile = value;
				Weigh(notify);
			}
		}

		/// <summary>A scale that holds no user profile weighs whoever stands on it as soon as the phone listens.</summary>
		internal override void WriteDescriptor(UUID characteristic, UUID descriptor, byte[] value, Action<UUID, byte[]> notify)
		{
			if (characteristic.Equals(DataCharacteristic) && value != null && value.Length > 0 && value[0] != 0 && Profile == null && StandingWeight > 0) {
				Weigh(notify);
			}
		}

		private void Weigh(Action<UUID, byte[]> notify)
		{
			float weight = StandingWeight ?? ((Profile[12] << 8) + Profile[13]) / 100f;
			if (weight <= 0) {
				return;
			}
			int hundredths = (int)Math.Round(weight * 100);
			foreach (int share in new[] { 40, 80, 100 }) {
				var live = new byte[8];
				live[0] = 0xAC;
				live[1] = 0x81;
				Put(live, 6, hundredths * share / 100);
				notify(DataCharacteristic, live);
			}
			var final = new byte[17];
			final[0] = 0xAC;
			final[1] = 0x82;
			final[2] = 0x01;
			PutTime(final, 3, DateTime.Now);
			Put(final, 11, hundredths);
			if (Profile == null) {
				// Without a profile there is no height, sex or age: weight only.
				notify(DataCharacteristic, final);
				return;
			}
			// Body fat after Deurenberg, from the profile's height (cm), sex (1 male) and age.
			float metres = Profile[7] / 100f;
			bool male = Profile[8] == 0x01;
			float fat = 1.2f * weight / (metres * metres) + 0.23f * Profile[9] - (male ? 10.8f : 0) - 5.4f;
			fat = Math.Max(3f, Math.Min(60f, fat));
			float lean = weight * (100 - fat) / 100;
			Put(final, 13, (int)(0.85f * Profile[7] * Profile[7] / lean));
			Put(final, 15, (int)Math.Round(fat * 100));
			notify(DataCharacteristic, final);
		}

		private static void Put(byte[] frame, int at, int value)
		{
			frame[at] = (byte)(value >> 8);
			frame[at + 1] = (byte)value;
		}
	}
}
