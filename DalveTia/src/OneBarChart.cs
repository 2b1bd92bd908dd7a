/*
 * Holds one day-bar's views and numbers, with PercentageValue giving the measurement as a fraction
 * of the goal.
 */
using Android.Widget;

namespace DalveTia
{
    public class OneBarChart
    {
        public TextView DateTextView;
        public RelativeLayout GoalLayout;
        public LinearLayout PercentageLayout;
        public float GoalValue;
        public float MesurementValue;
        public DailyDisplayData DailyData;
        /// <summary>
        /// Reading it with goal 0 and measurement 4 sets GoalValue to 4 and returns 1. Setting 0.5
        /// with goal 8 makes the measurement 4.
        /// </summary>
        public float PercentageValue
        {
            get
            {
                if (GoalValue == 0 && MesurementValue == 0)
                {
                    return 0;
                }
                if (GoalValue == 0 && MesurementValue != 0) // if there is measurement but no goal
                {
                    GoalValue = MesurementValue; // Set Goalvalue As MeasurementValue
                }
                
                return MesurementValue / GoalValue;
            }
            set { MesurementValue = value * GoalValue; }
        }
    }
}
