// Stand-in for Android.Graphics.Bitmap and BitmapFactory (Xamarin.Android): an image's size; PNG
// data is decoded as far as its header.
using System;

namespace Android.Graphics
{
	public sealed partial class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (dstWidth <= 0 || dstHeight <= 0)
				throw new ArgumentException("width and height must be > 0");
			return new Bitmap(dstWidth, dstHeight);
		}
	}

	public partial class BitmapFactory : Java.Lang.Object
	{
		static readonly byte[] pngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		/// <summary>Null when the data is not an image it can read, as Android answers.</summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			if (data == null || length < 24 || offset + length > data.Length)
				return null;
			for (int i = 0; i < pngSignature.Length; i++)
				if (data[offset + i] != pngSignature[i])
					return null;
			int width = (data[offset + 16] << 24) | (data[offset + 17] << 16) | (data[offset + 18] << 8) | data[offset + 19];
			int height = (data[offset + 20] << 24) | (data[offset + 21] << 16) | (data[offset + 22] << 8) | data[offset + 23];
			return width > 0 && height > 0 ? new Bitmap(width, height) : null;
		}
	}
}
