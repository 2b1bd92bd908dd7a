// Stand-in for Android.App's enums (Xamarin.Android).
using System;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1,
	}

	[Flags]
	public enum ActionBarDisplayOptions
	{
		/// <summary>
		/// Android also defines UseLogo (1) and HomeAsUp (4); this stub has neither.
		/// </summary>
		ShowHome = 2,
		ShowTitle = 8,
		ShowCustom = 16,
	}

	public enum ActionBarNavigationMode
	{
		Standard = 0,
		Tabs = 2,
	}

	public enum AlarmType
	{
		Rtc = 1,
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x08000000,
	}

	public enum ProgressDialogStyle
	{
		Spinner = 0,
		Horizontal = 1,
	}

	[Flags]
	public enum StartCommandFlags
	{
		Redelivery = 1,
		Retry = 2,
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1,
	}

	public enum Importance
	{
		Foreground = 100,
		Service = 300,
		Background = 400,
		Empty = 500,
	}
}
