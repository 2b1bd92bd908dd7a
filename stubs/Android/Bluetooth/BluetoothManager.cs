// Stand-in for Android.Bluetooth.BluetoothManager (Xamarin.Android): the system service that hands out the adapter.
namespace Android.Bluetooth
{
	public sealed partial class BluetoothManager : Java.Lang.Object
	{
		public BluetoothAdapter Adapter {
			get { return BluetoothAdapter.DefaultAdapter; }
		}
	}
}
