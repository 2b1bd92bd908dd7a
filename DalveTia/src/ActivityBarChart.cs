using Android.Widget;
using Android.Views;
using Android.Graphics;

namespace DalveTia
{
	public class ActivityBarChart : BarChart, IChartable
	{
		public ActivityBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			//this method is on IChartable Interface
			base.SetValues ();
			//this method is on IChartable Interface
			SetValues ();
		}

		public void SetValues ()
		{
			foreach (var bar in this.BarCharts) {
				// Goal and measurement are copied straight from the day's activity with no unit
				// conversion.
				bar.GoalValue = bar.DailyData.Activity.GoalValue;
				bar.MesurementValue = bar.DailyData.Activity.MeasurementValue;
			}
		}
	}
}
