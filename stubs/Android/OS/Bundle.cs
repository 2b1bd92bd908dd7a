// Stand-in for Android.OS.Bundle (Xamarin.Android).
namespace Android.OS
{
	public sealed partial class Bundle : Java.Lang.Object
	{
	}
}
