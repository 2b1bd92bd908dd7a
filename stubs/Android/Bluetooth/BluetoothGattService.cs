// Stand-in for Android.Bluetooth.BluetoothGattService (Xamarin.Android): one service of a connected device's GATT table.
using System.Collections.Generic;
using Java.Util;

namespace Android.Bluetooth
{
	public partial class BluetoothGattService : Java.Lang.Object
	{
		private readonly List<BluetoothGattCharacteristic> characteristics = new List<BluetoothGattCharacteristic>();

		/// <summary>
		/// Android's constructor also takes a service type, primary or secondary, which this stub
		/// does not keep.
		/// </summary>
		internal BluetoothGattService(UUID uuid)
		{
			Uuid = uuid;
		}

		public UUID Uuid { get; }

		public IList<BluetoothGattCharacteristic> Characteristics {
			get { return characteristics; }
		}

		internal void AddCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			characteristic.Service = this;
			characteristics.Add(characteristic);
		}

		public BluetoothGattCharacteristic GetCharacteristic(UUID uuid)
		{
			return characteristics.Find(c => c.Uuid.Equals(uuid));
		}
	}
}
