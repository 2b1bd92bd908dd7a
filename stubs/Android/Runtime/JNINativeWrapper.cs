// Stand-in for Android.Runtime.JNINativeWrapper (Xamarin.Android). The stand-in JNIEnv calls the
// delegate itself and hands an exception that escapes it to AndroidEnvironment.
using System;

namespace Android.Runtime
{
	public static partial class JNINativeWrapper
	{
		public static Delegate CreateDelegate (Delegate dlg)
		{
			if (dlg == null)
				throw new ArgumentNullException (nameof (dlg));
			return dlg;
		}
	}
}
