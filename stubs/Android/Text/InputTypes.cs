// Stand-in for Android.Text.InputTypes (Xamarin.Android): the kind of text an editor takes.
using System;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		ClassDatetime = 4,
		TextVariationEmailAddress = 32,
		TextVariationPassword = 128,
		NumberFlagDecimal = 8192,
	}
}
