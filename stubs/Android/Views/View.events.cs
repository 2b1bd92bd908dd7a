// Stand-in for Android.Views.View's events and listeners (Xamarin.Android): raised when the host's input says so.
using System;
using Android.Runtime;

namespace Android.Views
{
	public partial class View
	{
		IOnClickListener clickListener;
		IOnLongClickListener longClickListener;

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<KeyEventArgs> KeyPress;

		public void SetOnClickListener(IOnClickListener l)
		{
			clickListener = l;
			Clickable = true;
		}

		public void SetOnLongClickListener(IOnLongClickListener l)
		{
			longClickListener = l;
			LongClickable = true;
		}

		/// <summary>Host-facing (and Android's): a tap on the view; raises Click. False when nothing listens.</summary>
		public virtual bool PerformClick()
		{
			if (!Enabled)
				return false;
			bool handled = false;
			if (clickListener != null) {
				clickListener.OnClick(this);
				handled = true;
			}
			if (Click != null) {
				Click(this, EventArgs.Empty);
				handled = true;
			}
			return handled;
		}

		/// <summary>Host-facing (and Android's): a long press on the view; calls the long-click listener.</summary>
		public virtual bool PerformLongClick()
		{
			if (!Enabled)
				return false;
			return longClickListener != null && longClickListener.OnLongClick(this);
		}

		/// <summary>Host-facing (and Android's): a touch event; raises Touch, then (unless handled) OnTouchEvent.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (Touch != null) {
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Up && Enabled && (Clickable || Click != null || clickListener != null))
				return PerformClick();
			return false;
		}

		/// <summary>Host-facing (and Android's): a key press; raises KeyPress. True when handled.</summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (KeyPress != null) {
				var args = new KeyEventArgs(true, e.KeyCode, e);
				KeyPress(this, args);
				if (args.Handled)
					return true;
			}
			return false;
		}

		public partial interface IOnClickListener : IJavaObject
		{
			void OnClick(View v);
		}

		public partial interface IOnLongClickListener : IJavaObject
		{
			bool OnLongClick(View v);
		}

		public partial interface IOnTouchListener : IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public partial class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public partial class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
			{
				Handled = handled;
				KeyCode = keyCode;
				Event = e;
			}

			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}
	}
}
