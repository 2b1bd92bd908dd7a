// Stand-in for Android.Widget.ImageView (Xamarin.Android): the bitmap it shows.
namespace Android.Widget
{
	public partial class ImageView : Android.Views.View
	{
		public ImageView(Android.Content.Context context) : base(context)
		{
		}

		public Android.Graphics.Bitmap Bitmap { get; private set; }

		public virtual void SetImageBitmap(Android.Graphics.Bitmap bm)
		{
			Bitmap = bm;
		}
	}
}
