using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalriVel;
using SQLite;
using System.Linq;
using System.Collections.Generic;
using Android.Graphics;
using Android.Provider;
using Android.Graphics.Drawables;
using DalveTia.Activities;
using Android.Content.PM;
using AndroidHUD;

namespace DalveTia
{
    /// <summary>
    /// Class for SmallStepsChartFragment
    /// </summary>
    public class SmallStepsChartFragment : Android.App.Fragment
    {
        /// <summary>
        /// Set only through NewInstance and not saved to a bundle. RetainInstance keeps the values
        /// across activity recreation.
        /// </summary>
        private DateTime date;
        private List<float> stepsLevels;
        private List<float> phoneStepsLevels;
        public int MaxStepsPerHour;
        
        private SmallBarChart smallBarChart;

        /// <summary>
        /// Initializes a new instance of the <see cref="DalveTia.SmallStepsChartFragment"/> class.
        /// </summary>
        public SmallStepsChartFragment()
        {
        }

        /// <summary>
        /// Creates the new instance.
        /// </summary>
        /// <returns>SmallStepChartFragment </returns>
        /// <param name="dt"> Date</param>
        public static SmallStepsChartFragment NewInstance(DateTime dt)
        {
            var smallStepFrag = new SmallStepsChartFragment();
            smallStepFrag.date = dt;
            smallStepFrag.InitializeComponents(dt);
            return smallStepFrag;
        }

        /// <summary>
        /// Called when the fragment is created
        /// </summary>
        /// <param name="savedInstanceState">Saved instance bundle</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //this fragment will not be destroyed when activity is recreated
            RetainInstance = true;
        }

        /// <summary>
        /// Initializes the components using the DB date
        /// </summary>
        /// <param name="dt">DateTime Date</param>
        public void InitializeComponents(DateTime dt)
        {
            var smallSteps = DatabaseHelper.GetDailyBasedMeasurements((int)DBEnums.MeasurementType.Steps, date);
            stepsLevels = new List<float>();
            foreach (DbDailyMeasurement step in smallSteps)
            {
                stepsLevels.Add(step.Value);
            }

            // The largest daily measurement value, or 0 when there are none. The cast truncates,
            // so 899.7 becomes 899.
            MaxStepsPerHour = stepsLevels.Count > 0 ? (int)stepsLevels.Max() : 0;

            // One slot per hour, indexed 0-23 by hour of day.
            phoneStepsLevels = Enumerable.Repeat(0.0f, 24).ToList();

			var allStepEntriesForDate = DatabaseHelper.GetAllStepEntriesForDate (date);
			if(allStepEntriesForDate != null && allStepEntriesForDate.Count > 0)
			{
				foreach (var item in allStepEntriesForDate) 
				{
					// Entries are not summed: a later entry in the same hour replaces an earlier
					// one. Entries of 300 then 120 at 9:xx leave 120 in slot 9.
					phoneStepsLevels [item.Date.Hour] = item.Steps;
				}
			}

			// For today, the current hour is overwritten with the live counter value.
			if (date.Date == DateTime.Today)
				phoneStepsLevels [DateTime.Now.Hour] = StepCounterSettingsHelper.CurrentDaySteps;
        }

        /// <summary>
        /// Called to have the fragment instantiate its user interface view
        /// </summary>
        /// <param name="inflater">LayoutInflater's Inflater</param>
        /// <param name="container">ViewGroup's container</param>
        /// <param name="savedInstanceState">Saved instance state</param>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.SmallStepsChartLayout, container, false);
        }

        /// <summary>
        /// Called when the fragment's activity has been created and this
        /// fragment's view hierarchy instantiated.  It can be used to do final
        /// initialization once these pieces are in place, such as retrieving
        /// views or restoring state.  It is also useful for fragments that use
        /// {@link #setRetainInstance(boolean)} to retain their instance,
        /// as this callback tells the fragment when it is fully associated with
        /// the new activity instance.  This is called after {@link #onCreateView}
        /// and before {@link #onViewStateRestored(Bundle)}.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state</param>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Null when the fragment was created without NewInstance, for example by the system
            // through the empty constructor. In that case no chart is built.
            if (stepsLevels != null)
            {
                smallBarChart = new SmallBarChart(View, stepsLevels, phoneStepsLevels);
                AnimationHelper.AnimateSmallBarCharts(Activity, smallBarChart);
                smallBarChart.Show();
            }
        }

        /// <summary>
        /// Updates the small steps chart fragment.
        /// </summary>
        /// <param name="dt">DateTime Date</param>
        public void UpdateSmallStepsChartFragment(DateTime dt)
        {
            date = dt;

            var smallSteps = DatabaseHelper.GetDailyBasedMeasurements((int)DBEnums.MeasurementType.Steps, date);
            stepsLevels = new List<float>();
            foreach (DbDailyMeasurement step in smallSteps)
            {
                stepsLevels.Add(step.Value);
            }
            MaxStepsPerHour = stepsLevels.Count > 0 ? (int)stepsLevels.Max() : 0;

            phoneStepsLevels = Enumerable.Repeat(0.0f, 24).ToList();
			var allStepEntriesForDate = DatabaseHelper.GetAllStepEntriesForDate (date);
			if(allStepEntriesForDate != null && allStepEntriesForDate.Count > 0)
			{
				foreach (var item in allStepEntriesForDate) 
				{
					phoneStepsLevels [item.Date.Hour] = item.Steps;
				}
			}

			if (date.Date == DateTime.Today)
				phoneStepsLevels [DateTime.Now.Hour] = StepCounterSettingsHelper.CurrentDaySteps;

            // Covers an update that runs before OnActivityCreated has built the chart.
            if (smallBarChart == null)
            {
                smallBarChart = new SmallBarChart(View, stepsLevels, phoneStepsLevels);
            }
            smallBarChart.UpdateSmallBarChart(stepsLevels, phoneStepsLevels);
        }

    }
}
