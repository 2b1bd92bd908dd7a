/*
 * Table row for one goal of a given type and subtype, with a separate float target for each
 * weekday. Its constructors either copy another goal's type ids and day targets or spread one
 * value over all seven days. IsEqualTo decides sameness from those same nine fields, so a copy
 * made by the copy constructor compares equal to its source.
 */
using System;
using SQLite;

namespace DalveTia
{
	public class DbGoal
	{
		public DbGoal()
		{
			
		}
		
		/// <summary>
		/// Copies type ids and all seven day values but not GoalId or GoalTrackingStart, so the
		/// copy is a new unsaved row with a default start date.
		/// </summary>
		public DbGoal(DbGoal othergoal)
		{
			this.GoalTypeId=othergoal.GoalTypeId;
			this.GoalSubtypeId=othergoal.GoalSubtypeId;
			this.MondayValue=othergoal.MondayValue;
			this.TuesdayValue=othergoal.TuesdayValue;
			this.WednesdayValue=othergoal.WednesdayValue;
			this.ThursdayValue=othergoal.ThursdayValue;
			this.FridayValue=othergoal.FridayValue;
			this.SaturdayValue=othergoal.SaturdayValue;
			this.SundayValue=othergoal.SundayValue;
		}
		
		/// <summary>
		/// Sets the same target on every weekday; the type ids stay 0 and must be set by the
		/// caller.
		/// </summary>
		public DbGoal(float value)
		{
			this.MondayValue = value;
			this.TuesdayValue = value;
			this.WednesdayValue = value;
			this.ThursdayValue = value;
			this.FridayValue = value;
			this.SaturdayValue = value;
			this.SundayValue = value;
		}
		[PrimaryKey, AutoIncrement]
		public int GoalId {get; set;}
		
		public int GoalTypeId {get; set;}
		
		public int GoalSubtypeId {get; set;}
		
		public DateTime GoalTrackingStart {get; set;}
		
		public float MondayValue {get; set;}
		
		public float TuesdayValue {get; set;}
		
		public float WednesdayValue {get; set;}
		
		public float ThursdayValue {get; set;}
		
		public float FridayValue {get; set;}
		
		public float SaturdayValue {get; set;}
		
		public float SundayValue {get; set;}
		
		/// <summary>
		/// Compares type, subtype and the seven day values with exact float equality, ignoring
		/// GoalId and GoalTrackingStart; othergoal must be non-null, since it is dereferenced
		/// without a check.
		/// </summary>
		public bool IsEqualTo(DbGoal othergoal)
		{
			if(this.GoalTypeId != othergoal.GoalTypeId
				|| this.GoalSubtypeId != othergoal.GoalSubtypeId
				|| this.MondayValue != othergoal.MondayValue
				|| this.TuesdayValue != othergoal.TuesdayValue
				|| this.WednesdayValue != othergoal.WednesdayValue
				|| this.ThursdayValue != othergoal.ThursdayValue
				|| this.FridayValue != othergoal.FridayValue
				|| this.SaturdayValue != othergoal.SaturdayValue
				|| this.SundayValue != othergoal.SundayValue)
				return false;
			return true;
		}
	}
}
