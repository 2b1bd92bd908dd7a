/*
 * Shows one day's hydration against its goal, a count of cups left or cups drunk, and week
 * statistics, converting volumes for display when the saved unit setting is "Imperial".
 * NewInstance precomputes the goal and daily maxima, the average goal, the number of tracked days
 * and the selected day's total in whole cups. OnCreateView only inflates the layout.
 * OnActivityCreated hosts the week bar chart, binds the views, stacks a small chart over a
 * background chart and sets the unit labels. OnResume then refreshes every value through
 * SetProgress, so the refresh happens after binding, each time the screen returns.
 */
using System;
using System.Linq;
using System.Globalization;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalriVel;
using Android.Content;

namespace DalveTia
{
    public class HydrationChartFragment: Fragment
    {
        /// <summary>
        /// Set only by NewInstance. OnActivityCreated and SetProgress stop early when
        /// WeekDisplayData is null, as it is after recreation through the parameterless
        /// constructor.
        /// </summary>
        DateTime SelectedDate;
        WeeklyDisplayData WeekDisplayData;

        /// <summary>
        /// The child charts are created once per instance and reused when OnActivityCreated runs
        /// again.
        /// </summary>
        SmallHydrationChartFragment fragment;
        BackgroundChartFragment backgroundChart;
        ProgressCircle chart_progressBarMain;
        ProgressCircleSmall progressBarWeekAverage;
        ProgressCircleSmall vsWeekBeforeprogressBar;
        TextView chart_progressBarMainValue;
        TextView chartGoalValue;
        TextView weekAverageValue, weekAveragePercentage;
        TextView vsWeekBeforeValue, vsWeekBeforePercentage;
        TextView personalAverageValue;
        TextView highestChartBottomValue;
        TextView chartImageText;
        TextView cupsInGlass;
        TextView weekAverageLabel, vsWeekBeforeLabel, personalAverageLabel, userGroupLabel;
        TextView timesTrackedValue;
        TextView hydrationLabel;
        ImageView hydrationIcon;

        int MaxGoal;
        int MaxDaily;
        int AverageGoal;
        /// <summary>
        /// Number of the week's entries with a hydration measurement above 0. SetProgress shows it
        /// against the days since registration and then recounts it.
        /// </summary>
        int TrackRate;

        /// <summary>
        /// Ounces per cup. The metric code converts it through
        /// MeasurementsHelper.GetMetricHydrationNumber.
        /// </summary>
        int ozToCup = 8;
        /// <summary>
        /// The selected day's total as a whole number of cups. It is kept as text and turned back
        /// into a number with Convert.ToInt32 wherever it is compared.
        /// </summary>
        string cups;
        /// <summary>
        /// Only the exact value "Imperial" switches to ounces. Anything else, including null, is
        /// treated as metric.
        /// </summary>
        string measurementUnit;

        public HydrationChartFragment(): base()
        {

        }

