/*
 * Draws a 24-slot bar chart inside an existing view tree: one bar per hour, plus an optional small
 * marker per hour for a second series named phone measurements. The constructor reads the holder
 * height, looks up the 24 bar and marker layouts, takes the larger peak of both series as the
 * scale, and stores one SmallOneBarChart per hour. UpdateSmallBarChart reuses those layouts with
 * new values and calls Show, which sets each bar's height and positions or hides each marker. Both
 * series are read by index 0 to 23, so any non-empty list passed in needs at least 24 entries.
 */
using System;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using DalveTia.Helpers;

namespace DalveTia
{
	public class SmallBarChart
    {
		/// <summary>
		/// Height taken from the SmallBarChartHolder layout params; a bar at the full chart maximum
		/// reaches this height.
		/// </summary>
		public float MaxBarHeight;
        public List<SmallOneBarChart> BarCharts;
		/// <summary>
		/// Peak of both series, used to scale markers and to pick the chart maximum; it starts at 1
		/// and is only replaced by a peak above 1, so it never drops below 1.
		/// </summary>
		public float MaxStepsPerHour = 1;
		public List<float> Measurements;
		/// <summary>
		/// Second series, one value per hour; becomes 24 zeros whenever the caller passes none,
		/// which hides every marker.
		/// </summary>
		public List<float> PhoneMeasurements;
		/// <summary>
		/// View tree searched for the holder, bar and marker layouts; kept so UpdateSmallBarChart
		/// can read the holder height again.
		/// </summary>
		private View rootView;

        public SmallBarChart()
        {
        }

		public SmallBarChart(View rootView, List<float> Measurements, List<float> PhoneMeasur = null )
        {
			this.rootView = rootView;
			// A missing second series becomes 24 zeros so the per-hour indexing below has entries
			// to read.
			if( PhoneMeasur == null ) {
				PhoneMeasurements = Enumerable.Repeat(0f, 24).ToList();
			} else {
				PhoneMeasurements = PhoneMeasur;
			}
            RelativeLayout outerLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.SmallBarChartHolder);
            this.MaxBarHeight = outerLayout.LayoutParameters.Height;
			// Example: hourly values peaking at 350 and phone values peaking at 500 give
			// maxMeasurement 500 and MaxStepsPerHour 500; if both lists are empty or peak at 1 or
			// below, the scale stays at 1.
			float maxBarValue = Measurements.Count > 0 ? Enumerable.Max(Measurements) : 0;
			float maxPhoneMeasurement = PhoneMeasurements.Count > 0 ? Enumerable.Max(PhoneMeasurements) : 0;
			float maxMeasurement = maxBarValue > maxPhoneMeasurement ? maxBarValue : maxPhoneMeasurement;
			if( maxMeasurement > 1 ){
				this.MaxStepsPerHour = maxMeasurement;
			}
            // Hour N uses the BarChartHourN and BarChartHourNPhone layouts and list index N-1; an
            // empty Measurements list gives every bar the value 0, but a non-empty list shorter
            // than 24 throws on its first missing index.
            this.BarCharts = new List<SmallOneBarChart>();

			BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour1), PercentageValue = Measurements.Any () ? Measurements[0] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour1Phone), PhoneDataValue = PhoneMeasurements[0]});
			BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour2), PercentageValue = Measurements.Any () ? Measurements[1] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour2Phone), PhoneDataValue = PhoneMeasurements[1]});
			BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour3), PercentageValue = Measurements.Any () ? Measurements[2] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour3Phone), PhoneDataValue = PhoneMeasurements[2]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour4), PercentageValue = Measurements.Any () ? Measurements[3] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour4Phone), PhoneDataValue = PhoneMeasurements[3]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour5), PercentageValue = Measurements.Any () ? Measurements[4] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour5Phone), PhoneDataValue = PhoneMeasurements[4]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour6), PercentageValue = Measurements.Any () ? Measurements[5] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour6Phone), PhoneDataValue = PhoneMeasurements[5]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour7), PercentageValue = Measurements.Any () ? Measurements[6] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour7Phone), PhoneDataValue = PhoneMeasurements[6]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour8), PercentageValue = Measurements.Any () ? Measurements[7] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour8Phone), PhoneDataValue = PhoneMeasurements[7]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour9), PercentageValue = Measurements.Any () ? Measurements[8] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour9Phone), PhoneDataValue = PhoneMeasurements[8]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour10), PercentageValue = Measurements.Any () ? Measurements[9] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour10Phone), PhoneDataValue = PhoneMeasurements[9]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour11), PercentageValue = Measurements.Any () ? Measurements[10] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour11Phone), PhoneDataValue = PhoneMeasurements[10]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour12), PercentageValue = Measurements.Any () ? Measurements[11] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour12Phone), PhoneDataValue = PhoneMeasurements[11]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour13), PercentageValue = Measurements.Any () ? Measurements[12] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour13Phone), PhoneDataValue = PhoneMeasurements[12]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour14), PercentageValue = Measurements.Any () ? Measurements[13] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour14Phone), PhoneDataValue = PhoneMeasurements[13]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour15), PercentageValue = Measurements.Any () ? Measurements[14] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour15Phone), PhoneDataValue = PhoneMeasurements[14]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour16), PercentageValue = Measurements.Any () ? Measurements[15] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour16Phone), PhoneDataValue = PhoneMeasurements[15]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour17), PercentageValue = Measurements.Any () ? Measurements[16] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour17Phone), PhoneDataValue = PhoneMeasurements[16]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour18), PercentageValue = Measurements.Any () ? Measurements[17] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour18Phone), PhoneDataValue = PhoneMeasurements[17]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour19), PercentageValue = Measurements.Any () ? Measurements[18] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour19Phone), PhoneDataValue = PhoneMeasurements[18]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour20), PercentageValue = Measurements.Any () ? Measurements[19] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour20Phone), PhoneDataValue = PhoneMeasurements[19]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour21), PercentageValue = Measurements.Any () ? Measurements[20] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour21Phone), PhoneDataValue = PhoneMeasurements[20]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour22), PercentageValue = Measurements.Any () ? Measurements[21] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour22Phone), PhoneDataValue = PhoneMeasurements[21]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour23), PercentageValue = Measurements.Any () ? Measurements[22] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour23Phone), PhoneDataValue = PhoneMeasurements[22]});
            BarCharts.Add(new SmallOneBarChart() { PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.BarChartHour24), PercentageValue = Measurements.Any () ? Measurements[23] : 0, PhoneDataLayout = (LinearLayout)rootView.FindViewById (Resource.Id.BarChartHour24Phone), PhoneDataValue = PhoneMeasurements[23]});
        }

		/// <summary>
		/// Refreshes the existing 24 slots in place rather than looking the layouts up again, so it
		/// needs an instance built by the rootView constructor.
		/// </summary>
		public void UpdateSmallBarChart( List<float> Measurements, List<float> PhoneMeasur = null )
		{
			if( PhoneMeasur == null ) {
				PhoneMeasurements = Enumerable.Repeat(0f, 24).ToList();
			} else {
				PhoneMeasurements = PhoneMeasur;
			}

			RelativeLayout outerLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.SmallBarChartHolder);
			// The holder height is read on every update, so a changed holder height rescales the
			// bars.
			this.MaxBarHeight = outerLayout.LayoutParameters.Height;
			float maxBarValue = Measurements.Count > 0 ? Enumerable.Max(Measurements) : 0;
			float maxPhoneMeasurement = PhoneMeasurements.Count > 0 ? Enumerable.Max(PhoneMeasurements) : 0;
			float maxMeasurement = maxBarValue > maxPhoneMeasurement ? maxBarValue : maxPhoneMeasurement;
			// Unlike the constructor, the scale is not reset to 1 first; a new peak of 1 or below
			// keeps the previous scale, so a scale of 500 from earlier data stays 500 when both
			// new lists are all zeros.
			if( maxMeasurement > 1 ){
				this.MaxStepsPerHour = maxMeasurement;
			}
			// Index errors from short lists and exceptions raised in Show are caught and ignored,
			// so a failed update can leave some slots with new values and others with old ones.
			try {
				for( int i = 0; i < BarCharts.Count; i++ ) {
					BarCharts[i].PercentageValue = Measurements.Any () ? Measurements[i] : 0;
					BarCharts [i].PhoneDataValue = PhoneMeasurements [i];

					// RequestLayout schedules a layout pass, which takes effect once Show below
					// has set the new heights.
					BarCharts[i].PercentageLayout.RequestLayout();
					BarCharts[i].PhoneDataLayout.RequestLayout();
				}
				Show();
			} catch( Exception ) {
				
			}
		}

		/// <summary>
		/// Sets each bar's height from its stored value and places or hides its phone marker, using
		/// only what BarCharts and PhoneMeasurements already hold.
		/// </summary>
		public void Show()
        {
			// Walks PhoneMeasurements alongside BarCharts, advancing only when a marker is
			// handled.
			int index = 0;
			foreach (SmallOneBarChart chart in BarCharts)
            {
				// Bar height is the value divided by the chart maximum that ChartHelper derives
				// from the rounded scale, times MaxBarHeight, rounded to a whole number; with a
				// chart maximum of 400 and MaxBarHeight 200, a value of 100 becomes a height of
				// 50.
				chart.PercentageLayout.LayoutParameters.Height = Convert.ToInt32(chart.PercentageValue / ChartHelper.GetMaxChartValue(Convert.ToInt32(this.MaxStepsPerHour)) * this.MaxBarHeight);
				if( PhoneMeasurements != null && chart.PhoneDataLayout != null ) {
					// Only hours with a phone value above zero show a marker; the rest are set to
					// Gone so they take no space.
					if (PhoneMeasurements [index++] > 0) {
						// The marker is a fixed 15 by 15 box whose vertical place comes only from
						// its top margin.
						var layout = new RelativeLayout.LayoutParams (15, 15);

						// Phone height here is the phone value over MaxStepsPerHour times
						// MaxBarHeight, without ChartHelper's maximum; with MaxBarHeight 200,
						// MaxStepsPerHour 500 and a phone value of 250 it is 100, and the margin
						// from MaxBarHeight is 200 - 10 - 100 = 90.
						if (chart.PhoneDataValue < chart.PercentageValue) {
							// Abs keeps the margin non-negative when the phone value sits above
							// the bar-area line.
							layout.TopMargin = chart.PercentageLayout.LayoutParameters.Height < this.MaxBarHeight
								? System.Math.Abs (Convert.ToInt32 (this.MaxBarHeight) - 10 - Convert.ToInt32 (chart.PhoneDataValue / this.MaxStepsPerHour * this.MaxBarHeight))
								: System.Math.Abs (chart.PercentageLayout.LayoutParameters.Height - Convert.ToInt32 (chart.PhoneDataValue / this.MaxStepsPerHour * this.MaxBarHeight));
						} else {
							// Balkenhöhe minus 10 phone chart höhe/2
							layout.TopMargin = System.Math.Abs (Convert.ToInt32 (this.MaxBarHeight) - 10 - Convert.ToInt32 (chart.PhoneDataValue / this.MaxStepsPerHour * this.MaxBarHeight));
						}

						// Fresh params replace the old ones on every Show, so margins from an
						// earlier call do not carry over.
						chart.PhoneDataLayout.LayoutParameters = layout;

						chart.PhoneDataLayout.Visibility = ViewStates.Visible;
					} else {
						chart.PhoneDataLayout.Visibility = ViewStates.Gone;
					}
				}
            }
        }
    }

    /// <summary>
    /// Ties one hour's bar layout and value to its phone marker layout and value; Show reads these
    /// to size and place both views.
    /// </summary>
    public class SmallOneBarChart
    {
		public LinearLayout PercentageLayout;

		public LinearLayout PhoneDataLayout;
        public float PercentageValue;
		public float PhoneDataValue;
    }
}
