/*
 * Copies each day's hydration goal and measurement onto its weekly bar, after the base SetValues
 * has run in the constructor. When the stored measurement unit is "Imperial", both numbers are
 * converted with the imperial hydration helper first; otherwise they are copied unchanged.
 */
using Android.Widget;
using Android.Views;
using Android.Graphics;

namespace DalveTia
{
	public class HydrationBarChart : BarChart, IChartable
	{
		public HydrationBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			//this method is on IChartable Interface
			base.SetValues ();
			//this method is on IChartable Interface
			SetValues ();
		}

		public void SetValues ()
		{
			foreach (var bar in this.BarCharts) {
				if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial"){
					bar.GoalValue = MeasurementsHelper.GetImperialHydrationNumber(bar.DailyData.Hydration.GoalValue);
					bar.MesurementValue = MeasurementsHelper.GetImperialHydrationNumber(bar.DailyData.Hydration.MeasurementValue);
				}
				else
				{
					bar.GoalValue = bar.DailyData.Hydration.GoalValue;
					bar.MesurementValue = bar.DailyData.Hydration.MeasurementValue;
				}
			}
		}
	}
}
