// Part of the stand-in for the Java library com.obbetec.android.ble: its classes and interfaces as the
// stand-in JNI sees them. JNIEnv.FindClass("com/obbetec/android/ble/...") loads this assembly and runs Register.
using Android.Runtime;

[assembly: JavaLibrary(typeof(ComObbetecAndroidBle.Library))]

namespace ComObbetecAndroidBle
{
	public static class Library
	{
		const string Package = "com/obbetec/android/ble/";

		public static void Register()
		{
			JavaClass.Register(new JavaClass(Package + "PivotalTrackerIdentifier", () => new PivotalTrackerIdentifier())
				.Method("<init>", "(Landroid/app/Activity;L" + Package + "IPivotalTrackerIdentifierCallback;)V", (o, a) => { Of(o).Init(a[0], a[1], null); return null; })
				.Method("<init>", "(Landroid/app/Activity;L" + Package + "IPivotalTrackerIdentifierCallback;Ljava/lang/String;)V", (o, a) => { Of(o).Init(a[0], a[1], (string)a[2]); return null; })
				.Method("Initialize", "()Z", (o, a) => Of(o).Initialize())
				.Method("SetAutoDisconnect", "(Z)V", (o, a) => { Of(o).SetAutoDisconnect((bool)a[0]); return null; })
				.Method("StartScanning", "()V", (o, a) => { Of(o).Scan(true); return null; })
				.Method("StopScanning", "()V", (o, a) => { Of(o).Scan(false); return null; })
				.Method("scan", "(Z)V", (o, a) => { Of(o).Scan((bool)a[0]); return null; })
				.Method("connect", "(Ljava/lang/String;)Z", (o, a) => Of(o).Connect((string)a[0]))
				.Method("disconnect", "()V", (o, a) => { Of(o).Disconnect(); return null; })
				.Method("close", "()V", (o, a) => { Of(o).Close(); return null; })
				.Method("readCharacteristic", "(Landroid/bluetooth/BluetoothGattCharacteristic;)V", (o, a) => { Of(o).ReadCharacteristic((Android.Bluetooth.BluetoothGattCharacteristic)a[0]); return null; })
				.Method("readCharacteristic", "(Ljava/util/UUID;Ljava/util/UUID;)V", (o, a) => { Of(o).ReadCharacteristic(a[0], a[1]); return null; })
				.Method("getAddress", "()Ljava/lang/String;", (o, a) => Of(o).Address)
				.Method("getDeviceAddress", "()Ljava/lang/String;", (o, a) => Of(o).DeviceAddress)
				.Method("getConnectionState", "()I", (o, a) => Of(o).ConnectionState)
				.Method("getReadingStatus", "()Z", (o, a) => Of(o).ReadingStatus)
				.Method("getSystemId", "()[B", (o, a) => Of(o).SystemId));
			JavaClass.Register(new JavaClass(Package + "IPivotalTrackerIdentifierCallback", null)
				.Method("NotifyIdentifierFound", "(Ljava/lang/String;[B)V"));
			JavaClass.Register(new JavaClass(Package + "IPivotalTrackerIdentifierWriteCallback", null)
				.Method("NotifyIdentifierFound", "(Ljava/lang/String;[B)V")
				.Method("NotifySettingsCompleted", "()V")
				.Method("NotifySettingsFailed", "()V")
				.Method("ScanTimedOut", "()V"));
			JavaClass.Register(new JavaClass(Package + "IPivotalTrackerSettingsCallback", null)
				.Method("NotifySettingsCompleted", "()V")
				.Method("NotifySettingsFailed", "()V")
				.Method("ScanTimedOut", "()V"));
			JavaClass.Register(new JavaClass(Package + "IPivotalTrackerEpochDataCallback", null)
				.Method("NotifyReadingEpochDataCompleted", "([[B)V")
				.Method("NotifyReadingEpochDataFail", "(I)V")
				.Method("ScanTimedOut", "()V")
				.Method("SwitchLoaders", "()V"));
		}

		static PivotalTrackerIdentifier Of(object instance) => (PivotalTrackerIdentifier)instance;
	}
}
