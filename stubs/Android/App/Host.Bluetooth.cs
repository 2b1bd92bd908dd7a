// Part of the stand-in for the Android system (Host): the system's prompt that asks the user to turn Bluetooth on
// (BluetoothAdapter.ActionRequestEnable); Allow turns it on and answers Ok, Deny answers Canceled.
using Android.Bluetooth;

namespace Android.App
{
	public static partial class Host
	{
		static void AskToEnableBluetooth (Activity from, int requestCode)
		{
			new AlertDialog.Builder (from)
				.SetMessage ("An app wants to turn on Bluetooth.")
				.SetPositiveButton ("Allow", (s, e) => {
					BluetoothAdapter.DefaultAdapter.Enable ();
					if (requestCode >= 0)
						from.OnActivityResult (requestCode, Result.Ok, null);
				})
				.SetNegativeButton ("Deny", (s, e) => {
					if (requestCode >= 0)
						from.OnActivityResult (requestCode, Result.Canceled, null);
				})
				.Show ();
		}
	}
}
