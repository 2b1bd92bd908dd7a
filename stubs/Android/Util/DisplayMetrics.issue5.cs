// Stand-in for Android.Util.DisplayMetrics (Xamarin.Android): a medium-density (160 dpi) screen.
namespace Android.Util
{
	public partial class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 1f;
	}
}
