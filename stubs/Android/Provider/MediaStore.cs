// Stand-in for Android.Provider.MediaStore.Images.Media (Xamarin.Android): a picked image as a bitmap.
using Android.Content;

namespace Android.Provider
{
	public sealed partial class MediaStore : Java.Lang.Object
	{
		public sealed partial class Images : Java.Lang.Object
		{
			public sealed partial class Media : Java.Lang.Object
			{
				public static Android.Graphics.Bitmap GetBitmap (ContentResolver cr, Android.Net.Uri url)
				{
					using (var stream = cr.OpenInputStream (url))
						return Android.Graphics.BitmapFactory.DecodeStream (stream);
				}
			}
		}
	}
}
