using Android.Widget;
using Android.Views;
using Android.Graphics;

namespace DalveTia
{
	public class CaloriesBarChart : BarChart, IChartable
	{

		public CaloriesBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			//this method is on IChartable Interface
			base.SetValues ();
			//this method is on IChartable Interface
			SetValues ();
		}

		public void SetValues ()
		{
			foreach (var bar in this.BarCharts) {
				// Calories are plotted as stored, with no unit conversion.
				bar.GoalValue = bar.DailyData.Calories.GoalValue;
				bar.MesurementValue = bar.DailyData.Calories.MeasurementValue;
			}
		}

	}
}
