// Stand-in for Java.Lang.IRunnable and ICharSequence (Xamarin.Android), only what issue 6b's views need.
using Android.Runtime;

namespace Java.Lang
{
	public partial interface IRunnable : IJavaObject
	{
		void Run();
	}

	public partial interface ICharSequence : IJavaObject
	{
	}
}
