// Stand-in for Android.Animation.ValueAnimator (Xamarin.Android): on the UI thread it gives its first value at once
// and its last value after its duration (no frames in between).
using System;
using Android.OS;

namespace Android.Animation
{
	public partial class ValueAnimator : Java.Lang.Object
	{
		int[] values;
		int run;

		public long Duration { get; private set; } = 300;
		public Java.Lang.Object AnimatedValue { get; private set; }

		public event EventHandler<AnimatorUpdateEventArgs> Update;

		public static ValueAnimator OfInt(params int[] values) => new ValueAnimator { values = values };

		public ValueAnimator SetDuration(long duration)
		{
			Duration = duration;
			return this;
		}

		public void Start()
		{
			int thisRun = ++run;
			var handler = new Handler(Looper.MainLooper);
			handler.Post(() => {
				if (thisRun == run)
					Set(values[0]);
			});
			handler.PostDelayed(() => {
				if (thisRun != run)
					return;
				Set(values[values.Length - 1]);
			}, Duration);
		}

		void Set(int value)
		{
			AnimatedValue = value;
			Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
		}

		public partial class AnimatorUpdateEventArgs : EventArgs
		{
			public AnimatorUpdateEventArgs(ValueAnimator animation) => Animation = animation;
			public ValueAnimator Animation { get; }
		}
	}
}
