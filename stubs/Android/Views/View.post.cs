// Stand-in for Android.Views.View's Post/PostDelayed and animations (Xamarin.Android): work goes to the UI thread's Handler.
using System;
using Android.OS;
using Android.Views.Animations;
using Java.Lang;

namespace Android.Views
{
	public partial class View
	{
		static Handler UiHandler => new Handler(Looper.MainLooper);

		public bool Post(Action action) => UiHandler.Post(action);

		public bool Post(IRunnable action) => UiHandler.Post(action.Run);

		public bool PostDelayed(Action action, long delayMillis) => UiHandler.PostDelayed(action, delayMillis);

		public bool PostDelayed(IRunnable action, long delayMillis) => UiHandler.PostDelayed(action.Run, delayMillis);

		public Animations.Animation Animation { get; set; }

		/// <summary>Starts the animation: it runs to its end on the UI thread after its duration (no frames in between).</summary>
		public void StartAnimation(Animations.Animation animation)
		{
			Animation = animation;
			animation.Start();
			animation.RunOn(this);
		}

		public void ClearAnimation()
		{
			Animation?.Cancel();
			Animation = null;
		}

		public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
	}
}
