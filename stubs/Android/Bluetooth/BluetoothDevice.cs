// Stand-in for Android.Bluetooth.BluetoothDevice (Xamarin.Android): a remote device known by its address.
using Android.Content;

namespace Android.Bluetooth
{
	public sealed partial class BluetoothDevice : Java.Lang.Object
	{
		internal BluetoothDevice(string name, string address)
		{
			Name = name;
			Address = address;
		}

		public string Name { get; }

		public string Address { get; }

		/// <summary>
		/// Starts connecting at once (autoConnect is not kept: a connection that fails is reported, not retried).
		/// </summary>
		public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
		{
			var gatt = new BluetoothGatt(this, callback);
			gatt.Connect();
			return gatt;
		}

		public override bool Equals(Java.Lang.Object obj)
		{
			return obj is BluetoothDevice other && other.Address == Address;
		}

		public override int GetHashCode()
		{
			return Address.GetHashCode();
		}

		public override string ToString()
		{
			return Address;
		}
	}
}
