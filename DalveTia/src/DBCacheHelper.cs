/*
 * Keeps an in-memory copy of goal settings, goals and measurements read from a local SQLite
 * database, and turns them into a seven-day display of per-day goals and totals plus weekly
 * averages. GetWeeklyDisplayData fills the shared lists from the database when no measurements are
 * held. It builds one goal array per goal type through ProcessGoals, fills one DailyDisplayData
 * per day for the requested week and for the week before, then hands both weeks to
 * GetUserAverageData. The lists are public fields on a lazily created shared Instance, so Reset
 * empties them and the next weekly request reloads all three tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.IO;
using GalriVel;

namespace DalveTia
{
	public class DBCacheHelper
	{
		 /// <summary>
		 /// File name of the database, joined with the documents folder below to form the path that
		 /// every load in this class opens.
		 /// </summary>
		 static string dbName = "pivotal.db";
		 static string documents = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
		 static SQLiteConnectionString connectionString = new SQLiteConnectionString(Path.Combine(documents, dbName), false); // dates as text, as DatabaseHelper stores them

		/// <summary>
		/// used in the cache to retrieve data for a user's weekly display montage
		/// </summary>
		Dictionary<DateTime, WeeklyDisplayData> weekDisplayCache = new Dictionary<DateTime, WeeklyDisplayData>();


		/// <summary>
		/// List of exisintg goal settings
		/// </summary>
		public List<DbGoalSettings> goalSettings;
		/// <summary>
		/// list of all measuremnets for a current user
		/// </summary>
		public List<DbMeasurement> allMeasurements;
		/// <summary>
		/// List of current goals for a user
		/// </summary>
		public List<DbGoal> goals;

	

		/// <summary>
		/// Backing field for Instance; it stays null until the property is first read.
		/// </summary>
		private static DBCacheHelper instance;

		/// <summary>
		/// Does nothing, so goalSettings, allMeasurements and goals stay null until
		/// GetWeeklyDisplayData loads them or Reset replaces them with empty lists.
		/// </summary>
		public DBCacheHelper()
		{

		}


		/// <summary>
		/// This is a singleton property for this helper class to ensure that there is only one instantiation of the cache for the entire system.
		/// </summary>
		/// <value>The instance. If instance is null, it is created first.</value>
		public static DBCacheHelper Instance
		{
			// Creates the helper on the first read and returns that same object on every later
			// read.
			get
			{

				if (instance == null)
				{
					instance = new DBCacheHelper();
				}

				return instance;
			}
		}


		/// <summary>
		/// Resets all the lists that make up this cache.
		/// </summary>
		public void Reset()
		{
			// Leaving empty lists rather than null means the next GetWeeklyDisplayData call sees
			// zero measurements and reloads every table.
			goalSettings = new List<DbGoalSettings>();
			allMeasurements = new List<DbMeasurement>();
			goals = new List<DbGoal>();

		}

		public WeeklyDisplayData GetWeeklyDisplayData(DateTime startDate)
		{

			var result = new WeeklyDisplayData();


            // The cache counts as empty when no measurements are held, so a database with no
            // measurement rows is queried again on every call.
            if(allMeasurements == null || allMeasurements.Count == 0)
            {
                // A fresh connection is opened for each load and closed once all three tables have
                // been read.
                var connection = new SQLiteConnection(connectionString);

                // Whole tables are read into memory, and all later filtering by day and type
                // happens in LINQ over these lists.
                goals = connection.Query<DbGoal>("SELECT * FROM DbGoal");
                allMeasurements = connection.Query<DbMeasurement>("SELECT * FROM DbMeasurement WHERE MeasurementEnd");
                goalSettings = connection.Query<DbGoalSettings>("SELECT * FROM DbGoalSettings");

                connection.Close();
            }


			

			// Only the first settings row is used; with no rows, a new DbGoalSettings with its
			// default flags decides which goals are on.
			var thisGoalSetting = goalSettings.Count > 0 ? goalSettings[0] : new DbGoalSettings();

			// Each array holds seven goal values, and element i is used for day i of the week
			// being built.
			var activityGoals = ProcessGoals(thisGoalSetting, goals, DBEnums.GoalType.Activity);
			var caloriesGoals = ProcessGoals(thisGoalSetting, goals, DBEnums.GoalType.CalorieBurn);
			var hydrationGoals = ProcessGoals(thisGoalSetting, goals, DBEnums.GoalType.Hydration);
			var sleepGoals = ProcessGoals(thisGoalSetting, goals, DBEnums.GoalType.Sleep);
			var stepsGoals = ProcessGoals(thisGoalSetting, goals, DBEnums.GoalType.Steps);
			var weightGoals = ProcessGoals(thisGoalSetting, goals, DBEnums.GoalType.Weight);

			// With no measurements, seven zero-valued days are returned, dated from today rather
			// than from startDate, and UserAverageData is not computed.
			if (allMeasurements.Count == 0)
			{
				var dailys = new List<DailyDisplayData>();
				for (int i = 0; i < 7; i++)
				{
					dailys.Add(new DailyDisplayData
					{
						Activity = new DailyActivity(activityGoals[i], 0),
						Calories = new DailyCalories(caloriesGoals[i], 0),
						dayOfWeek = DateTime.Today.AddDays(i),
						Hydration = new DailyHydration(hydrationGoals[i], 0),
						Sleep = new DailySleep(sleepGoals[i],0),
						Steps = new DailySteps(stepsGoals[i], 0),
						Weight = new DailyWeight(weightGoals[0],0)
						
					});
				}

				return new WeeklyDisplayData{
					DisplayData = dailys
				};
			}


			//for week ui
			var thisweek = new List<DateTime>();

			// Dropping the time of day leaves each entry at midnight, so a startDate taken
			// mid-morning still yields seven plain calendar days.
			for (int i = 0; i < 7; i++)
			{
				var workingDate = startDate.AddDays(i);
				thisweek.Add(new DateTime(workingDate.Year, workingDate.Month, workingDate.Day));
			}

			for (int i = 0; i < 7; i++)
			{
				var day = thisweek[i];

				var thisDay = new DailyDisplayData(day);

				thisDay.dayOfWeek = day;

				// Matching on .Date keeps readings taken at any time of that day. The query is
				// deferred, so each metric below scans the measurements again.
				var filterByDay = allMeasurements.Where(item => item.MeasurementEnd.Date == day.Date);

				if (filterByDay.Any())
				{
					// Activity counts Steps readings that reach Global.MigStepsPerTimeEpoch and
					// multiplies by 20. For example, 9 qualifying readings give 180.
					thisDay.Activity = new DailyActivity(activityGoals[i], (float)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps).Count(item => item.Value >= Global.MigStepsPerTimeEpoch) * 20);
					// Calories, hydration, steps and weight are plain sums of that type's readings
					// for the day; for example, readings of 120 and 80 give 200.
					thisDay.Calories = new DailyCalories(caloriesGoals[i], (float)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Calories).Sum(x => x.Value));
					thisDay.Hydration = new DailyHydration(hydrationGoals[i], (float)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Hydration).Sum(x => x.Value));
					// Sleep counts Sleep readings other than the -1 marker and multiplies by 20.
					// For example, 24 such readings give 480.
					thisDay.Sleep = new DailySleep(sleepGoals[i], (float)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep && item.Value != -1).Count() * 20);
					thisDay.Steps = new DailySteps(stepsGoals[i], (float)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps).Sum(x => x.Value));
					thisDay.Weight = new DailyWeight(weightGoals[i], (float)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Weight).Sum(x => x.Value));




				}
				else
				{
					thisDay.Activity = new DailyActivity(activityGoals[i], 0);
					thisDay.Calories = new DailyCalories(caloriesGoals[i], 0);
					thisDay.Hydration = new DailyHydration(hydrationGoals[i], 0);
					thisDay.Sleep = new DailySleep(sleepGoals[i], 0);
					thisDay.Steps = new DailySteps(stepsGoals[i], 0);
					thisDay.Weight = new DailyWeight(weightGoals[i], 0);
				}

				// Days are appended in order, so position i in DisplayData lines up with position
				// i in the goal arrays.
				result.DisplayData.Add(thisDay);
			}


			// The previous week is built only so that GetUserAverageData can compare against it;
			// it is not returned on its own.
			var weekBehindresult = new WeeklyDisplayData();

			// for graph
			var weekbehind = new DatePickerWeek(startDate.AddDays(-7));

			for (int i = 0; i < 7; i++)
			{
				// The days come from a DatePickerWeek built on the date seven days before
				// startDate.
				var day = weekbehind.days[i];

				var thisDay = new DailyDisplayData(day);

				thisDay.dayOfWeek = day;

				var filterByDay = allMeasurements.Where(item => item.MeasurementEnd.Date == day.Date);

				if (filterByDay.Any())
				{
					thisDay.Activity = new DailyActivity(activityGoals[i], filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps).Count(item => item.Value >= Global.MigStepsPerTimeEpoch) * 20);
					// Unlike the current week, these sums are cut to int before use; for example,
					// a total of 12.7 becomes 12.
					thisDay.Calories = new DailyCalories(caloriesGoals[i], (int)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Calories).Sum(x => x.Value));
					thisDay.Hydration = new DailyHydration(hydrationGoals[i], (int)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Hydration).Sum(x => x.Value));
					thisDay.Sleep = new DailySleep(sleepGoals[i], filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep && item.Value != -1).Count() * 20);
					thisDay.Steps = new DailySteps(stepsGoals[i], (int)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps).Sum(x => x.Value));
					thisDay.Weight = new DailyWeight(weightGoals[i], (float)filterByDay.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Weight).Sum(x => x.Value));
				}
				else
				{
					thisDay.Activity = new DailyActivity(activityGoals[i], 0);
					thisDay.Calories = new DailyCalories(caloriesGoals[i], 0);
					thisDay.Hydration = new DailyHydration(hydrationGoals[i], 0);
					thisDay.Sleep = new DailySleep(sleepGoals[i], 0);
					thisDay.Steps = new DailySteps(stepsGoals[i], 0);
					thisDay.Weight = new DailyWeight(weightGoals[i], 0);
				}

				weekBehindresult.DisplayData.Add(thisDay);
			}



			// The averages come from the current week's seven days, and the earlier week feeds
			// only the VSweekBefore values.
			result.UserAverageData = GetUserAverageData(result, weekBehindresult);

			return result;

		}

		/// <summary>
		/// Works out, for each metric, the week average, personal average, personal best and
		/// comparison with the week before, each cut to an int.
		/// </summary>
		private UserAverageData GetUserAverageData(WeeklyDisplayData currentWeek, WeeklyDisplayData weekBefore)
		{

			var result = new UserAverageData();

			// DefaultIfEmpty keeps the list at one or more items, so the division and Max below
			// never run on an empty list.
			var activityList = currentWeek.DisplayData.Select(ddd => ddd.Activity.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();

			// Days whose value is below 1 are left out. For example, daily values 0, 100, 200, 0,
			// 0, 0, 0 give 150.
			result.AvgActivity.WeekAverage = (int)activityList.Where(item => (int)item != 0).ToList().DefaultIfEmpty(0).Average();
			// The sum is cut to int and then divided as an int by the day count, so the same
			// values give 300 / 7 = 42.
			result.AvgActivity.PersonalAverage = (int)activityList.Sum() / activityList.Count();
			result.AvgActivity.PersonalBest = (int)activityList.DefaultIfEmpty(0).Max();

			var caloriesList = currentWeek.DisplayData.Select(ddd => ddd.Calories.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
			result.AvgCalories.WeekAverage = (int)caloriesList.Where(item => (int)item != 0).DefaultIfEmpty(0).Average();
			result.AvgCalories.PersonalAverage = (int)caloriesList.Sum() / caloriesList.Count();
			result.AvgCalories.PersonalBest = (int)caloriesList.DefaultIfEmpty(0).Max();


			var hydrationList = currentWeek.DisplayData.Select(ddd => ddd.Hydration.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
			result.AvgHydration.WeekAverage = (int)hydrationList.Where(item => (int)item != 0).ToList().DefaultIfEmpty(0).Average();
			result.AvgHydration.PersonalAverage = (int)hydrationList.Sum() / hydrationList.Count();
			result.AvgHydration.PersonalBest = (int)hydrationList.DefaultIfEmpty(0).Max();


			var stepsList = currentWeek.DisplayData.Select(ddd => ddd.Steps.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
			result.AvgSteps.WeekAverage = (int)stepsList.Where(item => (int)item != 0).ToList().DefaultIfEmpty(0).Average();
			result.AvgSteps.PersonalAverage = (int)stepsList.Sum() / stepsList.Count();
			result.AvgSteps.PersonalBest = (int)stepsList.DefaultIfEmpty(0).Max();


			


			var sleepList = currentWeek.DisplayData.Select(ddd => ddd.Sleep.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
			result.AvgSleep.WeekAverage = (int)sleepList.Where(item => (int)item != 0).ToList().DefaultIfEmpty(0).Average();
			result.AvgSleep.PersonalAverage = (int)sleepList.Sum() / sleepList.Count();
			result.AvgSleep.PersonalBest = (int)sleepList.DefaultIfEmpty(0).Max();




			// Unlike the other metrics, weight keeps zero days here, so they count in the division
			// and the maximum below.
			var weightList = currentWeek.DisplayData.Select(ddd => ddd.Weight.MeasurementValue).ToList().DefaultIfEmpty(0).DefaultIfEmpty(0).ToList();
			// For weight, WeekAverage is the lowest daily value, which can be 0 on a day
			// with no reading.
			result.AvgWeight.WeekAverage = (int)weightList.DefaultIfEmpty(0).Min();
			result.AvgWeight.PersonalAverage = (int)weightList.Sum() / weightList.Count();
			result.AvgWeight.PersonalBest = (int)weightList.DefaultIfEmpty(0).Max();


			// Each comparison is the mean of the previous week's non-zero days, or 0 when every
			// day there is zero.
			result.AvgActivity.VSweekBefore = (int)weekBefore.DisplayData.Select(ddd => ddd.Activity.MeasurementValue).Where(d => d != 0).DefaultIfEmpty(0).ToList().DefaultIfEmpty(0).Average();
			result.AvgCalories.VSweekBefore = (int)weekBefore.DisplayData.Select(ddd => ddd.Calories.MeasurementValue).Where(d => d != 0).DefaultIfEmpty(0).ToList().DefaultIfEmpty(0).Average();
			result.AvgHydration.VSweekBefore = (int)weekBefore.DisplayData.Select(ddd => ddd.Hydration.MeasurementValue).Where(d => d != 0).DefaultIfEmpty(0).ToList().DefaultIfEmpty(0).Average();
			result.AvgSleep.VSweekBefore = (int)weekBefore.DisplayData.Select(ddd => ddd.Sleep.MeasurementValue).Where(d => d != 0).DefaultIfEmpty(0).ToList().DefaultIfEmpty(0).Average();
			result.AvgSteps.VSweekBefore = (int)weekBefore.DisplayData.Select(ddd => ddd.Steps.MeasurementValue).Where(d => d != 0).DefaultIfEmpty(0).ToList().DefaultIfEmpty(0).Average();
			result.AvgWeight.VSweekBefore = (int)weekBefore.DisplayData.Select(ddd => ddd.Weight.MeasurementValue).Where(d => d != 0).DefaultIfEmpty(0).ToList().DefaultIfEmpty(0).Average();
			return result;
		}


		/// <summary>
		/// Returns seven goal values for one goal type: all zero when that goal is off, one
		/// repeated value, or one value per day starting on Sunday.
		/// </summary>
		public float[] ProcessGoals(DbGoalSettings dbGoalSettings, List<DbGoal> goals, DBEnums.GoalType goalType)
		{

			// A new float array starts as all zeros, which is the result whenever no branch below
			// writes to it.
			float[] result = new float[7];

			Boolean getGoal = false;
			Boolean getDaySpecific = false;
			// The enum is narrowed to a byte and then held as an int so it can be compared with
			// GoalTypeId.
			int goalTypeId = (byte)goalType;
			switch (goalType)
			{
				case DBEnums.GoalType.Activity:
					getGoal = dbGoalSettings.IsActivityGoalOn;
					getDaySpecific = dbGoalSettings.IsActivityDaySpecific;
					break;
				case DBEnums.GoalType.Steps:
					getGoal = dbGoalSettings.IsStepsGoalOn;
					getDaySpecific = dbGoalSettings.IsStepsDaySpecific;
					break;
				case DBEnums.GoalType.Sleep:
					getGoal = dbGoalSettings.IsSleepGoalOn;
					getDaySpecific = dbGoalSettings.IsSleepDaySpecific;
					break;
				case DBEnums.GoalType.Hydration:
					getGoal = dbGoalSettings.IsHydrationGoalOn;
					getDaySpecific = dbGoalSettings.IsHydrationDaySpecific;
					break;
				case DBEnums.GoalType.CalorieBurn:
					getGoal = dbGoalSettings.IsCaloriesGoalOn;
					getDaySpecific = dbGoalSettings.IsCaloriesDaySpecific;
					break;

				case DBEnums.GoalType.Weight:
					getGoal = dbGoalSettings.IsWeightGoalOn;
					// Weight has no per-day setting, so it always takes the single-value path
					// below.
					getDaySpecific = false;
					break;

			}

			//weight is the odd man out bc no DaySpecific Option
			if (goalType != DBEnums.GoalType.Weight)
			{

				if (getGoal)
				{
					// The first goal row of this type is used. First throws
					// InvalidOperationException when the goal is on but no row of its type exists.
					var goal = goals.Where(item => item.GoalTypeId == goalTypeId).First();
					if (!getDaySpecific)
					{
						for (int i = 0; i < 7; i++)
						{
							// Without per-day goals, MondayValue serves as the single value for
							// all seven days.
							result[i] = goal.MondayValue;
						}
					}
					else
					{
						// Element 0 is Sunday, so a week built from startDate takes Sunday's goal
						// for its first day.
						result[0] = goal.SundayValue;
						result[1] = goal.MondayValue;
						result[2] = goal.TuesdayValue;
						result[3] = goal.WednesdayValue;
						result[4] = goal.ThursdayValue;
						result[5] = goal.FridayValue;
						result[6] = goal.SaturdayValue;
					}
				}
				else
				{
					// A goal that is off gives zeros, so every day shows a goal of 0.
					for (int i = 0; i < 7; i++)
					{
						result[i] = 0;
					}
				}

			}
			else
			{

				// When the weight goal is off, no branch writes to the array, so it stays all
				// zeros.
				if (getGoal)
				{
					var goal = goals.Where(item => item.GoalTypeId == goalTypeId).First();

					for (int i = 0; i < 7; i++)
					{
						result[i] = goal.MondayValue;
					}
				}

			}


			return result;
		}


		/// <summary>
		/// Joins year, month and day with hyphens and no zero padding, so month 3 and day 7 appear
		/// as "3" and "7".
		/// </summary>
		string FormatDate(DateTime inputDate)
		{
			return inputDate.Year + "-" + inputDate.Month + "-" + inputDate.Day;
		}


	}
}
