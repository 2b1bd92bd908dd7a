using System;
using System.Linq;

namespace DalveTia
{
	/// <summary>
	/// Flower progress contains all the data to generate an IndivValueView, which is used on Today's and Weekly's flowerview.
	/// This has several constructors which adapts to feeding the data from both DbDailyProgress or Daily
	/// </summary>
	public class FlowerProgress
	{
		/// <summary>
		/// The DbDailyProgress that populated this FlowerProgress
		/// </summary>
		public DbDailyProgress Progress;
		/// <summary>
		/// FlowerProgress constructor with a DbDailyProgress. This DbDailyProgress contains the data to fill this Flower. 
		/// </summary>
		/// <param name="dbProgress">The DbDailyProgress that populates this FlowerProgress</param>
		public FlowerProgress(DbDailyProgress dbProgress)
		{
			Progress = dbProgress;
			StepsPercent = dbProgress.StepsPercent;
			CaloriesPercent = dbProgress.CaloriesPercent;
			WeightPercent = dbProgress.WeightPercent;
			HydrationPercent = dbProgress.HydrationPercent;
			SleepTimePercent = dbProgress.SleepTimePercent;
			ActivityPercent = dbProgress.ActivityPercent;
			StepsValue = dbProgress.StepsValue.ToString();
			CaloriesBurnedValue = dbProgress.CaloriesBurnedValue.ToString();
			// Weight is always shown with one decimal place, after conversion to imperial when
			// that unit is selected.
			WeightValue = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? string.Format("{0:0.0}", MeasurementsHelper.GetImperialWeightNumber(dbProgress.WeightValue)) : string.Format("{0:0.0}", dbProgress.WeightValue);
			HydrationValue = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound(Convert.ToInt32(dbProgress.HydrationValue)).ToString () : dbProgress.HydrationValue.ToString();
			SleepTimeValue = MeasurementsHelper.GetHoursValueString(dbProgress.SleepTimeValue);
			// Activity minutes are written as hours and minutes, for example 125 minutes gives
			// "2h5".
			ActivityValue = GetProgressHoursFromInt(dbProgress.ActivityValue);
			NutritionValue = dbProgress.NutritionValue.ToString();
			// Angles are computed from the percents set above, so those assignments must come
			// first.
			StepsAngle = GetArcPercentage(StepsPercent);
			CaloriesAngle = GetArcPercentage(CaloriesPercent);
			WeightAngle = GetArcPercentage(WeightPercent);
			HydrationAngle = GetArcPercentage(HydrationPercent);
			SleepTimeAngle = GetArcPercentage(SleepTimePercent);
			ActivityAngle = GetArcPercentage(ActivityPercent);
			NutritionAngle = GetArcPercentage(dbProgress.NutritionPercent);
			WeightValueNumber = dbProgress.WeightValue;
		}
		/// <summary>
		/// FlowerProgress constructor with a Daily object.  This Daily object contains the data to fill this Flower
		/// </summary>
		/// <param name="dailyData">The Daily that populates this FlowerProgress</param>
		public FlowerProgress (DailyDisplayData dailyData)
		{
			// A null day leaves every percent and angle at zero and every value string null.
			if (dailyData != null) {
				StepsPercent = dailyData.Steps.GoalPercentage;
				CaloriesPercent = dailyData.Calories.GoalPercentage;
				WeightPercent = dailyData.Weight.GoalPercentage;
				HydrationPercent = dailyData.Hydration.GoalPercentage;
				SleepTimePercent = dailyData.Sleep.GoalPercentage;
				ActivityPercent = dailyData.Activity.GoalPercentage;
				StepsValue = Convert.ToInt32 (dailyData.Steps.MeasurementValue).ToString ();
				CaloriesBurnedValue = Convert.ToInt32 (dailyData.Calories.MeasurementValue).ToString ();
				// Weight is rounded to a whole number here (Convert.ToInt32 rounds half to even),
				// unlike the one decimal place used by the other constructor.
				WeightValue = Convert.ToInt32 (dailyData.Weight.MeasurementValue).ToString ();
				HydrationValue = Convert.ToInt32 (dailyData.Hydration.MeasurementValue).ToString ();
				SleepTimeValue = GetProgressHoursFromInt ((int) dailyData.Sleep.MeasurementValue);
				ActivityValue = GetProgressHoursFromInt ((int)dailyData.Activity.MeasurementValue);
				StepsAngle = GetArcPercentage (StepsPercent);
				CaloriesAngle = GetArcPercentage (CaloriesPercent);
				WeightAngle = GetArcPercentage (WeightPercent);
				HydrationAngle = GetArcPercentage (HydrationPercent);
				SleepTimeAngle = GetArcPercentage (SleepTimePercent);
				ActivityAngle = GetArcPercentage (ActivityPercent);
			}
		}
		/// <value>The steps percent.</value>
		public int StepsPercent { get; set; }
		/// <value>The calories percent.</value>
		public int CaloriesPercent { get; set; }
		/// <value>The weight percent.</value>
		public int WeightPercent { get; set; }
		/// <value>The hydration percent.</value>
		public int HydrationPercent { get; set; }
		/// <value>The sleep time percent.</value>
		public int SleepTimePercent { get; set; }
		/// <value>The activity percent.</value>
		public int ActivityPercent { get; set; }
		/// <value>The result percent.</value>
		public int MyResultPercent { get; set; }
		/// <value>The steps value.</value>
		public string StepsValue { get; set; }
		/// <value>The calories burned value.</value>
		public string CaloriesBurnedValue { get; set; }
		/// <value>The weight value.</value>
		public string WeightValue { get; set; }
		/// <value>The hydration value.</value>
		public string HydrationValue { get; set; }
		/// <value>The sleep time value.</value>
		public string SleepTimeValue { get; set; }
		/// <value>The activity value.</value>
		public string ActivityValue { get; set; }
		/// <value>My result value.</value>
		public string MyResultValue { get; set; }
		/// <value>The nutrition value.</value>
		public string NutritionValue { get; set; }
		/// <value>The angle for the steps.</value>
		public int StepsAngle { get; set; }
		/// <value>The angle for the calories.</value>
		public int CaloriesAngle { get; set; }
		/// <value>The angle for the weight.</value>
		public int WeightAngle { get; set; }
		/// <value>The angle for the hydration.</value>
		public int HydrationAngle { get; set; }
		/// <value>The angle for the sleep time.</value>
		public int SleepTimeAngle { get; set; }
		/// <value>The angle for the activity.</value>
		public int ActivityAngle { get; set; }
		/// <value>The angle for my result.</value>
		public int MyResultAngle { get; set; }
		/// <value>The angle for the nutrition.</value>
		public int NutritionAngle { get; set; }
		/// <value>The weight value number.</value>
		public float WeightValueNumber { get; set; }

