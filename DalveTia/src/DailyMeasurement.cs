/*
 * Plain data holders for daily summaries, with no behavior. DbDailyMeasurement holds one value
 * with its type, optional subtype, optional hour and sync time. DbDailyProgress pairs a percent
 * with a value for each health category, and DbGoalValues holds the target per category, with
 * nutrition split into five food groups.
 */
using System;
using System.Collections.Generic;

namespace DalveTia
{
	public class DbDailyMeasurement
	{
		public DbDailyMeasurement()
		{
		}

		public float Value { get; set; }
		public int? Hour { get; set; }
		public int MeasurementType { get; set; }
		public int? MeasurementSubtype { get; set; }
		public DateTime SyncTime { get; set; }
		/// <summary>
		/// Nested list of the same type, so one entry can carry a set of child readings; nothing
		/// here creates it, so it starts null.
		/// </summary>
		public List<DbDailyMeasurement> ListCurrent { get; set; }
	}

	public class DbDailyProgress
	{
		public DbDailyProgress()
		{
		}

		public int StepsPercent { get; set; }
		public int CaloriesPercent { get; set; }
		public int WeightPercent { get; set; }
		public int HydrationPercent { get; set; }
		public int SleepTimePercent { get; set; }
		public int ActivityPercent { get; set; }
		public int NutritionPercent { get; set; }

		public int StepsValue { get; set; }
		public int CaloriesBurnedValue { get; set; }
		public float WeightValue { get; set; }
		public int HydrationValue { get; set; }
		public int SleepTimeValue { get; set; }
		public int ActivityValue { get; set; }
		public int NutritionValue { get; set; }

	}

	public class DbGoalValues
	{
		public DbGoalValues()
		{
		}
		public int StepsGoal { get; set; }
		public int CaloriesBurnedGoal { get; set; }
		public float WeightGoal { get; set; }
		public int HydrationGoal { get; set; }
		public int SleepTimeGoal { get; set; }
		public int ActivityGoal { get; set; }
		public float NutritionGrainGoal { get; set; }
		public float NutritionFruitGoal { get; set; }
		public float NutritionDairyGoal { get; set; }
		public float NutritionVegetableGoal { get; set; }
		public float NutritionProteinGoal { get; set; }
	}
}
