// Stand-in for Android.OS.Handler, Handler.ICallback and Message (Xamarin.Android).
using System;

namespace Android.OS
{
	public partial class Handler : Java.Lang.Object
	{
		readonly ICallback callback;

		/// <summary>On the current thread's looper; a thread without one (a test's thread) gets the main looper.</summary>
		public Handler () : this (Looper.MyLooper () ?? Looper.MainLooper)
		{
		}

		public Handler (ICallback callback) : this ()
		{
			this.callback = callback;
		}

		public Handler (Looper looper)
		{
			Looper = looper;
		}

		public Looper Looper { get; private set; }

		public partial interface ICallback : Android.Runtime.IJavaObject
		{
			bool HandleMessage (Message msg);
		}

		public virtual void HandleMessage (Message msg)
		{
		}

		public void DispatchMessage (Message msg)
		{
			if (callback != null && callback.HandleMessage (msg))
				return;
			HandleMessage (msg);
		}

		public bool Post (Action action) => PostDelayed (action, 0);

		public bool PostDelayed (Action action, long delayMillis)
		{
			// Returns true even after the looper quit, where Android returns false.
			Looper.Enqueue (action, delayMillis);
			return true;
		}

		public bool SendMessage (Message msg) => SendMessageDelayed (msg, 0);

		public bool SendMessageDelayed (Message msg, long delayMillis)
		{
			// A message sent twice is queued twice here; Android throws IllegalStateException for
			// a message already in use.
			msg.Target = this;
			Looper.Enqueue (msg.Dispatch, delayMillis);
			return true;
		}

		public bool SendEmptyMessage (int what) => SendMessage (ObtainMessage (what));

		public Message ObtainMessage (int what) => new Message { Target = this, What = what };

		public Message ObtainMessage (int what, Java.Lang.Object obj) => new Message { Target = this, What = what, Obj = obj };

	}

	public sealed partial class Message : Java.Lang.Object
	{
		public int What { get; set; }
		public Java.Lang.Object Obj { get; set; }
		public Handler Target { get; set; }

		public void SendToTarget () => Target.SendMessage (this);

		internal void Dispatch () => Target.DispatchMessage (this);
	}
}
