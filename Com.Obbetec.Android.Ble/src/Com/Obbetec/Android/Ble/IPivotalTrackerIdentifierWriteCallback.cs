using System;
using Android.Runtime;

namespace Com.Obbetec.Android.Ble
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierWriteCallback']"
	[Register ("com/obbetec/android/ble/IPivotalTrackerIdentifierWriteCallback", "", "Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker")]
	public partial interface IPivotalTrackerIdentifierWriteCallback : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierWriteCallback']/method[@name='NotifyIdentifierFound' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='byte[]']]"
		[Register ("NotifyIdentifierFound", "(Ljava/lang/String;[B)V", "GetNotifyIdentifierFound_Ljava_lang_String_arrayBHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifyIdentifierFound (string p0, byte[] p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierWriteCallback']/method[@name='NotifySettingsCompleted' and count(parameter)=0]"
		[Register ("NotifySettingsCompleted", "()V", "GetNotifySettingsCompletedHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifySettingsCompleted ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierWriteCallback']/method[@name='NotifySettingsFailed' and count(parameter)=0]"
		[Register ("NotifySettingsFailed", "()V", "GetNotifySettingsFailedHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifySettingsFailed ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierWriteCallback']/method[@name='ScanTimedOut' and count(parameter)=0]"
		[Register ("ScanTimedOut", "()V", "GetScanTimedOutHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker, PivotalAndroidJavaBindings")]
		void ScanTimedOut ();

	}
}
