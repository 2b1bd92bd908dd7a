// Stand-in for Android.Content.Res.Configuration (Xamarin.Android): the device configuration.
namespace Android.Content.Res
{
	public partial class Configuration : Java.Lang.Object
	{
	}
}
