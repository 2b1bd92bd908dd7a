/*
 * Groups six sets of average figures for one user, one per metric, each holding the same five
 * integer fields that start at zero. The subclasses add nothing to AverageMeasurements, so the
 * metric is told apart only by type and field name.
 */
using GalriVel;

namespace DalveTia
{
	public class UserAverageData
	{
		public AverageActivity AvgActivity;
		public AverageCalories AvgCalories;
		public AverageHydration AvgHydration;
		public AverageSteps AvgSteps;
		public AverageSleep AvgSleep;
		public AverageWeight AvgWeight;

		/// <summary>
		/// Creates every set up front, so none of the six fields is null after construction.
		/// </summary>
		public UserAverageData()
		{
			AvgActivity = new AverageActivity();
			AvgCalories = new AverageCalories();
			AvgHydration = new AverageHydration();
			AvgSteps = new AverageSteps();
			AvgSleep = new AverageSleep();
			AvgWeight = new AverageWeight();
		}
	}

	/// <summary>
	/// Base class holding the five figures shared by every metric; all start at 0, with no range
	/// checks.
	/// </summary>
	public class AverageMeasurements
	{
		public int WeekAverage;
		public int VSweekBefore;
		public int PersonalAverage;
		public int UserGroupAverage;
		public int PersonalBest;

		public AverageMeasurements()
		{
            WeekAverage = 0;
            VSweekBefore = 0;
            PersonalAverage = 0;
            UserGroupAverage = 0;
            PersonalBest = 0; 
		}
	}

	public class AverageActivity : AverageMeasurements
	{
		public AverageActivity()
		{

		}
	}

	public class AverageCalories : AverageMeasurements
	{
		public AverageCalories()
		{

		}
	}

	public class AverageHydration : AverageMeasurements
	{
		public AverageHydration()
		{

		}
	}

	public class AverageSleep : AverageMeasurements
	{
		public AverageSleep()
		{

		}
	}

	public class AverageSteps : AverageMeasurements
	{
		public AverageSteps()
		{

		}
	}

	public class AverageWeight : AverageMeasurements
	{
		public AverageWeight()
		{

		}
	}
}
