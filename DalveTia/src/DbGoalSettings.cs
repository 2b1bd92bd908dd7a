/*
 * Table row of on/off and day-specific flags for each goal kind. Weight has only an on/off flag,
 * with no day-specific one. The copy constructor and IsEqualTo cover the same eleven flags and
 * leave out SettingsId, so a copy compares equal to its source even though it has a different key.
 */
using SQLite;

namespace DalveTia
{
	public class DbGoalSettings
	{
		public DbGoalSettings()
		{
			
		}
		/// <summary>
		/// Copies all eleven flags but not SettingsId, so the result is a new row once inserted.
		/// </summary>
		public DbGoalSettings(DbGoalSettings goalSetting)
		{
			this.IsSleepGoalOn = goalSetting.IsSleepGoalOn;
			this.IsSleepDaySpecific = goalSetting.IsSleepDaySpecific;
			this.IsHydrationGoalOn= goalSetting.IsHydrationGoalOn;
			this.IsHydrationDaySpecific = goalSetting.IsHydrationDaySpecific;
			this.IsActivityGoalOn= goalSetting.IsActivityGoalOn;
			this.IsActivityDaySpecific = goalSetting.IsActivityDaySpecific;
			this.IsStepsGoalOn = goalSetting.IsStepsGoalOn;
			this.IsStepsDaySpecific = goalSetting.IsStepsDaySpecific;
			this.IsWeightGoalOn = goalSetting.IsWeightGoalOn;
			this.IsCaloriesGoalOn = goalSetting.IsCaloriesGoalOn;
			this.IsCaloriesDaySpecific = goalSetting.IsCaloriesDaySpecific;
		}
		[PrimaryKey, AutoIncrement]
		public int SettingsId {get; set;}
		
		public bool IsSleepGoalOn {get; set;}
		
		public bool IsSleepDaySpecific {get; set;}
		
		public bool IsHydrationGoalOn {get; set;}
		
		public bool IsHydrationDaySpecific {get; set;}
		
		public bool IsActivityGoalOn {get; set;}
		
		public bool IsActivityDaySpecific {get; set;}
		
		public bool IsStepsGoalOn {get; set;}
		
		public bool IsStepsDaySpecific {get; set;}
		
		public bool IsWeightGoalOn {get; set;}
		
		public bool IsCaloriesGoalOn {get; set;}
		
		public bool IsCaloriesDaySpecific {get; set;}
		
		
		/// <summary>
		/// A null argument returns false rather than throwing. Otherwise the eleven flags are
		/// compared pairwise, and the first one that differs makes the result false; SettingsId is
		/// not part of the comparison.
		/// </summary>
		public bool IsEqualTo(DbGoalSettings otherSettings)
		{
			if(otherSettings == null)
				return false;
				
				if(this.IsSleepGoalOn != otherSettings.IsSleepGoalOn
				|| this.IsSleepDaySpecific != otherSettings.IsSleepDaySpecific
				|| this.IsHydrationGoalOn != otherSettings.IsHydrationGoalOn
				|| this.IsHydrationDaySpecific != otherSettings.IsHydrationDaySpecific
				|| this.IsActivityGoalOn != otherSettings.IsActivityGoalOn
				|| this.IsActivityDaySpecific != otherSettings.IsActivityDaySpecific
				|| this.IsStepsGoalOn != otherSettings.IsStepsGoalOn
				|| this.IsStepsDaySpecific != otherSettings.IsStepsDaySpecific
				|| this.IsWeightGoalOn != otherSettings.IsWeightGoalOn
				|| this.IsCaloriesGoalOn != otherSettings.IsCaloriesGoalOn
				|| this.IsCaloriesDaySpecific != otherSettings.IsCaloriesDaySpecific)
				return false;
				return true;
		}
	}
}