        /// <summary>
        /// TrackRate counts every entry in the week with a positive measurement, and summ adds all
        /// entries that fall on SelectedDate, so duplicate entries for one day are all counted.
        /// </summary>
        public static HydrationChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
        {
            var instance = new HydrationChartFragment();
            instance.SelectedDate = date;
            instance.WeekDisplayData = weekDispData;

            instance.measurementUnit = UserDefaultsHelper.GetMeasurementUnit();

            var goalsList = weekDispData.DisplayData.Select(dd => dd.Hydration).Select(st => st.GoalValue).ToList();

            instance.TrackRate = weekDispData.DisplayData.Select(dd => dd.Hydration).Count(st => st.MeasurementValue > 0f);

            instance.MaxGoal = goalsList.Any() ? (int)goalsList.Max() : 0;
            instance.AverageGoal = (int)goalsList.DefaultIfEmpty(0f).Average();

            var summ = weekDispData.DisplayData.Where(dd => HelperMethods.isSameDay(dd.dayOfWeek.Date, instance.SelectedDate))
                .Select(dd => dd.Hydration.MeasurementValue).Sum();
            instance.MaxDaily = (int)weekDispData.DisplayData.Select(dd => dd.Hydration.MeasurementValue).Max();

            // Convert.ToInt32 rounds to the nearest whole number, with halves going to even: 2.6
            // cups gives "3" and 2.5 gives "2".
            var dSpentCups = summ / MeasurementsHelper.GetMetricHydrationNumber(instance.ozToCup);

            instance.cups = Convert.ToInt32(dSpentCups).ToString();

            return instance;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The views are looked up later through the View property, which holds the view
            // returned here once this method has returned.
            return inflater.Inflate(Resource.Layout.HydrationChartFragment, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // This early return leaves every view field null. SetProgress has its own null check
            // for this case.
            if (WeekDisplayData == null)
            {
                return;
            }

            var barChartFragment = HydrationBarFragment.NewInstance(WeekDisplayData);

            var max = Math.Max(MaxGoal, MaxDaily);
            // In Imperial mode the scale is max converted by GetImperialHydrationNumber and
            // rounded. Otherwise the stored value is used as it is.
            if(measurementUnit == "Imperial") {
                ChartHelper.ShowBarChartFragment(Activity, barChartFragment, (int)Math.Round((double)MeasurementsHelper.GetImperialHydrationNumber(max)));
            } else {
                ChartHelper.ShowBarChartFragment(Activity, barChartFragment, max);
            }
            ChartHelper.AddDaysToCalendar(View, WeekDisplayData);

            chart_progressBarMain = View.FindViewById<ProgressCircle>(Resource.Id.MainChart_goalProgress);
            chart_progressBarMain.SetMainColor (Resources.GetColor (Resource.Color.hydration_color));

            //Week Chart block
            progressBarWeekAverage = View.FindViewById<ProgressCircleSmall>(Resource.Id.WeekAverageProgressBar);
            progressBarWeekAverage.SetMainColor (Resources.GetColor (Resource.Color.hydration_color));
            vsWeekBeforeprogressBar = View.FindViewById<ProgressCircleSmall>(Resource.Id.VsWeekBeforeProgressBar);
            vsWeekBeforeprogressBar.SetMainColor (Resources.GetColor (Resource.Color.hydration_color));

            chart_progressBarMainValue = View.FindViewById<TextView>(Resource.Id.hydration_first_activity_count);
            hydrationLabel = View.FindViewById<TextView>(Resource.Id.hydration_second_activity_count);
            hydrationIcon = View.FindViewById<ImageView>(Resource.Id.hydration_second_activity_icon);
            chartGoalValue = View.FindViewById<TextView>(Resource.Id.BottomChart_GoalTitleValue);

            weekAverageValue = View.FindViewById<TextView>(Resource.Id.WeekAverageFirstValue);
            weekAveragePercentage = View.FindViewById<TextView>(Resource.Id.WeekAverageSecondValue);
            vsWeekBeforeValue = View.FindViewById<TextView>(Resource.Id.VsWeekBeforeFirstValue);
            vsWeekBeforePercentage = View.FindViewById<TextView>(Resource.Id.VsWeekBeforeSecondValue);
            personalAverageValue = View.FindViewById<TextView>(Resource.Id.PersonalBestValue);
            highestChartBottomValue = View.FindViewById<TextView>(Resource.Id.UsersPercentageValue);

            weekAverageLabel = View.FindViewById<TextView>(Resource.Id.WeekAverageFirst);
            vsWeekBeforeLabel = View.FindViewById<TextView>(Resource.Id.VsWeekBeforeFirst);
            personalAverageLabel = View.FindViewById<TextView>(Resource.Id.PersonalBestFirst);
            userGroupLabel = View.FindViewById<TextView>(Resource.Id.UsersPercentageFirst);
            chartImageText = View.FindViewById<TextView>(Resource.Id.MainChart_Image_textview);
            cupsInGlass = View.FindViewById<TextView>(Resource.Id.hydration_cups_count);
            timesTrackedValue = View.FindViewById<TextView>(Resource.Id.hydration_times_tracked);
            //fix date for new account
            if(SelectedDate.Year < 1000){
                SelectedDate = DateTime.Now;
            }
            // The small chart is built first because the background chart is scaled by its
            // MaxHydrationPerHour.
            if (fragment == null)
            {
                fragment = SmallHydrationChartFragment.NewInstance(SelectedDate);
            }
            if (backgroundChart == null)
            {
                backgroundChart = BackgroundChartFragment.NewInstance(fragment.MaxHydrationPerHour);
            }
            // Both are placed in the same container, the small chart on top of the background.
            // Committing this way allows state loss so it does not throw after the state is saved.
            Activity.FragmentManager.BeginTransaction().Replace(Resource.Id.barchart_small_container_hydration, backgroundChart)
                .Add(Resource.Id.barchart_small_container_hydration, fragment).CommitAllowingStateLoss();
            // This needs the label views bound above.
            Setlabels();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Dropping the cached culture data lets the number formatting in SetProgress pick up
            // changed locale settings.
            CultureInfo.CurrentCulture.ClearCachedData();
            // Android calls OnResume after OnActivityCreated, so the views are bound by now unless
            // the week data was null.
            SetProgress();
        }
        private void SetProgress()
        {
            if(WeekDisplayData == null) {
                return;
            }

            var SelectedDayData = WeekDisplayData.GetDisplayDataForDay(SelectedDate);

            if (SelectedDayData != null)
            {
                var flowerProgress = new FlowerProgress(SelectedDayData);
                chart_progressBarMain.SetProgress(flowerProgress.HydrationAngle);
                // Reaching UserDefaultsHelper.CIRCLE_DEGREE switches to the target icon and white
                // text.
                if (flowerProgress.HydrationAngle >= UserDefaultsHelper.CIRCLE_DEGREE)
                {
                    hydrationIcon.SetImageResource(Resource.Drawable.hydration_target_icon);
                    hydrationLabel.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
                    chart_progressBarMainValue.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
                }
                // Stored values are converted only for display. Metric values are shown unchanged.
                float value = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound(SelectedDayData.Hydration.MeasurementValue) : SelectedDayData.Hydration.MeasurementValue;
                chart_progressBarMainValue.Text = value.ToString();
                if(measurementUnit == "Imperial") {
                    hydrationLabel.Text = "oz";
                } else {
                    hydrationLabel.Text = "ml";
                }

            }

            // In Imperial mode the goal is rounded with an extra argument of 1. The result is
            // reused below for today's cup count.
            float goal = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound(SelectedDayData.Hydration.GoalValue, 1) : SelectedDayData.Hydration.GoalValue;
            if(measurementUnit == "Imperial") {
                chartGoalValue.Text = goal.ToString() + " oz";
            } else {
                chartGoalValue.Text = goal.ToString() + " ml";
            }

            // Today shows the cups still to drink. Any other day shows the cups drunk, as computed
            // in NewInstance.
            if(HelperMethods.isSameDay(SelectedDate, DateTime.Now)){
                int goalCups;

                if(measurementUnit == "Imperial") {
                    // Integer division by 8 truncates, so a 64 oz goal gives 8 cups and a 70 oz
                    // goal also gives 8.
                    goalCups = Convert.ToInt32((int)Math.Round((double)goal) / ozToCup);
                } else {
                    goalCups = Convert.ToInt32((int)Math.Round((double)goal) / MeasurementsHelper.GetMetricHydrationNumber(ozToCup));
                }

                // Clamped at 0: a goal of 8 cups with 3 drunk leaves 5, and with 10 drunk leaves
                // 0.
                var cupsLeft = goalCups - Convert.ToInt32(cups);
                if (cupsLeft < 0)
                {
                    cupsLeft = 0;
                }

                chartImageText.Text = "Drink " + cupsLeft + " more cups of\n water.";
                cupsInGlass.Text = cupsLeft.ToString ();
                // Counts of 100 or more use 14sp instead of 22sp.
                if (cupsLeft < 100) {
                    cupsInGlass.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
                } else {
                    cupsInGlass.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                }
            } else {
                chartImageText.Text = "You had " + cups + " cups of\n water.";
                cupsInGlass.Text = cups;
                if (Convert.ToInt32 (cups) < 100) {
                    cupsInGlass.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
                } else {
                    cupsInGlass.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                }
             }

            if (WeekDisplayData.UserAverageData != null)
            {
                // Percentages are measured against the average goal. WeekAverage 1500 with
                // AverageGoal 2000 gives 75%. When AverageGoal is 0, the texts and rings keep
                // their defaults.
                if (AverageGoal > 0)
                {
                    var weekAveragePercent = AverageGoal == 0 ? 0 : WeekDisplayData.UserAverageData.AvgHydration.WeekAverage * 100 / AverageGoal;
                    weekAveragePercentage.Text = weekAveragePercent + "%";
                    progressBarWeekAverage.SetProgress (FlowerProgress.GetArcPercentage (weekAveragePercent));
                    var vsWeekBeforePercent = AverageGoal == 0 ? 0 : WeekDisplayData.UserAverageData.AvgHydration.VSweekBefore * 100 / AverageGoal;
                    vsWeekBeforePercentage.Text = vsWeekBeforePercent + "%";
                    vsWeekBeforeprogressBar.SetProgress (FlowerProgress.GetArcPercentage (vsWeekBeforePercent));
                }

                float personalAverage = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)WeekDisplayData.UserAverageData.AvgHydration.PersonalAverage) : WeekDisplayData.UserAverageData.AvgHydration.PersonalAverage;
                personalAverageValue.Text = personalAverage.ToString();

                var user = DatabaseHelper.GetCurrentUser();
                // Without a current user, registration counts as today, so only a week that
                // contains today yields a nonzero day count.
                DateTime regDate = DateTime.Now;
                if(user != null){
                    regDate = DatabaseHelper.GetCurrentUser().RegistrationDate;
                }

                var today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 00, 00, 00);
                // The one-second time on regDay has no effect, because both dates are compared
                // through .Date.
                var regDay = new DateTime(regDate.Year, regDate.Month, regDate.Day, 00, 00, 01);

