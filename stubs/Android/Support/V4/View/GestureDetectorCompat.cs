// Stand-in for Android.Support.V4.View.GestureDetectorCompat (Xamarin.Android.Support.v4): a GestureDetector.
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
	public partial class GestureDetectorCompat : Java.Lang.Object
	{
		readonly GestureDetector detector;

		public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener)
		{
			detector = new GestureDetector(context, listener);
		}

		public bool OnTouchEvent(MotionEvent e) => detector.OnTouchEvent(e);
	}
}
