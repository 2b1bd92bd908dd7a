using System;
using Android.Runtime;

namespace Com.Obbetec.Android.Ble
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierCallback']"
	[Register ("com/obbetec/android/ble/IPivotalTrackerIdentifierCallback", "", "Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallbackInvoker")]
	public partial interface IPivotalTrackerIdentifierCallback : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierCallback']/method[@name='NotifyIdentifierFound' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='byte[]']]"
		[Register ("NotifyIdentifierFound", "(Ljava/lang/String;[B)V", "GetNotifyIdentifierFound_Ljava_lang_String_arrayBHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifyIdentifierFound (string p0, byte[] p1);

	}
}
