// Stand-in for Android.OS.Build, Build.VERSION and BuildVersionCodes (Xamarin.Android).
namespace Android.OS
{
	public sealed partial class Build : Java.Lang.Object
	{
		public partial class VERSION : Java.Lang.Object
		{
			/// <summary>The API level of the stand-in host.</summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Lollipop;
		}
	}

	public enum BuildVersionCodes
	{
		Kitkat = 19,
		Lollipop = 21,
	}
}
