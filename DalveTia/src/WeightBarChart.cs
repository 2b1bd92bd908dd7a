/*
 * Copies each day's weight goal and measurement onto its weekly bar, and gives the matching layout
 * an estimated-weight background when that day's subtype is not the scale one. The root view is
 * kept so those layouts can be looked up by resource name.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Graphics;

namespace DalveTia
{
	public class WeightBarChart : BarChart, IChartable
	{
		View rootView;
		public WeightBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			this.rootView = rootView;
			//this method is on IChartable Interface
			base.SetValues ();
			//this method is on IChartable Interface
			SetValues ();
		}

		public void SetValues ()
		{
			// Bars map by order to the layouts named value1, value2 and onward.
			var count = 1;
			foreach (var bar in this.BarCharts) {
				bar.GoalValue = bar.DailyData.Weight.GoalValue;
				bar.MesurementValue = bar.DailyData.Weight.MeasurementValue;
				System.Console.WriteLine("subtype ne : "+bar.DailyData.Weight.MeasurementSubType);
				System.Console.WriteLine("value ne : "+bar.DailyData.Weight.MeasurementValue);
				if (bar.DailyData.Weight.MeasurementSubType != (int)DBEnums.MeasureSubtype.Scale) {
					LinearLayout linearLayoutOne = rootView.FindViewById<LinearLayout> (rootView.Context.Resources.GetIdentifier ("value"+count.ToString(), "id", rootView.Context.PackageName));
					linearLayoutOne.SetBackgroundResource(Resource.Drawable.weight_estimated);
				}
				count++;
			}
		}
	}
}
