// Stand-in for Android.Graphics.Canvas (Xamarin.Android): drawing calls are counted, nothing is drawn.
namespace Android.Graphics
{
	public partial class Canvas : Java.Lang.Object
	{
		public Canvas()
		{
		}

		public Canvas(Bitmap bitmap)
		{
			Width = bitmap.Width;
			Height = bitmap.Height;
		}

		public int Width { get; }
		public int Height { get; }

		/// <summary>How many drawing calls this canvas was given.</summary>
		public int DrawCalls { get; private set; }

		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) => DrawCalls++;
		public void DrawText(string text, float x, float y, Paint paint) => DrawCalls++;
		public void DrawPath(Path path, Paint paint) => DrawCalls++;
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => DrawCalls++;
		public void DrawRect(RectF rect, Paint paint) => DrawCalls++;
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) => DrawCalls++;
		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint) => DrawCalls++;
		/// <summary>
		/// This always returns true and keeps no clip, whereas Android's ClipPath returns whether
		/// the resulting clip is non-empty and limits later drawing to it.
		/// </summary>
		public bool ClipPath(Path path) => true;
	}
}
