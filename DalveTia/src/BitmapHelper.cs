/*
 * Static bitmap and colour utilities for circular cropping, rotation and darkening.
 */
using Android.Graphics;
using System;
using Android.Runtime;

namespace DalveTia
{
	public static class BitmapHelper
	{
		/// <summary>
		/// Stretches the whole source into a width-by-height bitmap that is clipped to a circle, so
		/// the corners stay transparent. With the 150 defaults the circle is centred at 74.5, 74.5
		/// with radius 75.
		/// </summary>
		public static Bitmap getRoundedShape(Bitmap scaleBitmapImage, int width=150, int heigth=150) {
			int targetWidth = width;
			int targetHeight = heigth;

			Bitmap targetBitmap = Bitmap.CreateBitmap(targetWidth, targetHeight,Bitmap.Config.Argb8888);

			Canvas canvas = new Canvas(targetBitmap);
			var path = new Path();
			path.AddCircle(((float) targetWidth - 1) / 2,((float) targetHeight - 1) / 2, Math.Min(((float) targetWidth),((float) targetHeight)) / 2, Path.Direction.Ccw);
			canvas.ClipPath(path);
			Bitmap sourceBitmap = scaleBitmapImage;
			canvas.DrawBitmap(sourceBitmap, new Rect(0, 0, sourceBitmap.Width, sourceBitmap.Height), new Rect(0, 0, targetWidth, targetHeight), null);
			return targetBitmap;
		}

		public static Bitmap rotate(Bitmap source, float angle)
		{
			Matrix matrix = new Matrix ();
			matrix.PostRotate(angle); 

			return Bitmap.CreateBitmap (source, 0, 0, source.Width, source.Height, matrix, false);
		}

		/// <summary>
		/// Scales the HSV value by 0.75 while keeping hue and saturation, so a value of 0.8 becomes
		/// 0.6.
		/// </summary>
		public static Color GetDarkerColor(Color color)
		{
			var hsv = new float[3];
			Color.ColorToHSV(color, hsv);
			hsv[2] *= 0.75f;
			return Color.HSVToColor(hsv);
		}
	}
}
