// Stand-in for Java.Util.Calendar (Xamarin.Android): a moment (TimeInMillis) read and changed field by
// field in the host's time zone, leniently as Java's Gregorian calendar does.
using System;

namespace Java.Util
{
	public partial class Calendar : Java.Lang.Object
	{
		public const int Year = 1;
		public const int Month = 2;
		public const int Date = 5;
		public const int DayOfMonth = 5;
		public const int DayOfYear = 6;
		public const int DayOfWeek = 7;
		public const int HourOfDay = 11;
		public const int Minute = 12;
		public const int Second = 13;
		public const int Millisecond = 14;

		protected Calendar()
		{
			TimeInMillis = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		/// <summary>A calendar set to now.</summary>
		public static Calendar GetInstance() => new Calendar();

		public static Calendar Instance => GetInstance();

		/// <summary>Milliseconds since 1970-01-01 00:00 UTC.</summary>
		public long TimeInMillis { get; set; }

		DateTime Local {
			get { return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.UnixEpoch.AddMilliseconds(TimeInMillis), TimeZoneInfo.Local), DateTimeKind.Unspecified); }
			set {
				// A wall-clock time skipped by a daylight-saving change moves forward, as in Java.
				if (TimeZoneInfo.Local.IsInvalidTime(value))
					value = value.AddHours(1);
				TimeInMillis = new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(value, TimeZoneInfo.Local)).ToUnixTimeMilliseconds();
			}
		}

		public int Get(int field)
		{
			DateTime t = Local;
			switch (field) {
			case Year: return t.Year;
			case Month: return t.Month - 1;
			case DayOfMonth: return t.Day;
			case DayOfYear: return t.DayOfYear;
			case DayOfWeek: return (int)t.DayOfWeek + 1;
			case HourOfDay: return t.Hour;
			case Minute: return t.Minute;
			case Second: return t.Second;
			case Millisecond: return t.Millisecond;
			}
			throw new ArgumentOutOfRangeException(nameof(field));
		}

		/// <summary>Sets one field (Month counts from 0, DayOfWeek from Sunday = 1); a value past the
		/// field's range carries over into the next one.</summary>
		public void Set(int field, int value)
		{
			DateTime t = Local;
			int[] f = { t.Year, t.Month - 1, t.Day, t.Hour, t.Minute, t.Second, t.Millisecond };
			switch (field) {
			case DayOfYear: Local = t.AddDays(value - t.DayOfYear); return;
			case DayOfWeek: Local = t.AddDays(value - 1 - (int)t.DayOfWeek); return;
			case Year: f[0] = value; break;
			case Month: f[1] = value; break;
			case DayOfMonth: f[2] = value; break;
			case HourOfDay: f[3] = value; break;
			case Minute: f[4] = value; break;
			case Second: f[5] = value; break;
			case Millisecond: f[6] = value; break;
			default: throw new ArgumentOutOfRangeException(nameof(field));
			}
			Local = new DateTime(f[0], 1, 1).AddMonths(f[1]).AddDays(f[2] - 1).AddHours(f[3]).AddMinutes(f[4]).AddSeconds(f[5]).AddMilliseconds(f[6]);
		}

		/// <summary>Adds to a field: years, months and days keep the time of day; hours and less add
		/// elapsed time.</summary>
		public void Add(int field, int amount)
		{
			switch (field) {
			case Year: Local = Local.AddYears(amount); break;
			case Month: Local = Local.AddMonths(amount); break;
			case DayOfMonth:
			case DayOfYear:
			case DayOfWeek: Local = Local.AddDays(amount); break;
			case HourOfDay: TimeInMillis += amount * 3600000L; break;
			case Minute: TimeInMillis += amount * 60000L; break;
			case Second: TimeInMillis += amount * 1000L; break;
			case Millisecond: TimeInMillis += amount; break;
			default: throw new ArgumentOutOfRangeException(nameof(field));
			}
		}
	}
}
