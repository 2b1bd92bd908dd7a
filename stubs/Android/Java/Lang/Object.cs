// Stand-in for Java.Lang.Object of Xamarin.Android's Mono.Android. Every class of the stand-in is
// partial, so that its members can be added file by file. A C# object gets its JNI handle (to itself)
// when first handed to Java; a wrapper of a Java-side object holds a handle to that object.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Object : IDisposable, IJavaObject
	{
		IntPtr handle;
		bool wrapper;

		public Object()
		{
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			SetHandle(handle, transfer);
		}

		public IntPtr Handle {
			get {
				if (handle == IntPtr.Zero && !wrapper)
					JNIEnv.AttachPeer(this, ref handle);
				return handle;
			}
			protected set { SetHandle(value, JniHandleOwnership.DoNotTransfer); }
		}

		/// <summary>Makes this the wrapper of the Java object the handle refers to.</summary>
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			wrapper = true;
			handle = value == IntPtr.Zero ? IntPtr.Zero : JNIEnv.NewGlobalRef(value);
			JNIEnv.Release(value, transfer);
			if (handle != IntPtr.Zero)
				JNIEnv.AttachWrapper(this, handle);
		}

		static IntPtr java_lang_Object;

		/// <summary>The Java class a bound member calls nonvirtually from a C# subclass.</summary>
		protected virtual IntPtr ThresholdClass {
			get { return JNIEnv.FindClass("java/lang/Object", ref java_lang_Object); }
		}

		protected virtual Type ThresholdType {
			get { return typeof(Object); }
		}

		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return GetObject<T>(handle, transfer);
		}

		/// <summary>The C# object of a handle: the C# object itself when it was handed to Java, else the
		/// wrapper of the Java-side object (made on first use).</summary>
		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			if (handle == IntPtr.Zero)
				return null;
			object target = JNIEnv.Resolve(handle);
			if ((target as IJavaObject ?? JNIEnv.WrapperOf(target)) is T known) {
				JNIEnv.Release(handle, transfer);
				return known;
			}
			return (T)JNIEnv.CreateWrapper(typeof(T), target, handle, transfer);
		}

		public void Dispose()
		{
			Dispose(true);
			if (handle != IntPtr.Zero)
				JNIEnv.DetachWrapper(this, handle);
			handle = IntPtr.Zero;
			wrapper = true;
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
