/*
 * Wraps Java objects that implement four callback interfaces so managed code can call them and
 * Java can call back into managed implementations. Each invoker checks the handle's Java type in
 * its constructor and fails with InvalidCastException on a mismatch. It then keeps a global
 * reference to the object's runtime class, which its methods use for lookups and Dispose releases.
 * Every interface method has two paths. A public method calls into Java through a method ID looked
 * up on first use. A static n_ trampoline, reached through a cached delegate, finds the managed
 * peer and forwards the call to it. Byte arrays are copied across the boundary and copied back
 * after each call.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System.Xml.XPath;

#region JavaInterfaces
using Java.Lang;
using Java.IO;
using Java.Util;
using Android.Bluetooth;

namespace Com.Obbetec.Android.Ble
{
	[global::Android.Runtime.Register("com/obbetec/android/ble/IPivotalTrackerEpochDataCallback", DoNotGenerateAcw=true)]
	internal partial class IPivotalTrackerEpochDataCallbackInvoker : global::Java.Lang.Object, IPivotalTrackerEpochDataCallback {

		/// <summary>
		/// Handle to the epoch-data callback interface, looked up once when the type initializes.
		/// Only Validate reads it, to confirm that a wrapped object implements that interface.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/obbetec/android/ble/IPivotalTrackerEpochDataCallback");

		/// <summary>
		/// Global reference to the wrapped object's actual runtime class. Method IDs are resolved
		/// against it, and it stays valid until Dispose deletes it.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Validate runs as the base-constructor argument, so a wrong-typed handle throws before
		/// the base class takes the handle. The class reference from GetObjectClass is local and
		/// only valid in the current JNI frame, so it is promoted to a global reference and the
		/// local one is deleted right away.
		/// </summary>
		public IPivotalTrackerEpochDataCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// The base class uses this class handle when it resolves members. It is the object's
		/// concrete Java class, not the interface.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPivotalTrackerEpochDataCallbackInvoker); }
		}

		/// <summary>
		/// Delegates to the library lookup, which honors the ownership in transfer and may return
		/// an existing peer for the handle rather than a new invoker.
		/// </summary>
		public static IPivotalTrackerEpochDataCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IPivotalTrackerEpochDataCallback> (handle, transfer);
		}

		/// <summary>
		/// The check is made against the interface. If, for example, a handle to a java.lang.String
		/// is passed, the exception message names java.lang.String and the interface it failed to
		/// match.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.", 
						JNIEnv.GetClassNameFromInstance (handle), "com.obbetec.android.ble.IPivotalTrackerEpochDataCallback"));
			return handle;
		}

		/// <summary>
		/// The class reference is deleted only when it is non-zero and is then zeroed. A second
		/// Dispose therefore does not delete the same global reference twice.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		#pragma warning disable 0169
		#pragma warning restore 0414

		/// <summary>
		/// Delegate for the Java-to-managed path, created on the first request and reused
		/// afterwards. Because it is held in a static field, it is not collected while native code
		/// may still call through it.
		/// </summary>
		static Delegate cb_NotifyReadingEpochDataCompleted_arrayarrayB;
		#pragma warning disable 0169
		static Delegate GetNotifyReadingEpochDataCompleted_arrayarrayBHandler ()
		{
			if (cb_NotifyReadingEpochDataCompleted_arrayarrayB == null)
				cb_NotifyReadingEpochDataCompleted_arrayarrayB = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_NotifyReadingEpochDataCompleted_arrayarrayB);
			return cb_NotifyReadingEpochDataCompleted_arrayarrayB;
		}

		/// <summary>
		/// Entered from Java with the JNI environment and the caller's object. The peer and array
		/// are read with DoNotTransfer because those references belong to the calling frame. The
		/// Java byte[][] is converted to a managed jagged array and handed to the handler. The
		/// managed contents are then written back, so changes the handler made reach the Java
		/// array. If Java passed null, p0 is null and the write-back is skipped.
		/// </summary>
		static void n_NotifyReadingEpochDataCompleted_arrayarrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IPivotalTrackerEpochDataCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerEpochDataCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			byte[][] p0 = (byte[][]) JNIEnv.GetArray (native_p0, JniHandleOwnership.DoNotTransfer, typeof (byte[]));
			__this.NotifyReadingEpochDataCompleted (p0);
			if (p0 != null)
				JNIEnv.CopyArray (p0, native_p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Zero means the method ID has not been looked up yet. It is resolved on the first call
		/// and reused afterwards.
		/// </summary>
		IntPtr id_NotifyReadingEpochDataCompleted_arrayarrayB;
		/// <summary>
		/// Calls the Java method. The signature "([[B)V" means one parameter, an array of byte
		/// arrays, and a void return. The managed array is copied into a new Java array for the
		/// call. For example, two 16-byte arrays become a Java array that holds two byte[16].
		/// </summary>
		public void NotifyReadingEpochDataCompleted (byte[][] p0)
		{
			if (id_NotifyReadingEpochDataCompleted_arrayarrayB == IntPtr.Zero)
				id_NotifyReadingEpochDataCompleted_arrayarrayB = JNIEnv.GetMethodID (class_ref, "NotifyReadingEpochDataCompleted", "([[B)V");
			IntPtr native_p0 = JNIEnv.NewArray (p0);
			JValue[] __args = new JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_NotifyReadingEpochDataCompleted_arrayarrayB, __args);
			// Pulls any changes the Java side made back into p0, then frees the local array
			// reference. With null p0 no Java array was created, so both steps are skipped.
			if (p0 != null) {
				JNIEnv.CopyArray (native_p0, p0);
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_NotifyReadingEpochDataFail_I;
		#pragma warning disable 0169
		static Delegate GetNotifyReadingEpochDataFail_IHandler ()
		{
			if (cb_NotifyReadingEpochDataFail_I == null)
				cb_NotifyReadingEpochDataFail_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_NotifyReadingEpochDataFail_I);
			return cb_NotifyReadingEpochDataFail_I;
		}

		/// <summary>
		/// The int arrives by value, so there is nothing to convert or copy back after the handler
		/// runs.
		/// </summary>
		static void n_NotifyReadingEpochDataFail_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			IPivotalTrackerEpochDataCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerEpochDataCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NotifyReadingEpochDataFail (p0);
		}
#pragma warning restore 0169

		IntPtr id_NotifyReadingEpochDataFail_I;
		/// <summary>
		/// The signature "(I)V" takes one int and returns void. The JValue carries the number
		/// itself, so no local reference is created or needs freeing.
		/// </summary>
		public void NotifyReadingEpochDataFail (int p0)
		{
			if (id_NotifyReadingEpochDataFail_I == IntPtr.Zero)
				id_NotifyReadingEpochDataFail_I = JNIEnv.GetMethodID (class_ref, "NotifyReadingEpochDataFail", "(I)V");
			JValue[] __args = new JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_NotifyReadingEpochDataFail_I, __args);
		}

		/// <summary>
		/// Same cached-delegate pattern as above, for a method without parameters.
		/// </summary>
		static Delegate cb_ScanTimedOut;
		#pragma warning disable 0169
		static Delegate GetScanTimedOutHandler ()
		{
			if (cb_ScanTimedOut == null)
				cb_ScanTimedOut = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ScanTimedOut);
			return cb_ScanTimedOut;
		}

		/// <summary>
		/// Only the peer has to be resolved before forwarding, since JNI passes no arguments.
		/// </summary>
		static void n_ScanTimedOut (IntPtr jnienv, IntPtr native__this)
		{
			IPivotalTrackerEpochDataCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerEpochDataCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ScanTimedOut ();
		}
#pragma warning restore 0169

		IntPtr id_ScanTimedOut;
		/// <summary>
		/// The "()V" signature takes no arguments, so the overload without an argument array is
		/// used.
		/// </summary>
		public void ScanTimedOut ()
		{
			if (id_ScanTimedOut == IntPtr.Zero)
				id_ScanTimedOut = JNIEnv.GetMethodID (class_ref, "ScanTimedOut", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_ScanTimedOut);
		}

		static Delegate cb_SwitchLoaders;
		#pragma warning disable 0169
		static Delegate GetSwitchLoadersHandler ()
		{
			if (cb_SwitchLoaders == null)
				cb_SwitchLoaders = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_SwitchLoaders);
			return cb_SwitchLoaders;
		}

		/// <summary>
		/// Resolves the managed peer of the calling Java object and forwards the call to it. There
		/// is no data to convert.
		/// </summary>
		static void n_SwitchLoaders (IntPtr jnienv, IntPtr native__this)
		{
			IPivotalTrackerEpochDataCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerEpochDataCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SwitchLoaders ();
		}
#pragma warning restore 0169

		IntPtr id_SwitchLoaders;
		/// <summary>
		/// Looks up the void, no-argument method once, then invokes it on the wrapped object.
		/// </summary>
		public void SwitchLoaders ()
		{
			if (id_SwitchLoaders == IntPtr.Zero)
				id_SwitchLoaders = JNIEnv.GetMethodID (class_ref, "SwitchLoaders", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_SwitchLoaders);
		}

	}

	[global::Android.Runtime.Register("com/obbetec/android/ble/IPivotalTrackerIdentifierCallback", DoNotGenerateAcw=true)]
	internal partial class IPivotalTrackerIdentifierCallbackInvoker : global::Java.Lang.Object, IPivotalTrackerIdentifierCallback {

		/// <summary>
		/// Handle to the identifier callback interface, which Validate uses for its type check.
		/// This invoker follows the same lifecycle as the epoch-data one: validate, pin the runtime
		/// class, and release it on Dispose.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/obbetec/android/ble/IPivotalTrackerIdentifierCallback");

		IntPtr class_ref;

		public IPivotalTrackerIdentifierCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPivotalTrackerIdentifierCallbackInvoker); }
		}

		public static IPivotalTrackerIdentifierCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IPivotalTrackerIdentifierCallback> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.", 
						JNIEnv.GetClassNameFromInstance (handle), "com.obbetec.android.ble.IPivotalTrackerIdentifierCallback"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		#pragma warning disable 0169
		/// <summary>
		/// Delegate for the Java-to-managed NotifyIdentifierFound path. Keeping it in a static
		/// field keeps it reachable for native callers.
		/// </summary>
		static Delegate cb_NotifyIdentifierFound_Ljava_lang_String_arrayB;
#pragma warning restore 0169

		static Delegate GetNotifyIdentifierFound_Ljava_lang_String_arrayBHandler ()
		{
			if (cb_NotifyIdentifierFound_Ljava_lang_String_arrayB == null)
				cb_NotifyIdentifierFound_Ljava_lang_String_arrayB = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_NotifyIdentifierFound_Ljava_lang_String_arrayB);
			return cb_NotifyIdentifierFound_Ljava_lang_String_arrayB;
		}

		/// <summary>
		/// The Java string is read into an immutable managed string, so only the byte array is
		/// written back after the handler returns. A null Java array gives a null p1 and skips the
		/// write-back.
		/// </summary>
		static void n_NotifyIdentifierFound_Ljava_lang_String_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			IPivotalTrackerIdentifierCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerIdentifierCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			byte[] p1 = (byte[]) JNIEnv.GetArray (native_p1, JniHandleOwnership.DoNotTransfer, typeof (byte));
			__this.NotifyIdentifierFound (p0, p1);
			if (p1 != null)
				JNIEnv.CopyArray (p1, native_p1);
		}

		IntPtr id_NotifyIdentifierFound_Ljava_lang_String_arrayB;
		/// <summary>
		/// The signature "(Ljava/lang/String;[B)V" takes a String and a byte array and returns
		/// void. Both arguments become new local Java references for the call.
		/// </summary>
		public void NotifyIdentifierFound (string p0, byte[] p1)
		{
			if (id_NotifyIdentifierFound_Ljava_lang_String_arrayB == IntPtr.Zero)
				id_NotifyIdentifierFound_Ljava_lang_String_arrayB = JNIEnv.GetMethodID (class_ref, "NotifyIdentifierFound", "(Ljava/lang/String;[B)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewArray (p1);
			JValue[] __args = new JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_NotifyIdentifierFound_Ljava_lang_String_arrayB, __args);
			// The string reference is always deleted. The byte array is copied back into p1 first
			// and deleted only when p1 was non-null, because for null p1 no Java array was
			// created.
			JNIEnv.DeleteLocalRef (native_p0);
			if (p1 != null) {
				JNIEnv.CopyArray (native_p1, p1);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

	}

	[global::Android.Runtime.Register("com/obbetec/android/ble/IPivotalTrackerIdentifierWriteCallback", DoNotGenerateAcw=true)]
	internal partial class IPivotalTrackerIdentifierWriteCallbackInvoker : global::Java.Lang.Object, IPivotalTrackerIdentifierWriteCallback {

		/// <summary>
		/// Handle to the identifier-write callback interface. This invoker joins the identifier
		/// notification with the settings outcome and scan-timeout notifications, using the same
		/// lifecycle and conversions.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/obbetec/android/ble/IPivotalTrackerIdentifierWriteCallback");

		IntPtr class_ref;

		public IPivotalTrackerIdentifierWriteCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPivotalTrackerIdentifierWriteCallbackInvoker); }
		}

		public static IPivotalTrackerIdentifierWriteCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IPivotalTrackerIdentifierWriteCallback> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.", 
						JNIEnv.GetClassNameFromInstance (handle), "com.obbetec.android.ble.IPivotalTrackerIdentifierWriteCallback"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		#pragma warning disable 0169
		static Delegate cb_NotifyIdentifierFound_Ljava_lang_String_arrayB;
#pragma warning restore 0169

		static Delegate GetNotifyIdentifierFound_Ljava_lang_String_arrayBHandler ()
		{
			if (cb_NotifyIdentifierFound_Ljava_lang_String_arrayB == null)
				cb_NotifyIdentifierFound_Ljava_lang_String_arrayB = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_NotifyIdentifierFound_Ljava_lang_String_arrayB);
			return cb_NotifyIdentifierFound_Ljava_lang_String_arrayB;
		}

		/// <summary>
		/// Same conversion as the identifier invoker: the string is copied into managed code, and
		/// the byte array is copied in and written back after the handler returns.
		/// </summary>
		static void n_NotifyIdentifierFound_Ljava_lang_String_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			IPivotalTrackerIdentifierWriteCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerIdentifierWriteCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			byte[] p1 = (byte[]) JNIEnv.GetArray (native_p1, JniHandleOwnership.DoNotTransfer, typeof (byte));
			__this.NotifyIdentifierFound (p0, p1);
			if (p1 != null)
				JNIEnv.CopyArray (p1, native_p1);
		}

		IntPtr id_NotifyIdentifierFound_Ljava_lang_String_arrayB;
		/// <summary>
		/// Creates local references for the string and the array, calls the method, then copies the
		/// array back and frees both references.
		/// </summary>
		public void NotifyIdentifierFound (string p0, byte[] p1)
		{
			if (id_NotifyIdentifierFound_Ljava_lang_String_arrayB == IntPtr.Zero)
				id_NotifyIdentifierFound_Ljava_lang_String_arrayB = JNIEnv.GetMethodID (class_ref, "NotifyIdentifierFound", "(Ljava/lang/String;[B)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewArray (p1);
			JValue[] __args = new JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_NotifyIdentifierFound_Ljava_lang_String_arrayB, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			if (p1 != null) {
				JNIEnv.CopyArray (native_p1, p1);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		static Delegate cb_NotifySettingsCompleted;
		#pragma warning disable 0169
		static Delegate GetNotifySettingsCompletedHandler ()
		{
			if (cb_NotifySettingsCompleted == null)
				cb_NotifySettingsCompleted = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifySettingsCompleted);
			return cb_NotifySettingsCompleted;
		}

		/// <summary>
		/// Forwards the completion notification to the managed peer. There are no arguments to
		/// convert.
		/// </summary>
		static void n_NotifySettingsCompleted (IntPtr jnienv, IntPtr native__this)
		{
			IPivotalTrackerIdentifierWriteCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerIdentifierWriteCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NotifySettingsCompleted ();
		}
#pragma warning restore 0169

		IntPtr id_NotifySettingsCompleted;
		/// <summary>
		/// Looks up the void, no-argument method once per instance and reuses the ID afterwards.
		/// </summary>
		public void NotifySettingsCompleted ()
		{
			if (id_NotifySettingsCompleted == IntPtr.Zero)
				id_NotifySettingsCompleted = JNIEnv.GetMethodID (class_ref, "NotifySettingsCompleted", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_NotifySettingsCompleted);
		}

		static Delegate cb_NotifySettingsFailed;
		#pragma warning disable 0169
		static Delegate GetNotifySettingsFailedHandler ()
		{
			if (cb_NotifySettingsFailed == null)
				cb_NotifySettingsFailed = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifySettingsFailed);
			return cb_NotifySettingsFailed;
		}

		/// <summary>
		/// Forwards the failure notification to the managed peer. No error detail crosses the
		/// boundary because the method takes no arguments.
		/// </summary>
		static void n_NotifySettingsFailed (IntPtr jnienv, IntPtr native__this)
		{
			IPivotalTrackerIdentifierWriteCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerIdentifierWriteCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NotifySettingsFailed ();
		}
#pragma warning restore 0169

		IntPtr id_NotifySettingsFailed;
		/// <summary>
		/// Calls the Java failure method on the wrapped object. The method ID is cached after the
		/// first call.
		/// </summary>
		public void NotifySettingsFailed ()
		{
			if (id_NotifySettingsFailed == IntPtr.Zero)
				id_NotifySettingsFailed = JNIEnv.GetMethodID (class_ref, "NotifySettingsFailed", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_NotifySettingsFailed);
		}

		static Delegate cb_ScanTimedOut;
		#pragma warning disable 0169
		static Delegate GetScanTimedOutHandler ()
		{
			if (cb_ScanTimedOut == null)
				cb_ScanTimedOut = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ScanTimedOut);
			return cb_ScanTimedOut;
		}

		/// <summary>
		/// Forwards the scan timeout to the managed peer of the calling Java object.
		/// </summary>
		static void n_ScanTimedOut (IntPtr jnienv, IntPtr native__this)
		{
			IPivotalTrackerIdentifierWriteCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerIdentifierWriteCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ScanTimedOut ();
		}
#pragma warning restore 0169

		IntPtr id_ScanTimedOut;
		/// <summary>
		/// The ID is resolved against this instance's class reference, so the call goes to the
		/// method of the wrapped object's actual class.
		/// </summary>
		public void ScanTimedOut ()
		{
			if (id_ScanTimedOut == IntPtr.Zero)
				id_ScanTimedOut = JNIEnv.GetMethodID (class_ref, "ScanTimedOut", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_ScanTimedOut);
		}

	}

	/// <summary>
	/// Invoker for the settings callback interface. Unlike the other three invokers, it is not
	/// declared partial, but its lifecycle and call paths are the same.
	/// </summary>
	[global::Android.Runtime.Register("com/obbetec/android/ble/IPivotalTrackerSettingsCallback", DoNotGenerateAcw=true)]
	internal class IPivotalTrackerSettingsCallbackInvoker : global::Java.Lang.Object, IPivotalTrackerSettingsCallback {

		/// <summary>
		/// Used only by Validate, to reject handles whose object does not implement the settings
		/// interface.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/obbetec/android/ble/IPivotalTrackerSettingsCallback");

		IntPtr class_ref;

		/// <summary>
		/// Validates the handle before the base class takes it, then keeps a global reference to
		/// the object's class and drops the temporary local one.
		/// </summary>
		public IPivotalTrackerSettingsCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPivotalTrackerSettingsCallbackInvoker); }
		}

		public static IPivotalTrackerSettingsCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IPivotalTrackerSettingsCallback> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.", 
						JNIEnv.GetClassNameFromInstance (handle), "com.obbetec.android.ble.IPivotalTrackerSettingsCallback"));
			return handle;
		}

		/// <summary>
		/// Releases the class reference once. Zeroing it makes a repeated Dispose harmless.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		#pragma warning disable 0169
		static Delegate cb_NotifySettingsCompleted;
		static Delegate GetNotifySettingsCompletedHandler ()
		{
			if (cb_NotifySettingsCompleted == null)
				cb_NotifySettingsCompleted = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifySettingsCompleted);
			return cb_NotifySettingsCompleted;
		}

		/// <summary>
		/// Resolves the peer without taking ownership of the caller's reference and forwards the
		/// completion notification.
		/// </summary>
		static void n_NotifySettingsCompleted (IntPtr jnienv, IntPtr native__this)
		{
			IPivotalTrackerSettingsCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerSettingsCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NotifySettingsCompleted ();
		}
#pragma warning restore 0169

		IntPtr id_NotifySettingsCompleted;
		/// <summary>
		/// Calls the Java completion method, looking up its ID only on the first call.
		/// </summary>
		public void NotifySettingsCompleted ()
		{
			if (id_NotifySettingsCompleted == IntPtr.Zero)
				id_NotifySettingsCompleted = JNIEnv.GetMethodID (class_ref, "NotifySettingsCompleted", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_NotifySettingsCompleted);
		}

		static Delegate cb_NotifySettingsFailed;
		#pragma warning disable 0169
		static Delegate GetNotifySettingsFailedHandler ()
		{
			if (cb_NotifySettingsFailed == null)
				cb_NotifySettingsFailed = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifySettingsFailed);
			return cb_NotifySettingsFailed;
		}

		/// <summary>
		/// Forwards the failure notification to the managed peer.
		/// </summary>
		static void n_NotifySettingsFailed (IntPtr jnienv, IntPtr native__this)
		{
			IPivotalTrackerSettingsCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerSettingsCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NotifySettingsFailed ();
		}
#pragma warning restore 0169

		IntPtr id_NotifySettingsFailed;
		/// <summary>
		/// Calls the Java failure method through the method ID cached for this instance.
		/// </summary>
		public void NotifySettingsFailed ()
		{
			if (id_NotifySettingsFailed == IntPtr.Zero)
				id_NotifySettingsFailed = JNIEnv.GetMethodID (class_ref, "NotifySettingsFailed", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_NotifySettingsFailed);
		}

		static Delegate cb_ScanTimedOut;
		#pragma warning disable 0169
		static Delegate GetScanTimedOutHandler ()
		{
			if (cb_ScanTimedOut == null)
				cb_ScanTimedOut = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ScanTimedOut);
			return cb_ScanTimedOut;
		}

		/// <summary>
		/// Forwards the scan timeout from Java to the managed implementation.
		/// </summary>
		static void n_ScanTimedOut (IntPtr jnienv, IntPtr native__this)
		{
			IPivotalTrackerSettingsCallback __this = global::Java.Lang.Object.GetObject<IPivotalTrackerSettingsCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ScanTimedOut ();
		}
#pragma warning restore 0169

		IntPtr id_ScanTimedOut;
		/// <summary>
		/// Calls the Java scan-timeout method. It passes no argument array because the signature
		/// "()V" takes none.
		/// </summary>
		public void ScanTimedOut ()
		{
			if (id_ScanTimedOut == IntPtr.Zero)
				id_ScanTimedOut = JNIEnv.GetMethodID (class_ref, "ScanTimedOut", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_ScanTimedOut);
		}

	}
}

#endregion
