using Android.Runtime;

namespace Com.Obbetec.Android.Ble
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerEpochDataCallback']"
	[Register ("com/obbetec/android/ble/IPivotalTrackerEpochDataCallback", "", "Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker")]
	public partial interface IPivotalTrackerEpochDataCallback : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerEpochDataCallback']/method[@name='NotifyReadingEpochDataCompleted' and count(parameter)=1 and parameter[1][@type='byte[][]']]"
		[Register ("NotifyReadingEpochDataCompleted", "([[B)V", "GetNotifyReadingEpochDataCompleted_arrayarrayBHandler:Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifyReadingEpochDataCompleted (byte[][] p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerEpochDataCallback']/method[@name='NotifyReadingEpochDataFail' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("NotifyReadingEpochDataFail", "(I)V", "GetNotifyReadingEpochDataFail_IHandler:Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifyReadingEpochDataFail (int p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerEpochDataCallback']/method[@name='ScanTimedOut' and count(parameter)=0]"
		[Register ("ScanTimedOut", "()V", "GetScanTimedOutHandler:Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker, PivotalAndroidJavaBindings")]
		void ScanTimedOut ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerEpochDataCallback']/method[@name='SwitchLoaders' and count(parameter)=0]"
		[Register ("SwitchLoaders", "()V", "GetSwitchLoadersHandler:Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker, PivotalAndroidJavaBindings")]
		void SwitchLoaders ();

	}
}