		/// <summary>
		/// Gets the arc percentage, so it fits into the IndivValue view
		/// </summary>
		/// <returns>The arc percentage.</returns>
		/// <param name="mesurementValue">Mesurement value.</param>
		public static int GetArcPercentage(int mesurementValue)
		{
			// A full ring is 360 degrees, so each percent is 3.6 degrees; 50 percent gives 180 and
			// 25 percent gives 90. Values above 100 give more than a full turn.
			return Convert.ToInt32 (3.6 * mesurementValue);
		}
		/// <summary>
		/// Gets the arc percentage, so it fits into the IndivValue view. This time using the float instead of the int to calculate it
		/// </summary>
		/// <returns>The arc percentage.</returns>
		/// <param name="mesurementValue">Mesurement value.</param>
		private int GetArcPercentage(float mesurementValue)
		{
			return Convert.ToInt32 (3.6 * mesurementValue);
		}

		/// <summary>
		/// Gets the hours from float number of how many minutes we want to store.        
		/// This time it uses an int instead of a float
		/// </summary>
		/// <returns>The hours <see cref="System.String"/> e.i: 12h50.</returns>
		/// <param name="progressMinutes">Minutes from which we want to get the hour.</param>
		private string GetProgressHoursFromInt(int progressMinutes)
		{
			// Minutes are not padded, so 65 minutes gives "1h5" rather than "1h05"; negative input
			// gives negative parts such as "-1h-5".
			return (progressMinutes / 60).ToString() + "h" + (progressMinutes % 60).ToString();
		}

		/// <summary>
		/// Gets the hours from int number of how many minutes we want to store.
		/// </summary>
		/// <returns>The hours <see cref="System.String"/> e.i: 12h50</returns>
		/// <param name="progressMinutes">Progress minutes.</param>
		public static string GetHoursFromInt(int progressMinutes)
		{
			return (progressMinutes / 60).ToString() + "h" + (progressMinutes % 60).ToString();
		}
		/// <summary>
		/// Gets the hours from float number of how many minutes we want to store
		/// </summary>
		/// <returns>The hours <see cref="System.String"/> e.i: 12h50</returns>
		/// <param name="inputMinutes">Minutes from which we want to get the hour.</param>
		public static string GetHoursFromFloat(float inputMinutes)
		{
			// The cast drops the fraction, so 90.9 minutes is shown as "1h30".
			var progressMinutes = (int) inputMinutes;
			return (progressMinutes / 60).ToString() + "h" + (progressMinutes % 60).ToString();
		}
		/// <summary>
		/// Tests the FlowerProgress by returning a useless DbDailyProgress and then passing it to new FlowerProgress(dbProgress)
		/// </summary>
		/// <returns>The useless DbDailyProgress.</returns>
		public static DbDailyProgress TestDbDailyProgressProgress()
		{
			// Values are random on every call, so any screen built from them changes each time.
			var random = new Random();
			var dbProgress = new DbDailyProgress()
			{
				ActivityValue = random.Next(1, 1440),
				ActivityPercent = random.Next(1, 100),
				CaloriesBurnedValue = random.Next(1, 5000),
				CaloriesPercent = random.Next(1, 100),
				HydrationValue = random.Next(1, 3000),
				HydrationPercent = random.Next(1, 100),
				SleepTimeValue = random.Next(1, 3000),
				SleepTimePercent = random.Next(0, 100),
				StepsValue = random.Next(1, 3000),
				StepsPercent = random.Next(1, 100),
				WeightValue = random.Next(1, 3000),
				WeightPercent = random.Next(1, 100)
			};
			return dbProgress;
		}
	}
}
