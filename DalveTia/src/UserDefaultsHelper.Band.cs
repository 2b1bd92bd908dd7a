using Android.Content;

namespace DalveTia
{
	/// <summary>
	/// The band's settings and units payloads, built from the stored band settings and the
	/// chosen unit (in a file of its own: it needs BluetoothHelper, which needs the Bluetooth
	/// layer).
	/// </summary>
	public static partial class UserDefaultsHelper
	{
		/// <summary>
		/// The stored band settings (the defaults of GetSettingsForLifeTracker when none are
		/// stored) with the current time; reset asks the band to clear its measurements.
		/// </summary>
		public static byte[] GetSettingsArray(bool reset)
		{
			var tracker = DatabaseHelper.GetCurrentLifeTracker() ?? new DbLifeTracker();
			return BluetoothHelper.GetSettingsForLifeTracker(tracker.Height, tracker.Weight, tracker.AlarmHour, tracker.AlarmMinute, tracker.AlarmDays,
				tracker.ActiveAlarmStartHour, tracker.ActiveAlarmEndHour, tracker.ActiveAlarmDays, tracker.ActiveAlarmInterval, tracker.IntelligentAwake,
				reset, HelperMethods.getStepGoal());
		}

		public static byte[] GetUnitsArray(Context context)
		{
			return BluetoothHelper.GetSettingsForUnits(GetMeasurementUnit() == "Imperial", Android.Text.Format.DateFormat.Is24HourFormat(context));
		}
	}
}
