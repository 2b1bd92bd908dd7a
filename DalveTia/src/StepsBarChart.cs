using Android.Widget;
using Android.Views;
using Android.Graphics;

namespace DalveTia
{
	public class StepsBarChart : BarChart, IChartable
	{

		public StepsBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			//this method is on IChartable Interface
			base.SetValues ();
			//this method is on IChartable Interface
			SetValues ();
		}

		public void SetValues ()
		{
			foreach (var bar in this.BarCharts) {
				// Steps are plotted as stored, with no unit conversion.
				bar.GoalValue = bar.DailyData.Steps.GoalValue;
				bar.MesurementValue = bar.DailyData.Steps.MeasurementValue;
			}
		}
	}
}
