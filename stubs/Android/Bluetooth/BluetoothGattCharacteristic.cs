// Stand-in for Android.Bluetooth.BluetoothGattCharacteristic (Xamarin.Android): a characteristic and its locally cached value.
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
	public partial class BluetoothGattCharacteristic : Java.Lang.Object
	{
		private readonly List<BluetoothGattDescriptor> descriptors = new List<BluetoothGattDescriptor>();
		private byte[] value;

		internal BluetoothGattCharacteristic(UUID uuid)
		{
			Uuid = uuid;
			// Always Default here, because this stub has no properties, while Android picks
			// NoResponse when the properties include write without response.
			WriteType = GattWriteType.Default;
		}

		public UUID Uuid { get; }

		public BluetoothGattService Service { get; internal set; }

		public GattWriteType WriteType { get; set; }

		/// <summary>Set by BluetoothGatt.SetCharacteristicNotification: notifications reach the app only when on.</summary>
		internal bool Notifying { get; set; }

		public IList<BluetoothGattDescriptor> Descriptors {
			get { return descriptors; }
		}

		internal void AddDescriptor(BluetoothGattDescriptor descriptor)
		{
			descriptor.Characteristic = this;
			descriptors.Add(descriptor);
		}

		public BluetoothGattDescriptor GetDescriptor(UUID uuid)
		{
			return descriptors.Find(d => d.Uuid.Equals(uuid));
		}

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
