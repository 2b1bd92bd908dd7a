// Stand-in for Android.Graphics.Bitmap and BitmapFactory (Xamarin.Android): what MediaStore calls.
using System;
using System.IO;

namespace Android.Graphics
{
	public sealed partial class Bitmap : Java.Lang.Object
	{
	}

	public partial class BitmapFactory : Java.Lang.Object
	{
		public static Bitmap DecodeStream (Stream stream) => throw new NotSupportedException ("Bitmaps are read by the graphics stand-in");
	}
}
