using System;
using System.Collections.Generic;
using System.Linq;

namespace DalveTia
{

	/// <summary>
	/// The DailyActivity class is what is used to display the daily activity nformation in both the Finger and FlowerProgress, and the Week Chart
	/// </summary>
	public class DailyActivity : DailyMeasurement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyActivity"/> class.
		/// </summary>
		public DailyActivity ()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyActivity"/> class.
		/// </summary>
		/// <param name="goalVal">Goal value.</param>
		/// <param name="measurementVal">Measurement value.</param>
		public DailyActivity (float goalVal, float measurementVal) : base (goalVal,measurementVal)
		{
		}
	}
	/// <summary>
	/// The DailyCalories class is what is used to display the daily calories information in both the Finger and FlowerProgress, and the Week Chart
	/// </summary>
	public class DailyCalories : DailyMeasurement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyCalories"/> class.
		/// </summary>
		public DailyCalories ()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyCalories"/> class.
		/// </summary>
		/// <param name="goalVal">Goal value.</param>
		/// <param name="measurementVal">Measurement value.</param>
		public DailyCalories (float goalVal, float measurementVal) : base (goalVal,measurementVal)
		{
		}
	}
	/// <summary>
	/// The DailyDisplayData class contains the data that is used to render both the Finger and FlowerProgress, and the Week Chart. It also has a DateTime in order to know a particular data a particular day of the week
	/// </summary>
	public class DailyDisplayData
	{
		/// <value>The day of week.</value>
		public DateTime dayOfWeek;
		/// <value>The activity.</value>
		public DailyActivity Activity;
		/// <value>The calories.</value>
		public DailyCalories Calories;
		/// <value>The hydration.</value>
		public DailyHydration Hydration;
		/// <value>The steps.</value>
		public DailySteps Steps;
		/// <value>The sleep.</value>
		public DailySleep Sleep;
		/// <value>The weight.</value>
		public DailyWeight Weight;
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyDisplayData"/> class
		/// </summary>
		public DailyDisplayData ()
		{
			// Every measure is created up front so callers can read any of them without null
			// checks.
			Activity = new DailyActivity ();
			Calories = new DailyCalories ();
			Hydration = new DailyHydration ();
			Steps = new DailySteps ();
			Sleep = new DailySleep ();
			Weight = new DailyWeight ();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyDisplayData"/> class
		/// </summary>
		/// <param name="date">The DateTime for this particular Daily</param>
		public DailyDisplayData (DateTime date)
		{
			dayOfWeek = date;
			Activity = new DailyActivity ();
			Calories = new DailyCalories ();
			Hydration = new DailyHydration ();
			Steps = new DailySteps ();
			Sleep = new DailySleep ();
			Weight = new DailyWeight ();
		}
	}
	/// <summary>
	/// The DailyHydration class is what is used to display the daily hydration information in both the Finger and FlowerProgress, and the Week Chart
	/// </summary>
	public class DailyHydration : DailyMeasurement
	{
		/// <value>The hour based measurements.</value>
		public List<DbDailyMeasurement> HourBasedMeasurements;
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyHydration"/> class
		/// </summary>
		public DailyHydration ()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyHydration"/> class
		/// </summary>
		/// <param name="goalVal">Goal value.</param>
		/// <param name="measurementVal">Measurement value.</param>
		public DailyHydration (float goalVal, float measurementVal) : base (goalVal,measurementVal)
		{
		}
	}
	/// <summary>
	/// The DailySleep class is what is used to display the daily sleep information in both the Finger and FlowerProgress, and the Week Chart
	/// </summary>
	public class DailySleep : DailyMeasurement
	{
		/// <value>The sleep per epoch.</value>
		public List<DbDailyMeasurement> SleepPerEpoch;
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailySleep"/> class
		/// </summary>
		public DailySleep ()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailySleep"/> class
		/// </summary>
		/// <param name="goalVal">Goal value.</param>
		/// <param name="measurementVal">Measurement value.</param>
		public DailySleep (float goalVal, float measurementVal) : base (goalVal,measurementVal)
		{
		}
	}
	/// <summary>
	/// The DailySteps class is what is used to display the daily steps information in both the Finger and FlowerProgress, and the Week Chart
	/// </summary>
	public class DailySteps : DailyMeasurement
	{
		/// <value>The steps per hour.</value>
		public List<DbDailyMeasurement> StepsPerHour;
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailySteps"/> class.
		/// </summary>
		public DailySteps ()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailySteps"/> class.
		/// </summary>
		/// <param name="goalVal">Goal value.</param>
		/// <param name="measurementVal">Measurement value.</param>
		public DailySteps (float goalVal, float measurementVal) : base (goalVal,measurementVal)
		{
		}
	}
	/// <summary>
	/// The DailyWeight class is what is used to display the daily weight information in both the Finger and FlowerProgress, and the Week Chart
	/// </summary>
	public class DailyWeight : DailyMeasurement
	{

		public int MeasurementSubType;
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyWeight"/> class.
		/// </summary>
		public DailyWeight ()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyWeight"/> class
		/// </summary>
		/// <param name="goalVal">Goal value.</param>
		/// <param name="mesurementVal">Measurement value.</param>
		public DailyWeight (float goalVal, float mesurementVal) : base (goalVal,mesurementVal)
		{
		}
		public DailyWeight (float goalVal, float mesurementVal, int subType) : base (goalVal,mesurementVal)
		{
			// The weight chart marks every bar whose subtype is not Scale (4) with a different background.
			MeasurementSubType = subType;
		}
	}

	/// <summary>
	/// The WeeklyDisplayData class contains a List of DailyDisplayData, which have all the data to display on the Week Chart. It also has a UserAverageData object in order to render the average
	/// </summary>
	public class WeeklyDisplayData
	{
		/// <value>The display data.</value>
		public List<DailyDisplayData> DisplayData;
		/// <value>The user average data.</value>
		public UserAverageData UserAverageData;
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.WeeklyDisplayData"/> class.
		/// </summary>
		public WeeklyDisplayData ()
		{
			// Starts empty, so every day lookup falls back to zero data until the list is filled.
			DisplayData = new List<DailyDisplayData> ();
		}
		/// <summary>
		/// Gets the display data for the specified day.       
		/// It populates all the series of the Chart, meaning, activity, hydration, calories, steps, stc... 
		/// </summary>
		/// <returns>The display data for day.</returns>
		/// <param name="date">Date.</param>
		public DailyDisplayData GetDisplayDataForDay (DateTime date)
		{
			// Only the calendar date is compared, so the time of day on either side is ignored;
			// the first match wins if days repeat.
			var selectedDay = DisplayData.FirstOrDefault (dd => DateTime.Compare (dd.dayOfWeek.Date, date.Date) == 0);
			if (selectedDay != null)
				return selectedDay;
			else
				return new DailyDisplayData () {
					Activity = new DailyActivity (0, 0),
					Calories = new DailyCalories (0, 0),
					dayOfWeek = date,
					Hydration = new DailyHydration (0, 0),
					Sleep = new DailySleep (0, 0),
					Steps = new DailySteps (0, 0),
					Weight = new DailyWeight (0, 0)
				};
		}
	}

	/// <summary>
	/// The DailyMeasurement is the class which other classes will extend to populate the data and display it in the Finger Progress
	/// </summary>
	public class DailyMeasurement
	{
		/// <value>The goal value.</value>
		public float GoalValue;
		/// <value>The measurement value.</value>
		public float MeasurementValue;
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyMeasurement"/> class.
		/// </summary>
		public DailyMeasurement ()
		{
			GoalValue = 0;
			MeasurementValue = 0;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DalveTia.DailyMeasurement"/> class.
		/// </summary>
		/// <param name="goalVal">Goal value.</param>
		/// <param name="measurementVal">Measurement value.</param>
		public DailyMeasurement (float goalVal, float measurementVal)
		{
			GoalValue = goalVal;
			MeasurementValue = measurementVal;
		}
		/// <value>The goal percentage.</value>
		public int GoalPercentage {
			get {
				// A zero goal would divide by zero, so it yields 0 percent, as does a zero
				// measurement.
				if (GoalValue == 0 || MeasurementValue == 0) {
					return 0;
				}
				// Rounds to the nearest percent, for example 7500 of a 10000 goal gives 75; it is
				// not capped at 100.
				return (int)Math.Round (((MeasurementValue / GoalValue) * 100));
			}
			set {
				MeasurementValue = GoalValue * value / 100f;
			}
		}
	}
}