                // A registration date in the future skips the rate.
                if(today.Date >= regDay.Date){
                    // TrackRate counts this week's tracked days, so the days used are the week's
                    // days from registration through today.
                    int daysUsed = WeekDisplayData.DisplayData.Count(dd => dd.dayOfWeek.Date >= regDay.Date && dd.dayOfWeek.Date <= today.Date);
                    // Take a registration on Wednesday, today being Friday, and a Monday-to-Sunday
                    // week: daysUsed is 3, and a TrackRate of 2 then shows 66%, because integer
                    // division truncates. A week that ends before registration gives daysUsed 0
                    // and shows 0%.
                    var trackRate = daysUsed == 0 ? 0 : TrackRate * 100 / daysUsed;

                    highestChartBottomValue.Text = trackRate.ToString () + "%";
                }

                float weekAverage = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)WeekDisplayData.UserAverageData.AvgHydration.WeekAverage) : WeekDisplayData.UserAverageData.AvgHydration.WeekAverage;
                float vsWeekBefore = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)WeekDisplayData.UserAverageData.AvgHydration.VSweekBefore) : WeekDisplayData.UserAverageData.AvgHydration.VSweekBefore;

                weekAverageValue.Text = weekAverage.ToString();
                vsWeekBeforeValue.Text = vsWeekBefore.ToString();
            }

            if (WeekDisplayData.DisplayData != null)
            {
                // This recount comes after the rate above has been shown, so the new count is used
                // on the next SetProgress call.
                TrackRate = WeekDisplayData.DisplayData.Select(dd => dd.Hydration).Count(st => st.MeasurementValue > 0f);
            }
            else
            {
                TrackRate = 0;
            }

            // Times tracked counts the selected day's stored entries with a value above 0. A null
            // result shows 0.
            var measurements = DatabaseHelper.GetDailyHydration(SelectedDate);
            int timesTracked = 0;
            if(measurements != null){
                timesTracked = measurements.Where(dd => dd.Value > 0).Count();
            }

            timesTrackedValue.Text = timesTracked.ToString();
        }

        /// <summary>
        /// Uses the same unit rule as SetProgress. The personal-average and user-group labels add "
        /// / day".
        /// </summary>
        private void Setlabels(){
            string label = measurementUnit == "Imperial" ? " oz" : " ml";
            weekAverageLabel.Text = label;
            vsWeekBeforeLabel.Text = label;
            personalAverageLabel.Text = label + " / day";
            userGroupLabel.Text = label + " / day";
        }
    }
}
