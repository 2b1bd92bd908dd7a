// Stand-in for Android.Runtime.AndroidEnvironment and RaiseThrowableEventArgs (Xamarin.Android).
using System;

namespace Android.Runtime
{
	public static partial class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Offers an exception no managed code caught (in a call from Java, or on the UI
		/// thread) to the UnhandledExceptionRaiser handlers; true when one of them handled it.</summary>
		public static bool RaiseUnhandledException (Exception exception)
		{
			var handlers = UnhandledExceptionRaiser;
			if (handlers == null)
				return false;
			var args = new RaiseThrowableEventArgs (exception);
			handlers (null, args);
			return args.Handled;
		}
	}

	public partial class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs (Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
		public bool Handled { get; set; }
	}
}
