// Stand-in for Android.Widget.ProgressBar, AbsSeekBar and SeekBar (Xamarin.Android): a progress the host can set
// on a SeekBar as the user's drag (ProgressChanged with fromUser = true).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public partial class ProgressBar : View
	{
		protected internal override string ScreenState => $"progress={Progress}/{Max}";

		int progress, max = 100;

		public ProgressBar(Context context) : base(context)
		{
		}

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int Max
		{
			get => max;
			set {
				max = Math.Max(value, 0);
				if (progress > max)
					SetProgress(max, false);
			}
		}

		public int Progress
		{
			get => progress;
			set => SetProgress(value, false);
		}

		internal void SetProgress(int value, bool fromUser)
		{
			value = Math.Clamp(value, 0, max);
			if (value == progress)
				return;
			progress = value;
			OnProgressChanged(fromUser);
		}

		internal virtual void OnProgressChanged(bool fromUser)
		{
		}

		internal override void ReadAttributes(LayoutAttributeSet attrs)
		{
			base.ReadAttributes(attrs);
			if (attrs.Android("max") != null)
				max = ParseInt(attrs.AndroidResolved("max"), max);
			if (attrs.Android("progress") != null)
				progress = Math.Clamp(ParseInt(attrs.AndroidResolved("progress"), 0), 0, max);
		}
	}

	public abstract partial class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context context) : base(context)
		{
		}

		protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// The increment is fixed at 1 here and never adjusted. Android derives it from Max, at
		/// about a twentieth, and recomputes it when Max changes.
		/// </summary>
		public int KeyProgressIncrement { get; set; } = 1;
	}

	public partial class SeekBar : AbsSeekBar
	{
		public SeekBar(Context context) : base(context)
		{
		}

		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
		public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

		/// <summary>Host-facing: the user drags the thumb to a progress (StartTrackingTouch, ProgressChanged fromUser, StopTrackingTouch).</summary>
		public void SeekByUser(int progress)
		{
			StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
			SetProgress(progress, true);
			StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
		}

		internal override void OnProgressChanged(bool fromUser)
		{
			ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
		}

		public partial class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
			{
				SeekBar = seekBar;
				Progress = progress;
				FromUser = fromUser;
			}

			public SeekBar SeekBar { get; }
			public int Progress { get; }
			public bool FromUser { get; }
		}

		public partial class StartTrackingTouchEventArgs : EventArgs
		{
			public StartTrackingTouchEventArgs(SeekBar seekBar) => SeekBar = seekBar;
			public SeekBar SeekBar { get; }
		}

		public partial class StopTrackingTouchEventArgs : EventArgs
		{
			public StopTrackingTouchEventArgs(SeekBar seekBar) => SeekBar = seekBar;
			public SeekBar SeekBar { get; }
		}
	}
}
