// Stand-in for Java.Lang.Throwable, Exception, RuntimeException and IllegalArgumentException
// (Xamarin.Android): Java exceptions are C# exceptions that Java can hold.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Throwable : System.Exception, IJavaObject
	{
		IntPtr handle;

		public Throwable()
		{
		}

		public Throwable(string message) : base(message)
		{
		}

		public IntPtr Handle {
			get {
				// The Java peer is made on the first read of Handle here; Xamarin.Android makes it
				// in the constructor.
				if (handle == IntPtr.Zero)
					JNIEnv.AttachPeer(this, ref handle);
				return handle;
			}
		}

		public void Dispose()
		{
			if (handle != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef(handle);
			handle = IntPtr.Zero;
		}
	}

	public partial class Exception : Throwable
	{
		public Exception()
		{
		}

		public Exception(string message) : base(message)
		{
		}
	}

	public partial class RuntimeException : Exception
	{
		public RuntimeException()
		{
		}

		public RuntimeException(string message) : base(message)
		{
		}
	}

	public partial class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException()
		{
		}

		public IllegalArgumentException(string message) : base(message)
		{
		}
	}
}
