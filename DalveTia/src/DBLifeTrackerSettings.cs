/*
 * SQLite row of boolean switches for wake-up and active alarms, each with an every-day switch and
 * a switch for each weekday, plus an intelligent-awake switch; SettingsId is assigned on insert.
 */
using SQLite;

namespace DalveTia
{
	public class DbLifeTrackerSettings
	{
		public DbLifeTrackerSettings()
		{
		}

		[PrimaryKey, AutoIncrement]
		public int SettingsId
		{
			get;
			set;
		}

		public bool WakeUpSwitchOn
		{
			get;
			set;
		}

		/// <summary>
		/// Stored independently of the seven weekday columns; nothing in this type keeps them in
		/// step.
		/// </summary>
		public bool WakeUpEveryDaySwitchOn
		{
			get;
			set;
		}

		public bool WakeUpMondaySwitchOn
		{
			get;
			set;
		}

		public bool WakeUpTuesdaySwitchOn
		{
			get;
			set;
		}

		public bool WakeUpWednesdaySwitchOn
		{
			get;
			set;
		}

		public bool WakeUpThursdaySwitchOn
		{
			get;
			set;
		}

		public bool WakeUpFridaySwitchOn
		{
			get;
			set;
		}

		public bool WakeUpSaturdaySwitchOn
		{
			get;
			set;
		}

		public bool WakeUpSundaySwitchOn
		{
			get;
			set;
		}

		public bool ActiveSwitchOn
		{
			get;
			set;
		}

		/// <summary>
		/// Like its wake-up counterpart, a separate column that nothing here ties to the weekday
		/// switches.
		/// </summary>
		public bool ActiveEveryDaySwitchOn
		{
			get;
			set;
		}

		public bool ActiveMondaySwitchOn
		{
			get;
			set;
		}

		public bool ActiveTuesdaySwitchOn
		{
			get;
			set;
		}

		public bool ActiveWednesdaySwitchOn
		{
			get;
			set;
		}

		public bool ActiveThursdaySwitchOn
		{
			get;
			set;
		}

		public bool ActiveFridaySwitchOn
		{
			get;
			set;
		}

		public bool ActiveSaturdaySwitchOn
		{
			get;
			set;
		}

		public bool ActiveSundaySwitchOn
		{
			get;
			set;
		}

		public bool IntelligentAwakeSwitchOn
		{
			get;
			set;
		}
	}
}
