// Stand-in for Android.OS.Handler (Xamarin.Android), only what issue 6b's views need: posts work to a Looper's queue.
using System;

namespace Android.OS
{
	public partial class Handler : Java.Lang.Object
	{
		readonly Looper looper;

		public Handler() : this(Looper.MainLooper)
		{
		}

		public Handler(Looper looper)
		{
			this.looper = looper;
		}

		public bool Post(Action action) => looper.Enqueue(action, 0);

		public bool PostDelayed(Action action, long delayMillis) => looper.Enqueue(action, delayMillis);
	}
}
