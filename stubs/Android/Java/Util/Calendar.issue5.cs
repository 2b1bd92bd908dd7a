// Stand-in for Java.Util.Calendar (Xamarin.Android): a point in time, in milliseconds since 1970 UTC.
using System;

namespace Java.Util
{
	public partial class Calendar : Java.Lang.Object
	{
		public static Calendar Instance => new Calendar { TimeInMillis = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };

		public virtual long TimeInMillis { get; set; }
	}
}
