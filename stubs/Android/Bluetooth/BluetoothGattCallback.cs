// Stand-in for Android.Bluetooth.BluetoothGattCallback (Xamarin.Android): the app's receiver of a GATT client's events.
namespace Android.Bluetooth
{
	public abstract partial class BluetoothGattCallback : Java.Lang.Object
	{
		/// <summary>
		/// Only six of the callbacks exist here, while Android's class also has others, such as
		/// OnDescriptorRead, OnReadRemoteRssi and OnMtuChanged.
		/// </summary>
		public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
		{
		}

		public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
		{
		}

		public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
		}

		public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
		}

		public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
		{
		}

		public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
		{
		}
	}
}
