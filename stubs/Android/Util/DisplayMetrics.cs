// Stand-in for Android.Util.DisplayMetrics (Xamarin.Android): the screen of the host, 360 x 640 at density 1
// (the stand-in reads "dp" dimensions as pixels).
namespace Android.Util
{
	public partial class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 360;
		public int HeightPixels { get; set; } = 640;
		public float Density { get; set; } = 1f;
		public float ScaledDensity { get; set; } = 1f;
	}
}
