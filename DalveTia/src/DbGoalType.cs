/*
 * Table row naming a goal type and linking it to a measurement type and subtype held as bytes.
 */
using SQLite;

namespace DalveTia
{
	public class DbGoalType
	{
		public DbGoalType()
		{
			
		}
		
		[PrimaryKey, AutoIncrement]
		public int GoalTypeId {get; set;}
		
		public string TypeName {get; set;}
		
		public byte MeasurementTypeId {get; set;}
		
		public byte MeasurementSubtypeId {get; set;}
	}
}
