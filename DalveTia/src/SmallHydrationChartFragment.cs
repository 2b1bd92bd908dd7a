/*
 * Shows one day's hourly hydration in a small bar chart. NewInstance stores the date both in a
 * field and, as DateTime.ToBinary, in the fragment arguments, then loads the values at once. When
 * the system recreates the fragment through the empty constructor the values are missing, so
 * OnActivityCreated reads the date back from the arguments and loads them then. The chart is then
 * built on the inflated view, animated and shown.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using System.Linq;

namespace DalveTia
{
    public class SmallHydrationChartFragment : Fragment
    {
        private DateTime date;
        private List<float> hydrationLevels;

		public int MaxHydrationPerHour;

        public SmallHydrationChartFragment()
            : base()
        {
        }

        public static SmallHydrationChartFragment NewInstance(DateTime dt)
        {
            var instance = new SmallHydrationChartFragment();
            instance.date = dt;
            var args = new Bundle();
            args.PutLong("date", dt.ToBinary());
            instance.Arguments = args;
            instance.InitializeComponents();
            return instance;
        }

        public void InitializeComponents()
        {
            List<DbDailyMeasurement> dailyMeasurements = DatabaseHelper.GetDailyBasedMeasurements((int)DBEnums.MeasurementType.Hydration, date);
			hydrationLevels = new List<float>();
			foreach (DbDailyMeasurement entry in dailyMeasurements) {
				// Values are converted to ounces when the unit setting is "Imperial" and used as
				// stored otherwise.
				if (UserDefaultsHelper.GetMeasurementUnit () == "Imperial") {
					hydrationLevels.Add (MeasurementsHelper.GetImperialHydrationNumber (entry.Value));
				} else {
					hydrationLevels.Add (entry.Value);
				}
        }
			// Rounded peak, or 0 for a day with no entries; Math.Round rounds halves to even, so a
			// peak of 12.5 gives 12 and 13.5 gives 14.
			MaxHydrationPerHour = hydrationLevels.Any () ? (int)Math.Round(hydrationLevels.Max()) : 0;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
                                          Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.SmallHydrationChart, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (hydrationLevels == null && Arguments != null)
            {
                date = DateTime.FromBinary(Arguments.GetLong("date"));
                InitializeComponents();
            }

            // An empty list gives all-zero bars, while a non-empty one must hold at least 24
            // hourly values.
            var barChart = new SmallBarChart(this.View, hydrationLevels);
            AnimationHelper.AnimateSmallBarCharts(this.Activity, barChart);
            barChart.Show();
        }
    }
}
