// Stand-in for Android.Widget.ProgressBar (Xamarin.Android).
namespace Android.Widget
{
	public partial class ProgressBar : Android.Views.View
	{
		public ProgressBar(Android.Content.Context context) : base(context)
		{
		}
	}
}
