// Stand-in for Android.Widget.ImageView and ImageButton (Xamarin.Android): keeps what it shows (resource, bitmap, uri).
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class ImageView : View
	{
		protected internal override string ScreenState => Drawable == null ? null : "image=" + ImageSource;

		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Drawable Drawable { get; private set; }
		public Color? ColorFilter { get; private set; }

		/// <summary>What the image shows, for the host's screen text.</summary>
		public string ImageSource => Drawable?.Describe();

		public void SetImageResource(int resId) => Drawable = new ResourceDrawable(resId);

		public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(null, bm);

		public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

		/// <summary>Stand-in only: an image named by its file path or URL (as an image loader shows it, undecoded).</summary>
		public void SetImageSource(string source) => Drawable = source == null ? null : new ResourceDrawable(source);

		public void SetColorFilter(Color color) => ColorFilter = color;

		public void ClearColorFilter() => ColorFilter = null;

		internal override void ReadAttributes(LayoutAttributeSet attrs)
		{
			base.ReadAttributes(attrs);
			if (attrs.Android("src") != null)
				Drawable = new ResourceDrawable(attrs.Android("src"));
		}
	}

	public partial class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}

		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
