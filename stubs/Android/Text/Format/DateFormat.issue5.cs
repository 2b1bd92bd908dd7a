// Stand-in for Android.Text.Format.DateFormat.Is24HourFormat (Xamarin.Android): the host culture's
// time format.
using System.Globalization;

namespace Android.Text.Format
{
	public partial class DateFormat : Java.Lang.Object
	{
		public static bool Is24HourFormat(Android.Content.Context context)
		{
			return CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");
		}
	}
}
