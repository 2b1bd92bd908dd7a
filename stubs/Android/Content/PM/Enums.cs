// Stand-in for Android.Content.PM's ScreenOrientation and ConfigChanges (Xamarin.Android).
using System;

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Landscape = 0,
		Portrait = 1,
	}

	[Flags]
	public enum ConfigChanges
	{
		Locale = 4,
	}
}
