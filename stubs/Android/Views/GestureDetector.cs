// Stand-in for Android.Views.GestureDetector (Xamarin.Android): tells taps and flings from the touch events it is given.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
	public partial class GestureDetector : Java.Lang.Object
	{
		const float MinFlingVelocity = 50f;
		readonly IOnGestureListener listener;
		MotionEvent down;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			this.listener = listener;
		}

		public GestureDetector(IOnGestureListener listener) : this(null, listener)
		{
		}

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action) {
			case MotionEventActions.Down:
				down = e;
				return listener.OnDown(e);
			case MotionEventActions.Move:
				// Distances here run from the down event, whereas Android gives them since the
				// previous scroll event.
				return down != null && listener.OnScroll(down, e, down.GetX() - e.GetX(), down.GetY() - e.GetY());
			case MotionEventActions.Up:
				if (down == null)
					return false;
				var start = down;
				down = null;
				float seconds = Math.Max(e.EventTime - start.EventTime, 1) / 1000f;
				float vx = (e.GetX() - start.GetX()) / seconds, vy = (e.GetY() - start.GetY()) / seconds;
				// Velocity here is the average from down to up, not Android's tracked velocity,
				// and OnLongPress and OnShowPress never fire.
				if (Math.Abs(vx) > MinFlingVelocity || Math.Abs(vy) > MinFlingVelocity)
					return listener.OnFling(start, e, vx, vy);
				return listener.OnSingleTapUp(e);
			}
			return false;
		}

		public partial interface IOnGestureListener : IJavaObject
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public partial class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual void OnLongPress(MotionEvent e)
			{
			}

			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
			public virtual void OnShowPress(MotionEvent e)
			{
			}

			public virtual bool OnSingleTapUp(MotionEvent e) => false;
		}
	}
}
