using System;
using System.Globalization;
using Android.App;
using Android.Content;

namespace DalveTia
{
	/// <summary>
	/// The phone step counter's state, kept in the app's preferences so that it survives a
	/// restart of the app or of StepService: today's total, the running hour, and the last value
	/// the step-counter sensor reported (it counts from the last start of the phone).
	/// </summary>
	public static class StepCounterSettingsHelper
	{
		const string PreferencesName = "StepCounterSettings";
		const string CurrentDayStepsKey = "CurrentDaySteps";
		const string CurrentDayKey = "CurrentDay";
		const string CurrentHourKey = "CurrentHour";
		const string CurrentHourStepsKey = "CurrentHourSteps";
		const string LastCounterValueKey = "LastCounterValue";

		/// <summary>
		/// Steps counted on the phone today: the total stored for CurrentDay, or 0 once that day
		/// is over and no step was counted since.
		/// </summary>
		public static int CurrentDaySteps
		{
			get { return CurrentDay == DateTime.Today ? (int)GetLong(CurrentDayStepsKey, 0) : 0; }
			set { SetLong(CurrentDayStepsKey, value); }
		}

		/// <summary>
		/// The day CurrentDaySteps belongs to; DateTime.MinValue before the first count.
		/// </summary>
		public static DateTime CurrentDay
		{
			get { return new DateTime(GetLong(CurrentDayKey, 0)); }
			set { SetLong(CurrentDayKey, value.Ticks); }
		}

		/// <summary>
		/// Start of the hour CurrentHourSteps belongs to.
		/// </summary>
		public static DateTime CurrentHour
		{
			get { return new DateTime(GetLong(CurrentHourKey, 0)); }
			set { SetLong(CurrentHourKey, value.Ticks); }
		}

		public static int CurrentHourSteps
		{
			get { return (int)GetLong(CurrentHourStepsKey, 0); }
			set { SetLong(CurrentHourStepsKey, value); }
		}

		/// <summary>
		/// The sensor's last total, or -1 when none was read yet.
		/// </summary>
		public static long LastCounterValue
		{
			get { return GetLong(LastCounterValueKey, -1); }
			set { SetLong(LastCounterValueKey, value); }
		}

		static long GetLong(string key, long defaultValue)
		{
			var prefs = Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
			long value;
			if (long.TryParse(prefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}

		static void SetLong(string key, long value)
		{
			var prefs = Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
			var editor = prefs.Edit();
			editor.PutString(key, value.ToString(CultureInfo.InvariantCulture));
			editor.Commit();
		}
	}
}
