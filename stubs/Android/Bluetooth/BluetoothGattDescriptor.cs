// Stand-in for Android.Bluetooth.BluetoothGattDescriptor (Xamarin.Android): a descriptor of a characteristic.
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
	public partial class BluetoothGattDescriptor : Java.Lang.Object
	{
		private byte[] value;

		/// <summary>
		/// Unlike Android's constructor, this one takes no permissions.
		/// </summary>
		internal BluetoothGattDescriptor(UUID uuid)
		{
			Uuid = uuid;
		}

		public static IList<byte> EnableNotificationValue {
			get { return new byte[] { 0x01, 0x00 }; }
		}

		public UUID Uuid { get; }

		public BluetoothGattCharacteristic Characteristic { get; internal set; }

		public byte[] GetValue()
		{
			return value;
		}

		public bool SetValue(byte[] value)
		{
			this.value = value == null ? null : (byte[])value.Clone();
			return true;
		}
	}
}
