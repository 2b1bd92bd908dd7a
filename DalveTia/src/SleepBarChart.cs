using Android.Widget;
using Android.Views;
using Android.Graphics;

namespace DalveTia
{
	public class SleepBarChart : BarChart, IChartable
	{
		public SleepBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			//this method is on IChartable Interface
			base.SetValues ();
			//this method is on IChartable Interface
			SetValues ();
		}

		public void SetValues ()
		{
			foreach (var bar in this.BarCharts) {
				// Sleep is plotted in its stored units, with no hours formatting.
				bar.GoalValue = bar.DailyData.Sleep.GoalValue;
				bar.MesurementValue = bar.DailyData.Sleep.MeasurementValue;
			}
		}
	}
}
