// Stand-in for Java.Lang.Object of Xamarin.Android's Mono.Android. Every class of the stand-in is
// partial, so that its members can be added file by file.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Object : IDisposable, IJavaObject
	{
		public Object()
		{
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; protected set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
