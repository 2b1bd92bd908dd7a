/*
 * Gathers the seven day-bars of a weekly chart from a root view, pairing each day's date label,
 * goal layout and percentage layout with the matching entry of the week's display data.
 * MaxBarHeight comes from the first goal layout's height. MaxGoalAndValue reports the largest goal
 * or measurement across all bars held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.Views;
using Android.Content;

namespace DalveTia
{
    public class BarChart : IChartable
    {
        /// <summary>
        /// Read from LayoutParameters.Height, so it is either a pixel size or a negative Android
        /// constant such as -1 for match-parent, not a measured height.
        /// </summary>
        public float MaxBarHeight;
        /// <summary>
        /// Holds seven entries in day order once the weekly constructor runs; this constructor
        /// leaves GoalValue and MesurementValue at 0.
        /// </summary>
        public List<OneBarChart> BarCharts;

        public BarChart(View rootView, DatePickerWeek week)
        {}
        /// <summary>
        /// Needs weekProgress.DisplayData to hold at least seven entries. Bar i takes
        /// DisplayData[i], dateTextView numbered i + 1, and goalLayout and percentageLayout with
        /// suffix i + 1, except the first bar, whose layout ids carry no suffix.
        /// </summary>
        public BarChart(View rootView, WeeklyDisplayData weekProgress)
        {
            RelativeLayout goalLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.goalLayout);
            // Only the first day's goal layout sets the height; the other six are not consulted
            // for it.
            MaxBarHeight = goalLayout.LayoutParameters.Height;
            BarCharts = new List<OneBarChart>();
            
            BarCharts.Add(new OneBarChart
            {
                DateTextView = (TextView)rootView.FindViewById(Resource.Id.dateTextView1),
                GoalLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.goalLayout),
                PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.percentageLayout),
                DailyData = weekProgress.DisplayData[0]
            });
            BarCharts.Add(new OneBarChart
            {
                DateTextView = (TextView)rootView.FindViewById(Resource.Id.dateTextView2),
                GoalLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.goalLayout2),
                PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.percentageLayout2),
                DailyData = weekProgress.DisplayData[1]
            });
            BarCharts.Add(new OneBarChart
            {
                DateTextView = (TextView)rootView.FindViewById(Resource.Id.dateTextView3),
                GoalLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.goalLayout3),
                PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.percentageLayout3),
                DailyData = weekProgress.DisplayData[2]
            });
            BarCharts.Add(new OneBarChart
            {
                DateTextView = (TextView)rootView.FindViewById(Resource.Id.dateTextView4),
                GoalLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.goalLayout4),
                PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.percentageLayout4),
                DailyData = weekProgress.DisplayData[3]
            });
            BarCharts.Add(new OneBarChart
            {
                DateTextView = (TextView)rootView.FindViewById(Resource.Id.dateTextView5),
                GoalLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.goalLayout5),
                PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.percentageLayout5),
                DailyData = weekProgress.DisplayData[4]
            });
            BarCharts.Add(new OneBarChart
            {
                DateTextView = (TextView)rootView.FindViewById(Resource.Id.dateTextView6),
                GoalLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.goalLayout6),
                PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.percentageLayout6),
                DailyData = weekProgress.DisplayData[5]
            });
            // Seventh and last bar; DisplayData[6] is the highest index read.
            BarCharts.Add(new OneBarChart
            {
                DateTextView = (TextView)rootView.FindViewById(Resource.Id.dateTextView7),
                GoalLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.goalLayout7),
                PercentageLayout = (LinearLayout)rootView.FindViewById(Resource.Id.percentageLayout7),
                DailyData = weekProgress.DisplayData[6]
            });            
        }

        public void SetValues()
        {
            
        }


        /// <summary>
        /// The Any checks return 0 for an empty list, where Max would throw. For example, goals 5,
        /// 8, 0 and measurements 3, 10, 2 give a max goal of 8 and a max measurement of 10, so the
        /// result is 10.
        /// </summary>
        public float MaxGoalAndValue()
        {
            var goals =BarCharts.Select(bc=>bc.GoalValue).ToList();
            float  maxGoal = goals.Any() ? goals.Max():0;

            var measurements = BarCharts.Select(bc => bc.MesurementValue).ToList();
            float maxMeasurements = measurements.Any() ? measurements.Max() : 0;

           return Math.Max(maxGoal, maxMeasurements);
        }
        
          
        
    }
}
