// Stand-in for Android.Views.View's events and listeners (Xamarin.Android): raised when the host's input says so.
using System;
using Android.Animation;
using Android.Runtime;
using Android.Views.Animations;

namespace Android.Views
{
	public partial class View
	{
		IOnClickListener clickListener;
		IOnLongClickListener longClickListener;
		IOnTouchListener touchListener;

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<KeyEventArgs> KeyPress;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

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

		public void SetOnTouchListener(IOnTouchListener l)
		{
			touchListener = l;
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

		/// <summary>Host-facing (and Android's): a long press on the view; raises LongClick.</summary>
		public virtual bool PerformLongClick()
		{
			if (!Enabled)
				return false;
			if (longClickListener != null)
				return longClickListener.OnLongClick(this);
			if (LongClick != null) {
				var e = new LongClickEventArgs(true);
				LongClick(this, e);
				return e.Handled;
			}
			return false;
		}

		/// <summary>Host-facing (and Android's): a touch event; the touch listener first, then OnTouchEvent.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && touchListener.OnTouch(this, e))
				return true;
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
			return OnKeyEvent(e);
		}

		internal virtual bool OnKeyEvent(KeyEvent e) => false;

		protected virtual void OnFocusChanged(bool gainFocus)
		{
			FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));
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

		public partial class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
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

		public partial class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}
	}
}
