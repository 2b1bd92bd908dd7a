/*
 * Table row for a goal as shown to the user: nullable profile, population and default ids, the
 * value in both metric and imperial form, and dates held as strings rather than DateTime.
 */
using SQLite;

namespace DalveTia
{
	public class DbGoalDisplay
	{
		public DbGoalDisplay ()
		{
			
		}
		[PrimaryKey, AutoIncrement]
		public long GoalID {get; set;}
		public  int? FitnessProfileID {get; set;}
		public int? PopulationID {get; set;}
		public byte GoalTypeID {get; set;}
		public bool IsDaySpecific {get; set;}
		public string GoalTrackingStart {get; set;}
		public decimal ValueMetric {get; set;}
		public decimal ValueImperial {get; set;}
		public string FetchDate {get; set;}
		public decimal  Score {get; set;}
		public int? GoalsDefaultID {get; set;}
		

		
	}
}
