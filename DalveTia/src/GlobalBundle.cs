/*
 * Keeps app-wide state in static fields of one class, shared by every activity. It covers session
 * and login results, the user being registered or signed in, goal and team-goal settings, team
 * editing data and a set of UI and sync flags. No field is guarded, so a write from any activity
 * or thread is seen by every later reader. Some lists start empty and others start null, so
 * readers must know which is which. PeripheralsActivity, for example, sets newUser once a band is
 * confirmed and before the profile screen opens.
 */
using System.Collections.Generic;
using GalriVel;

namespace DalveTia
{
	public static class GlobalBundle
	{
        /// <summary>
        /// Ends with a slash, so a picture name can be appended directly.
        /// </summary>
        // PROFILE_PICTURE_URL in the environment, when set, replaces it (as PIVOTAL_SERVICE_URL does the service's).
        public static string PROFILE_PICTURE_URL => System.Environment.GetEnvironmentVariable("PROFILE_PICTURE_URL") ?? "https://profilepictures.example/profilepictures/S300x300/";

        public static Session session;
        /// <summary>
        /// Set by PeripheralsActivity to a User whose only filled member is Devices, holding one
        /// band Device with DeviceId 0 and the band's system id as DeviceCode.
        /// </summary>
        public static User newUser;
		public static User localUser;
		/// <summary>
		/// Starts with two names but is a mutable list, so code that adds to or removes from it
		/// changes the names for everyone.
		/// </summary>
		public static List<string> bandNames = new List<string>{ "LifeTracker1", "PivotalTracker1"};
		/// <summary>
		/// Unlike teamGoalSettings below, this starts null and stays null until something assigns
		/// it.
		/// </summary>
		public static List<GoalSettings> goalSettings;
		public static List<GoalSettings> teamGoalSettings = new List<GoalSettings>();
        public static bool isLastUser;
        public static bool isProfileChanged = false;
		public static Login login;
        public static byte[] userImageTemp = null;
		public static DBEnums.DeviceType deviceType;
		public static DbFriend currentFriend = null;
		public static LoginReturn loginReturn;

		/// <summary>
		/// Starts as an empty list, so readers can enumerate it without a null check.
		/// </summary>
		public static List<GoalSettings> editTeamGoalSettings = new List<GoalSettings>();
		public static List<UserGoalMiniStat> teamToEditUserGoalMiniStat;
		public static Population teamToEditPopulation;
		/// <summary>
		/// -1 stands for no picker position chosen yet, since 0 is a valid position.
		/// </summary>
		public static int datePickerCurrentPosition = -1;

		public static bool isDateClicked = false;

        public static double FatValue = 0.00;

		public static bool isFirstSync = false;

        public static List<DbGoal> dbAllGoals;
        public static DbGoalSettings dbAllGoalSettings;

		/// <summary>
		/// Ten fixed hourly sleep values, Hour 0 to 9, all typed SleepMovement. The values fall
		/// from 100 to 2 at hour 7 and then rise to 30.
		/// </summary>
		public static List<DbDailyMeasurement> sleepMoves = new List<DbDailyMeasurement>
		{				
			new DbDailyMeasurement { Hour=0, Value= 100, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=1, Value= 70, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=2, Value= 50, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=3, Value= 40, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=4, Value= 20, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=5, Value= 10, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=6, Value= 5, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=7, Value= 2, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=8, Value= 15, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement},
			new DbDailyMeasurement { Hour=9, Value= 30, MeasurementType= (int)DBEnums.MeasurementType.SleepMovement}
		};

		public static bool shouldBeRefreshed = false;

		/// <summary>
		/// Starts at 0 as the default for an unassigned static int.
		/// </summary>
		public static int connectionCounter;

        public static bool IsGetWeightAuto = false;
        public static bool IsNutritionGoalsSet = false;
	}
}
