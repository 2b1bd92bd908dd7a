// Stand-in for the AndroidHUD component (AndHUD, MaskType): the HUD's text stays on the screen until it is dismissed
// (or its timeout runs out); the host prints it and can tap it.
using System;
using Android.Content;
using Android.OS;

namespace AndroidHUD
{
	public partial class AndHUD
	{
		static readonly AndHUD shared = new AndHUD();
		int shown;

		public static AndHUD Shared => shared;

		/// <summary>Host-facing: the HUD's text while it shows (empty for a HUD without text), else null.</summary>
		public string Status { get; private set; }

		public bool IsShowing => Status != null;

		/// <summary>Host-facing: the HUD's mask (Black dims the screen; Clear and Black block taps on it).</summary>
		public MaskType CurrentMaskType { get; private set; }

		public int CurrentProgress { get; private set; } = -1;

		Action clickCallback, cancelCallback;

		public void Show(Context context, string statusText = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
		{
			int thisShow;
			lock (this) {
				thisShow = ++shown;
				Status = statusText ?? "";
				CurrentProgress = progress;
				CurrentMaskType = maskType;
				this.clickCallback = clickCallback;
				this.cancelCallback = cancelCallback;
			}
			if (timeout != null)
				new Handler(Looper.MainLooper).PostDelayed(() => {
					if (thisShow == shown)
						Dismiss(context);
				}, (long)timeout.Value.TotalMilliseconds);
		}

		public void Dismiss(Context context = null)
		{
			lock (this) {
				Status = null;
				CurrentProgress = -1;
				clickCallback = cancelCallback = null;
			}
		}

		/// <summary>Host-facing: a tap on the HUD runs its click callback; true when it had one.</summary>
		public bool Tap()
		{
			var callback = clickCallback;
			callback?.Invoke();
			return callback != null;
		}

		/// <summary>Host-facing: back while the HUD shows runs its cancel callback; true when it had one.</summary>
		public bool Cancel()
		{
			var callback = cancelCallback;
			callback?.Invoke();
			return callback != null;
		}
	}

	public enum MaskType
	{
		None = 1,
		Clear = 2,
		Black = 3,
	}
}
