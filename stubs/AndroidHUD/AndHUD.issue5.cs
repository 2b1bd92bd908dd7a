// Stand-in for AndroidHUD.AndHUD and MaskType (AndroidHUD component): the HUD's text stays on the
// screen until it is dismissed.
using System;
using Android.Content;

namespace AndroidHUD
{
	public enum MaskType
	{
		None = 1,
		Clear = 2,
		Black = 3,
	}

	public partial class AndHUD
	{
		static readonly AndHUD shared = new AndHUD();

		public static AndHUD Shared => shared;

		/// <summary>The text on the screen, or null when no HUD is shown.</summary>
		public string Status { get; private set; }

		public bool IsShowing { get; private set; }

		public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
		{
			Status = status;
			IsShowing = true;
		}

		public void Dismiss(Context context = null)
		{
			Status = null;
			IsShowing = false;
		}
	}
}
