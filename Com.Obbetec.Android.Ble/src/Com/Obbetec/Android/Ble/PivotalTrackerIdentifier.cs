/*
 * Wraps a Java BLE identifier object so managed code can construct it with an Activity and an
 * IPivotalTrackerIdentifierCallback, then call its scanning, connection, reading and close
 * methods. Each bound member looks up its JNI method ID on first use and caches it in a static id_
 * field. It then calls the Java method virtually when the object is exactly this type, or
 * non-virtually on this class when it is a managed subclass. The n_ methods handle the opposite
 * direction: when Java calls a member that a managed subclass overrides, they find the managed
 * peer, convert the JNI arguments, call the virtual member and convert its result back. Each
 * Get...Handler creates such a delegate once and stores it in a cb_ field, and the Register
 * attributes name these handlers.
 */
using System;
using Android.Runtime;

namespace Com.Obbetec.Android.Ble
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']"
	[global::Android.Runtime.Register ("com/obbetec/android/ble/PivotalTrackerIdentifier", DoNotGenerateAcw=true)]
	public partial class PivotalTrackerIdentifier : global::Java.Lang.Object {
		/// <summary>
		/// Class handle filled by FindClass the first time class_ref is read; it stays zero until
		/// then.
		/// </summary>
		internal static IntPtr java_class_handle;
		/// <summary>
		/// Every method-ID lookup and the exact-type constructor path go through this property, so
		/// the class is resolved once and then reused.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/obbetec/android/ble/PivotalTrackerIdentifier", ref java_class_handle);
			}
		}

		/// <summary>
		/// The class used for non-virtual calls when this object's runtime type is a managed
		/// subclass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Each member compares this with GetType(). If they are equal, a plain virtual JNI call is
		/// used. A subclass instead gets a non-virtual call on this class, so Java runs its own
		/// implementation rather than dispatching back into a managed override, which could call
		/// base and loop.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (PivotalTrackerIdentifier); }
		}

		/// <summary>
		/// Wraps a Java object that already exists; transfer says whether this wrapper takes over
		/// the given JNI reference or leaves it with the caller.
		/// </summary>
		protected PivotalTrackerIdentifier (IntPtr javaReference, JniHandleOwnership transfer) : 
				base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Constructor ID for the two-argument overload, looked up only when an exact
		/// PivotalTrackerIdentifier is constructed.
		/// </summary>
		static IntPtr id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_;
		[Register (".ctor", "(Landroid/app/Activity;Lcom/obbetec/android/ble/IPivotalTrackerIdentifierCallback;)V", "")]
		public PivotalTrackerIdentifier (global::Android.App.Activity p0, global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallback p1)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java instance is already attached to this managed object,
			// so the body creates nothing and returns.
			if (Handle != IntPtr.Zero)
				return;
			try {
				// Arguments go in descriptor order, Activity then callback, and both are passed by
				// their Java handles; reordering them would break the match with the signature
				// string.
				JValue[] __args = new JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				// A managed subclass must get an instance of its own Java peer class, so its
				// constructor is found from GetType() and the descriptor string rather than
				// through the cached ID, which belongs to this class.
				if (GetType () != typeof (PivotalTrackerIdentifier)) {
					// StartCreateInstance allocates the object and its local reference is handed
					// to this wrapper; FinishCreateInstance then runs the matching Java
					// constructor with the same arguments.
					SetHandle (JNIEnv.StartCreateInstance (GetType (), "(Landroid/app/Activity;Lcom/obbetec/android/ble/IPivotalTrackerIdentifierCallback;)V", __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Landroid/app/Activity;Lcom/obbetec/android/ble/IPivotalTrackerIdentifierCallback;)V", __args);
					// Returning here skips the exact-type path below, which would otherwise create
					// a second Java object.
					return;
				}
				// The ID is resolved only on the first exact-type construction with this
				// signature; later constructions reuse it.
				if (id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_ == IntPtr.Zero)
					id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/app/Activity;Lcom/obbetec/android/ble/IPivotalTrackerIdentifierCallback;)V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_, __args), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_, __args);
			} finally {
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/constructor[@name='PivotalTrackerIdentifier' and count(parameter)=3 and parameter[1][@type='android.app.Activity'] and parameter[2][@type='com.obbetec.android.ble.IPivotalTrackerIdentifierCallback'] and parameter[3][@type='java.lang.String']]"
		static IntPtr id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_Ljava_lang_String_;
		/// <summary>
		/// This three-argument overload follows the same flow as the two-argument one, but first
		/// turns p2 into a Java string that has to be released afterward.
		/// </summary>
		[Register (".ctor", "(Landroid/app/Activity;Lcom/obbetec/android/ble/IPivotalTrackerIdentifierCallback;Ljava/lang/String;)V", "")]
		public PivotalTrackerIdentifier (global::Android.App.Activity p0, global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallback p1, string p2)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;
			// The Java string is a JNI local reference made before the try, so the finally deletes
			// it whether construction completes, returns early for a subclass, or throws.
			IntPtr native_p2 = JNIEnv.NewString (p2);
			try {
				JValue[] __args = new JValue [3];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				// The third slot holds the Java string handle, not the managed string, to match
				// the Ljava/lang/String; part of the descriptor.
				__args [2] = new JValue (native_p2);
				if (GetType () != typeof (PivotalTrackerIdentifier)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), "(Landroid/app/Activity;Lcom/obbetec/android/ble/IPivotalTrackerIdentifierCallback;Ljava/lang/String;)V", __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Landroid/app/Activity;Lcom/obbetec/android/ble/IPivotalTrackerIdentifierCallback;Ljava/lang/String;)V", __args);
					return;
				}
				if (id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_Ljava_lang_String_ == IntPtr.Zero)
					id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/app/Activity;Lcom/obbetec/android/ble/IPivotalTrackerIdentifierCallback;Ljava/lang/String;)V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Landroid_app_Activity_Lcom_obbetec_android_ble_IPivotalTrackerIdentifierCallback_Ljava_lang_String_, __args);
			} finally {
				// This deletes only the local reference; any reference the Java constructor holds
				// itself is unaffected.
				JNIEnv.DeleteLocalRef (native_p2);
			}
		}

		#pragma warning disable 0169
		/// <summary>
		/// The delegate used for Java-to-managed calls of getAddress; keeping it in a static field
		/// keeps it reachable while the runtime may call through it.
		/// </summary>
		static Delegate cb_getAddress;
		#pragma warning restore 0169
		/// <summary>
		/// The getAddress method ID, resolved against class_ref the first time Address is read.
		/// </summary>
		static IntPtr id_getAddress;
		/// <summary>
		/// Named in the Register attribute on Address; it creates the delegate on the first request
		/// and returns the same instance from then on.
		/// </summary>
		static Delegate GetGetAddressHandler ()
		{
			if (cb_getAddress == null)
				cb_getAddress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAddress);
			return cb_getAddress;
		}

		/// <summary>
		/// Runs when Java calls getAddress on an object whose managed type overrides Address. It
		/// reads the virtual property and returns the value to Java as a new Java string reference.
		/// </summary>
		static IntPtr n_GetAddress (IntPtr jnienv, IntPtr native__this)
		{
			// The this-handle belongs to the JNI call, so the peer lookup uses DoNotTransfer and
			// does not release it.
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.Address);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='getAddress' and count(parameter)=0]"
		public virtual string Address {
			[Register ("getAddress", "()Ljava/lang/String;", "GetGetAddressHandler")]
			get {
				if (id_getAddress == IntPtr.Zero)
					id_getAddress = JNIEnv.GetMethodID (class_ref, "getAddress", "()Ljava/lang/String;");
				try {

					// GetString with TransferLocalRef converts the returned Java string and
					// releases its local reference. The non-virtual branch looks up its method ID
					// again on every call instead of caching it.
					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getAddress), JniHandleOwnership.TransferLocalRef);
					else
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getAddress", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		#pragma warning disable 0169
		static Delegate cb_getConnectionState;
		#pragma warning restore 0169
		static IntPtr id_getConnectionState;
		static Delegate GetGetConnectionStateHandler ()
		{
			if (cb_getConnectionState == null)
				cb_getConnectionState = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetConnectionState);
			return cb_getConnectionState;
		}

		static int n_GetConnectionState (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The int crosses JNI as a primitive, so no reference is created or released, unlike
			// the string getters.
			return __this.ConnectionState;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='getConnectionState' and count(parameter)=0]"
		public virtual int ConnectionState {
			[Register ("getConnectionState", "()I", "GetGetConnectionStateHandler")]
			get {
				if (id_getConnectionState == IntPtr.Zero)
					id_getConnectionState = JNIEnv.GetMethodID (class_ref, "getConnectionState", "()I");
				try {

					// CallIntMethod returns the Java int unchanged in both branches; no conversion
					// step is needed.
					if (GetType () == ThresholdType)
						return JNIEnv.CallIntMethod (Handle, id_getConnectionState);
					else
						return JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getConnectionState", "()I"));
				} finally {
				}
			}
		}

		#pragma warning disable 0169
		static Delegate cb_getDeviceAddress;
		#pragma warning restore 0169
		static IntPtr id_getDeviceAddress;
		static Delegate GetGetDeviceAddressHandler ()
		{
			if (cb_getDeviceAddress == null)
				cb_getDeviceAddress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDeviceAddress);
			return cb_getDeviceAddress;
		}

		static IntPtr n_GetDeviceAddress (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Reads the virtual DeviceAddress, a separate Java getter from Address, and returns
			// its value as a new Java string.
			return JNIEnv.NewString (__this.DeviceAddress);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='getDeviceAddress' and count(parameter)=0]"
		public virtual string DeviceAddress {
			[Register ("getDeviceAddress", "()Ljava/lang/String;", "GetGetDeviceAddressHandler")]
			get {
				if (id_getDeviceAddress == IntPtr.Zero)
					id_getDeviceAddress = JNIEnv.GetMethodID (class_ref, "getDeviceAddress", "()Ljava/lang/String;");
				try {

					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getDeviceAddress), JniHandleOwnership.TransferLocalRef);
					else
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getDeviceAddress", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		#pragma warning disable 0169
		static Delegate cb_getReadingStatus;
		#pragma warning restore 0169
		static IntPtr id_getReadingStatus;
		static Delegate GetGetReadingStatusHandler ()
		{
			if (cb_getReadingStatus == null)
				cb_getReadingStatus = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_GetReadingStatus);
			return cb_getReadingStatus;
		}

		static bool n_GetReadingStatus (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.ReadingStatus;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='getReadingStatus' and count(parameter)=0]"
		public virtual bool ReadingStatus {
			[Register ("getReadingStatus", "()Z", "GetGetReadingStatusHandler")]
			get {
				if (id_getReadingStatus == IntPtr.Zero)
					id_getReadingStatus = JNIEnv.GetMethodID (class_ref, "getReadingStatus", "()Z");
				try {

					// The Java boolean comes back as a managed bool directly, so nothing is
					// released afterward.
					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_getReadingStatus);
					else
						return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getReadingStatus", "()Z"));
				} finally {
				}
			}
		}

		#pragma warning disable 0169
		static Delegate cb_Initialize;
		#pragma warning restore 0169
		static IntPtr id_Initialize;
		static Delegate GetInitializeHandler ()
		{
			if (cb_Initialize == null)
				cb_Initialize = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_Initialize);
			return cb_Initialize;
		}

		/// <summary>
		/// Java calls of Initialize reach here only for subclasses that override it; the override's
		/// bool result is passed back to Java as it is.
		/// </summary>
		static bool n_Initialize (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.Initialize ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='Initialize' and count(parameter)=0]"
		[Register ("Initialize", "()Z", "GetInitializeHandler")]
		public virtual bool Initialize ()
		{
			if (id_Initialize == IntPtr.Zero)
				id_Initialize = JNIEnv.GetMethodID (class_ref, "Initialize", "()Z");
			try {

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod (Handle, id_Initialize);
				else
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "Initialize", "()Z"));
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_SetAutoDisconnect_Z;
		#pragma warning restore 0169
		static IntPtr id_SetAutoDisconnect_Z;
		static Delegate GetSetAutoDisconnect_ZHandler ()
		{
			if (cb_SetAutoDisconnect_Z == null)
				cb_SetAutoDisconnect_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetAutoDisconnect_Z);
			return cb_SetAutoDisconnect_Z;
		}

		/// <summary>
		/// The flag arrives already as a managed bool, so the handler only needs to find the peer
		/// before forwarding it.
		/// </summary>
		static void n_SetAutoDisconnect_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAutoDisconnect (p0);
		}

		[Register ("SetAutoDisconnect", "(Z)V", "GetSetAutoDisconnect_ZHandler")]
		public virtual void SetAutoDisconnect (bool p0)
		{
			if (id_SetAutoDisconnect_Z == IntPtr.Zero)
				id_SetAutoDisconnect_Z = JNIEnv.GetMethodID (class_ref, "SetAutoDisconnect", "(Z)V");
			try {
				// A one-element argument array carries the flag, matching the single Z in the (Z)V
				// descriptor.
				JValue[] __args = new JValue [1];
				__args [0] = new JValue (p0);

				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_SetAutoDisconnect_Z, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "SetAutoDisconnect", "(Z)V"), __args);
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_StartScanning;
		#pragma warning restore 0169
		static IntPtr id_StartScanning;
		static Delegate GetStartScanningHandler ()
		{
			if (cb_StartScanning == null)
				cb_StartScanning = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_StartScanning);
			return cb_StartScanning;
		}

		static void n_StartScanning (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.StartScanning ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='StartScanning' and count(parameter)=0]"
		[Register ("StartScanning", "()V", "GetStartScanningHandler")]
		public virtual void StartScanning ()
		{
			if (id_StartScanning == IntPtr.Zero)
				id_StartScanning = JNIEnv.GetMethodID (class_ref, "StartScanning", "()V");
			try {

				// This takes no arguments and passes none, unlike scan(boolean), which is a
				// separate Java method below.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_StartScanning);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "StartScanning", "()V"));
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_StopScanning;
		#pragma warning restore 0169
		static IntPtr id_StopScanning;
		static Delegate GetStopScanningHandler ()
		{
			if (cb_StopScanning == null)
				cb_StopScanning = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_StopScanning);
			return cb_StopScanning;
		}

		static void n_StopScanning (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.StopScanning ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='StopScanning' and count(parameter)=0]"
		[Register ("StopScanning", "()V", "GetStopScanningHandler")]
		public virtual void StopScanning ()
		{
			if (id_StopScanning == IntPtr.Zero)
				id_StopScanning = JNIEnv.GetMethodID (class_ref, "StopScanning", "()V");
			try {

				// Void calls return nothing, so each branch only dispatches; the empty finally has
				// nothing to release.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_StopScanning);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "StopScanning", "()V"));
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_close;
		#pragma warning restore 0169
		static IntPtr id_close;
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Close);
			return cb_close;
		}

		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Close ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='close' and count(parameter)=0]"
		[Register ("close", "()V", "GetCloseHandler")]
		public virtual void Close ()
		{
			// The Java name is lower-case close while the managed method is Close; the lookup and
			// the Register attribute both use the Java spelling.
			if (id_close == IntPtr.Zero)
				id_close = JNIEnv.GetMethodID (class_ref, "close", "()V");
			try {

				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_close);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "close", "()V"));
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_connect_Ljava_lang_String_;
		#pragma warning restore 0169
		static IntPtr id_connect_Ljava_lang_String_;
		static Delegate GetConnect_Ljava_lang_String_Handler ()
		{
			if (cb_connect_Ljava_lang_String_ == null)
				cb_connect_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Connect_Ljava_lang_String_);
			return cb_connect_Ljava_lang_String_;
		}

		/// <summary>
		/// The incoming string handle belongs to the Java caller, so it is read with DoNotTransfer
		/// and not released here.
		/// </summary>
		static bool n_Connect_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			return __this.Connect (p0);
		}

		[Register ("connect", "(Ljava/lang/String;)Z", "GetConnect_Ljava_lang_String_Handler")]
		public virtual bool Connect (string p0)
		{
			if (id_connect_Ljava_lang_String_ == IntPtr.Zero)
				id_connect_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "connect", "(Ljava/lang/String;)Z");
			// The managed string becomes a Java string local reference for this call only; the
			// finally deletes it whatever the call returns or throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue[] __args = new JValue [1];
				// Passed by its Java handle to match the (Ljava/lang/String;)Z descriptor; the
				// boolean result goes straight back to the caller.
				__args [0] = new JValue (native_p0);

				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod (Handle, id_connect_Ljava_lang_String_, __args);
				else
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "connect", "(Ljava/lang/String;)Z"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		#pragma warning disable 0169
		static Delegate cb_disconnect;
		#pragma warning restore 0169
		static IntPtr id_disconnect;
		static Delegate GetDisconnectHandler ()
		{
			if (cb_disconnect == null)
				cb_disconnect = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Disconnect);
			return cb_disconnect;
		}

		static void n_Disconnect (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Disconnect ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='disconnect' and count(parameter)=0]"
		[Register ("disconnect", "()V", "GetDisconnectHandler")]
		public virtual void Disconnect ()
		{
			if (id_disconnect == IntPtr.Zero)
				id_disconnect = JNIEnv.GetMethodID (class_ref, "disconnect", "()V");
			try {

				// Disconnect and Close are separate Java methods (disconnect and close), and each
				// is bound with its own cached ID.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_disconnect);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "disconnect", "()V"));
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_getSystemId;
		#pragma warning restore 0169
		static IntPtr id_getSystemId;
		static Delegate GetGetSystemIdHandler ()
		{
			if (cb_getSystemId == null)
				cb_getSystemId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSystemId);
			return cb_getSystemId;
		}

		/// <summary>
		/// NewArray creates a Java byte array from the managed bytes the virtual GetSystemId
		/// returns, and that array becomes the value Java receives.
		/// </summary>
		static IntPtr n_GetSystemId (IntPtr jnienv, IntPtr native__this)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.GetSystemId ());
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.obbetec.android.ble']/class[@name='PivotalTrackerIdentifier']/method[@name='getSystemId' and count(parameter)=0]"
		[Register ("getSystemId", "()[B", "GetGetSystemIdHandler")]
		public virtual byte[] GetSystemId ()
		{
			if (id_getSystemId == IntPtr.Zero)
				id_getSystemId = JNIEnv.GetMethodID (class_ref, "getSystemId", "()[B");
			try {

				// GetArray turns the returned Java byte[] into a managed array of element type
				// byte and releases its local reference; the cast is needed because GetArray
				// returns a general array.
				if (GetType () == ThresholdType)
					return (byte[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod (Handle, id_getSystemId), JniHandleOwnership.TransferLocalRef, typeof (byte));
				else
					return (byte[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSystemId", "()[B")), JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_readCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_;
		#pragma warning restore 0169
		static IntPtr id_readCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_;
		static Delegate GetReadCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_Handler ()
		{
			if (cb_readCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_ == null)
				cb_readCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ReadCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_);
			return cb_readCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_;
		}

		/// <summary>
		/// Receives the BluetoothGattCharacteristic overload of readCharacteristic. It is told
		/// apart from the UUID overload by its own handler name and JNI descriptor.
		/// </summary>
		static void n_ReadCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The characteristic handle belongs to the Java caller, so it is wrapped in a managed
			// peer with DoNotTransfer instead of being taken over.
			global::Android.Bluetooth.BluetoothGattCharacteristic p0 = global::Java.Lang.Object.GetObject<global::Android.Bluetooth.BluetoothGattCharacteristic> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ReadCharacteristic (p0);
		}

		[Register ("readCharacteristic", "(Landroid/bluetooth/BluetoothGattCharacteristic;)V", "GetReadCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_Handler")]
		public virtual void ReadCharacteristic (global::Android.Bluetooth.BluetoothGattCharacteristic p0)
		{
			// Both overloads share the Java name readCharacteristic, so only the descriptor string
			// picks this one; each overload keeps its own cached ID.
			if (id_readCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_ == IntPtr.Zero)
				id_readCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_ = JNIEnv.GetMethodID (class_ref, "readCharacteristic", "(Landroid/bluetooth/BluetoothGattCharacteristic;)V");
			try {
				JValue[] __args = new JValue [1];
				// The characteristic is passed by its Java handle in the single argument slot.
				__args [0] = new JValue (p0);

				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_readCharacteristic_Landroid_bluetooth_BluetoothGattCharacteristic_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "readCharacteristic", "(Landroid/bluetooth/BluetoothGattCharacteristic;)V"), __args);
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_readCharacteristic_Ljava_util_UUID_Ljava_util_UUID_;
		#pragma warning restore 0169
		static IntPtr id_readCharacteristic_Ljava_util_UUID_Ljava_util_UUID_;
		static Delegate GetReadCharacteristic_Ljava_util_UUID_Ljava_util_UUID_Handler ()
		{
			if (cb_readCharacteristic_Ljava_util_UUID_Ljava_util_UUID_ == null)
				cb_readCharacteristic_Ljava_util_UUID_Ljava_util_UUID_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_ReadCharacteristic_Ljava_util_UUID_Ljava_util_UUID_);
			return cb_readCharacteristic_Ljava_util_UUID_Ljava_util_UUID_;
		}

		static void n_ReadCharacteristic_Ljava_util_UUID_Ljava_util_UUID_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Both UUID handles are wrapped without taking ownership and passed on in the order
			// Java supplied them.
			global::Java.Util.UUID p0 = global::Java.Lang.Object.GetObject<global::Java.Util.UUID> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Java.Util.UUID p1 = global::Java.Lang.Object.GetObject<global::Java.Util.UUID> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.ReadCharacteristic (p0, p1);
		}

		[Register ("readCharacteristic", "(Ljava/util/UUID;Ljava/util/UUID;)V", "GetReadCharacteristic_Ljava_util_UUID_Ljava_util_UUID_Handler")]
		public virtual void ReadCharacteristic (global::Java.Util.UUID p0, global::Java.Util.UUID p1)
		{
			if (id_readCharacteristic_Ljava_util_UUID_Ljava_util_UUID_ == IntPtr.Zero)
				id_readCharacteristic_Ljava_util_UUID_Ljava_util_UUID_ = JNIEnv.GetMethodID (class_ref, "readCharacteristic", "(Ljava/util/UUID;Ljava/util/UUID;)V");
			try {
				JValue[] __args = new JValue [2];
				// Argument order follows the descriptor, first UUID then second; swapping them
				// would send each value in the other's place.
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);

				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_readCharacteristic_Ljava_util_UUID_Ljava_util_UUID_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "readCharacteristic", "(Ljava/util/UUID;Ljava/util/UUID;)V"), __args);
			} finally {
			}
		}

		#pragma warning disable 0169
		static Delegate cb_scan_Z;
		#pragma warning restore 0169
		static IntPtr id_scan_Z;
		static Delegate GetScan_ZHandler ()
		{
			if (cb_scan_Z == null)
				cb_scan_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_Scan_Z);
			return cb_scan_Z;
		}

		/// <summary>
		/// Forwards a bool in the same way as SetAutoDisconnect, but for the lower-case Java scan
		/// method, which is distinct from StartScanning.
		/// </summary>
		static void n_Scan_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			Com.Obbetec.Android.Ble.PivotalTrackerIdentifier __this = global::Java.Lang.Object.GetObject<Com.Obbetec.Android.Ble.PivotalTrackerIdentifier> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Scan (p0);
		}

		[Register ("scan", "(Z)V", "GetScan_ZHandler")]
		public virtual void Scan (bool p0)
		{
			if (id_scan_Z == IntPtr.Zero)
				id_scan_Z = JNIEnv.GetMethodID (class_ref, "scan", "(Z)V");
			try {
				JValue[] __args = new JValue [1];
				__args [0] = new JValue (p0);

				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_scan_Z, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "scan", "(Z)V"), __args);
			} finally {
			}
		}

	}
}
