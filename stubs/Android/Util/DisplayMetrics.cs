// Stand-in for Android.Util.DisplayMetrics (Xamarin.Android): the stand-in host's screen, 720x1280 at xhdpi.
namespace Android.Util
{
	public partial class DisplayMetrics : Java.Lang.Object
	{
		internal static readonly DisplayMetrics Screen = new DisplayMetrics ();

		public int WidthPixels { get; set; } = 720;
		public int HeightPixels { get; set; } = 1280;
		public float Density { get; set; } = 2f;
	}
}
