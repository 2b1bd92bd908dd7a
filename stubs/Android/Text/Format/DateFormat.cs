// Stand-in for Android.Text.Format.DateFormat (Xamarin.Android): the device's 12/24-hour setting (the current culture's).
using System.Globalization;
using Android.Content;

namespace Android.Text.Format
{
	public partial class DateFormat : Java.Lang.Object
	{
		public static bool Is24HourFormat(Context context) => !CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("t");
	}
}
