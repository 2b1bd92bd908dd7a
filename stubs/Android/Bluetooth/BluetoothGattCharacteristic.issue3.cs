// Stand-in for Android.Bluetooth.BluetoothGattCharacteristic (Xamarin.Android): the shell 002's binding names; the Bluetooth stand-in writes its members.
namespace Android.Bluetooth
{
	public partial class BluetoothGattCharacteristic : Java.Lang.Object
	{
	}
}
