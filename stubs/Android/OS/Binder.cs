// Stand-in for Android.OS.IBinder and Binder (Xamarin.Android): a bound service's handle, passed as is.
namespace Android.OS
{
	public partial interface IBinder : Android.Runtime.IJavaObject
	{
	}

	public partial class Binder : Java.Lang.Object, IBinder
	{
	}
}
