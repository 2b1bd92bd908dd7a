/*
 * SQLite row storing height and weight as integers together with alarm and active-alarm hours,
 * minutes, days and interval as integers, plus an IntelligentAwake value; SettingsId is assigned
 * on insert.
 */
using SQLite;

namespace DalveTia
{
	public class DbLifeTracker
	{
		public DbLifeTracker()
		{
		}

		[PrimaryKey, AutoIncrement]
		public int SettingsId
		{
			get;
			set;
		}

		public int Height
		{
			get;
			set;
		}

		public int Weight
		{
			get;
			set;
		}

		public int AlarmHour
		{
			get;
			set;
		}

		public int AlarmMinute
		{
			get;
			set;
		}

		public int AlarmDays
		{
			get;
			set;
		}

		public int ActiveAlarmStartHour
		{
			get;
			set;
		}

		public int ActiveAlarmEndHour
		{
			get;
			set;
		}

		public int ActiveAlarmDays
		{
			get;
			set;
		}

		public int ActiveAlarmInterval
		{
			get;
			set;
		}

		public int IntelligentAwake
		{
			get;
			set;
		}
	}
}
