// Stand-in for Android.Views.MotionEvent and KeyEvent (Xamarin.Android): the host's touch and key input.
namespace Android.Views
{
	public partial class MotionEvent : Java.Lang.Object
	{
		readonly float x, y;

		MotionEvent(MotionEventActions action, float x, float y, long eventTime)
		{
			Action = action;
			this.x = x;
			this.y = y;
			EventTime = eventTime;
		}

		/// <summary>Host-facing (and Android's): a touch event at (x, y) in the view's coordinates.</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
			=> new MotionEvent(action, x, y, eventTime);

		public MotionEventActions Action { get; }
		public long EventTime { get; }

		public float GetX() => x;
		public float GetY() => y;

		public void Recycle()
		{
		}
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
	}

	public partial class KeyEvent : Java.Lang.Object
	{
		/// <summary>Host-facing (and Android's): a key event.</summary>
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
	}

	public enum Keycode
	{
		Back = 4,
		Enter = 66,
		Del = 67,
		Menu = 82,
	}
}
