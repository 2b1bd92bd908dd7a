// Stand-in for Java.Util.Concurrent.TimeUnit (Xamarin.Android): the units the app converts between.
namespace Java.Util.Concurrent
{
	public sealed partial class TimeUnit : Java.Lang.Object
	{
		readonly long nanos;

		TimeUnit(long nanos)
		{
			this.nanos = nanos;
		}

		public static TimeUnit Milliseconds { get; } = new TimeUnit(1000000L);
		public static TimeUnit Days { get; } = new TimeUnit(86400000000000L);

		/// <summary>The duration in this unit: to a coarser unit it is cut toward zero, to a finer one
		/// it stops at long's range, as in Java.</summary>
		public long Convert(long sourceDuration, TimeUnit sourceUnit)
		{
			if (sourceUnit.nanos <= nanos)
				return sourceDuration / (nanos / sourceUnit.nanos);
			long ratio = sourceUnit.nanos / nanos;
			if (sourceDuration > long.MaxValue / ratio)
				return long.MaxValue;
			if (sourceDuration < long.MinValue / ratio)
				return long.MinValue;
			return sourceDuration * ratio;
		}
	}
}
