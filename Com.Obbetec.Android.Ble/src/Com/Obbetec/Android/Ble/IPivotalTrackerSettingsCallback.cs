using Android.Runtime;

namespace Com.Obbetec.Android.Ble
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerSettingsCallback']"
	[Register ("com/obbetec/android/ble/IPivotalTrackerSettingsCallback", "", "Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallbackInvoker")]
	public partial interface IPivotalTrackerSettingsCallback : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerSettingsCallback']/method[@name='NotifySettingsCompleted' and count(parameter)=0]"
		[Register ("NotifySettingsCompleted", "()V", "GetNotifySettingsCompletedHandler:Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifySettingsCompleted ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerSettingsCallback']/method[@name='NotifySettingsFailed' and count(parameter)=0]"
		[Register ("NotifySettingsFailed", "()V", "GetNotifySettingsFailedHandler:Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifySettingsFailed ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerSettingsCallback']/method[@name='ScanTimedOut' and count(parameter)=0]"
		[Register ("ScanTimedOut", "()V", "GetScanTimedOutHandler:Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallbackInvoker, PivotalAndroidJavaBindings")]
		void ScanTimedOut ();

	}
}
