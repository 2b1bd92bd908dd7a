// Stand-in for Android.OS.Build.VERSION and BuildVersionCodes (Xamarin.Android): the host runs as API 21.
namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Kitkat = 19,
		Lollipop = 21,
	}

	public partial class Build : Java.Lang.Object
	{
		public partial class VERSION : Java.Lang.Object
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Lollipop;
		}
	}
}
