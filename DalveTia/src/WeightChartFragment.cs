/*
 * Shows one week of weight data for a chosen date: goal progress, body fat, BMI, lean mass, BMR,
 * week averages, and the week's highest and lowest weights. NewInstance stores the date and week
 * data and precomputes goal and daily maxima. OnActivityCreated builds the bar chart, looks up
 * every view and prepares a buy-a-scale dialog that is offered when the user has no scale.
 * OnResume then fills the values through SetProgress and SetSinceLastSync, so the view lookups
 * must already have happened. Weights are converted with MeasurementsHelper whenever the unit
 * preference is "Imperial".
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalriVel;
using System.Globalization;
using System.Linq;
using Android.Text;
using Android.Support.V4.App;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Util;
using DalveTia.Activities;
using Button = Android.Widget.Button;
using CheckBox = Android.Widget.CheckBox;

namespace DalveTia
{
    /// <summary>
    /// The fields below are filled in stages: data fields by NewInstance, view fields by
    /// OnActivityCreated, and their contents by OnResume, which relies on both earlier stages.
    /// </summary>
    public class WeightChartFragment : Android.App.Fragment
    {
        //Members
        DateTime selectedDate;
        /// <summary>
        /// Null when Android recreates the fragment through the parameterless constructor; both
        /// lifecycle methods then return before touching any view.
        /// </summary>
        WeeklyDisplayData weekDisplayData;
        ProgressCircleSmall chartProgressBarMain;
        ProgressCircleSmall chartBodyFatProgressBar;
        ProgressCircle chartLbmProgessBar;
        ProgressCircle chartBmrProgessBar;
        ProgressCircleSmall progressBarWeekAverage;
        ProgressCircleSmall vsWeekBeforeprogressBar;
        TextView chartProgressBarMainValue;
        TextView chartGoalValue;
        TextView weekAverageValue;
        TextView weekAveragePercentage;
        TextView vsWeekBeforeValue;
        TextView vsWeekBeforePercentage;
        TextView lowestWeightBottomValue;
        TextView highestWeightBottomValue;
        TextView lowestWeightBottomValue2;
        TextView highestWeightBottomValue2;
        TextView daysSinceStartValue;
        TextView bodyMassIndexValue;
        TextView startingWeightValue;
        TextView sinceLastSync;
        TextView weightLabel;
        TextView lbmLabel;

        /* header overlay help button*/
        ImageView helpButton;
        TextView weekAverageLabel;
        TextView vsWeekBeforeLabel;
        TextView personalAverageLabel;
        TextView userGroupLabel;

        /* Body Mass Index Items */
        ProgressCircleSmall bmiProgressCircle;
        TextView bmrValue;
        TextView lbmValue;
        TextView bodyFatIndexValue;
        BMIRuler bmiRuler;

        /// <summary>
        /// The three goal and daily figures are computed once in InitializeComponents and truncated
        /// to int, so 82.7 becomes 82.
        /// </summary>
        int maxGoal;
        int maxDaily;
        int averageGoal;


        Dialog dialog;
        string measurementUnit;
        /// <summary>
        /// Degrees of arc per percent (3.6), so a percentage maps onto a full 360-degree circle.
        /// </summary>
        private const float CIRCLE_ARC = 360 / 100f;


        /// <summary>
        /// Android needs a public parameterless constructor to recreate fragments; an instance made
        /// this way has no week data and shows nothing.
        /// </summary>
        public WeightChartFragment()
        {
        }

        public static WeightChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
        {
            // The object initializer sets the date and data before InitializeComponents runs,
            // which reads weekDisplayData and would fail on null.
            var fragment = new WeightChartFragment { selectedDate = date, weekDisplayData = weekDispData };
            fragment.InitializeComponents();
            return fragment;
        }

        public void InitializeComponents()
        {
            // One goal value per displayed day, taken from each day's weight entry.
            var goalList = weekDisplayData.DisplayData.Select(dd => dd.Weight).Select(st => st.GoalValue).ToList();
            // Max throws on an empty sequence, hence the Any guard that yields 0 for an empty
            // week.
            maxGoal = (goalList.Any()) ? (int)goalList.Max() : 0;

            // DefaultIfEmpty adds a single 0 for an empty week so Average returns 0 instead of
            // throwing; goals 70, 72 and 74 give 72.
            averageGoal = (int)goalList.DefaultIfEmpty().Average();

            measurementUnit = UserDefaultsHelper.GetMeasurementUnit();
            // Same empty guard as above for the heaviest measured value of the week, truncated to
            // int.
            maxDaily = (int)weekDisplayData.DisplayData.Select(dd => dd.Weight.MeasurementValue).DefaultIfEmpty().Max();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.WeightScreen, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Without data no views are looked up and the help button stays unwired, so OnResume
            // also has to skip its work.
            if (weekDisplayData == null)
            {
                return;
            }

            //Progress Circles
            var weightBarFragment = WeightBarFragment.NewInstance(weekDisplayData);
            // The bar chart is scaled to the larger of goal and measurement; with maxGoal 80 and
            // maxDaily 85 the scale is 85, or that value converted and rounded in imperial units.
            var barMaxValue = Math.Max(maxGoal, maxDaily);
            if (measurementUnit == "Imperial")
            {
                var imperialMax = (int)Math.Round(MeasurementsHelper.GetImperialWeightNumber(barMaxValue));
                ChartHelper.ShowBarChartFragment(Activity, weightBarFragment, imperialMax);
            }
            else
            {
                ChartHelper.ShowBarChartFragment(Activity, weightBarFragment, barMaxValue);
            }
            // Calendar day labels are filled from the same week data as the bars.
            ChartHelper.AddDaysToCalendar(View, weekDisplayData);
            chartProgressBarMain = View.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarCenter);
            chartBodyFatProgressBar = View.FindViewById<ProgressCircleSmall>(Resource.Id.weightBodyFatProgressCircle);
            chartLbmProgessBar = View.FindViewById<ProgressCircle>(Resource.Id.weightlbmprogressbar);
            chartBmrProgessBar = View.FindViewById<ProgressCircle>(Resource.Id.weightbmrprogressbar);
            // The main, body-fat, week-average and BMI circles use the weight color; the lean-mass
            // and BMR circles are drawn white.
            chartProgressBarMain.SetMainColor(Resources.GetColor(Resource.Color.weightcolor));
            chartLbmProgessBar.SetMainColor(Color.White);
            chartBmrProgessBar.SetMainColor(Color.White);
            chartBodyFatProgressBar.SetMainColor(Resources.GetColor(Resource.Color.weightcolor));

            progressBarWeekAverage = View.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarWeekAverage);
            progressBarWeekAverage.SetMainColor(Resources.GetColor(Resource.Color.weightcolor));
            vsWeekBeforeprogressBar = View.FindViewById<ProgressCircleSmall>(Resource.Id.vsWeekBeforeprogressBar);
            // The comparison with the previous week uses a different color from the week-average
            // circle.
            vsWeekBeforeprogressBar.SetMainColor(Resources.GetColor(Resource.Color.vitalitycolor));

            chartProgressBarMainValue = View.FindViewById<TextView>(Resource.Id.textValue);

            chartGoalValue = View.FindViewById<TextView>(Resource.Id.chartProgressBarGoalvalueLabel);

            weekAverageValue = View.FindViewById<TextView>(Resource.Id.weekAverageTextValue);
            weekAveragePercentage = View.FindViewById<TextView>(Resource.Id.progressPercentageWeek);
            vsWeekBeforeValue = View.FindViewById<TextView>(Resource.Id.vsWeekBeforeValue);
            vsWeekBeforePercentage = View.FindViewById<TextView>(Resource.Id.vsWeekBeforePercentageTextBox);
            highestWeightBottomValue = View.FindViewById<TextView>(Resource.Id.chartProgressBarBottomValueLabel);
            lowestWeightBottomValue = View.FindViewById<TextView>(Resource.Id.chartProgressBarBottomValueLabel2);

            daysSinceStartValue = View.FindViewById<TextView>(Resource.Id.daysSinceStartValue);
            bodyMassIndexValue = View.FindViewById<TextView>(Resource.Id.bodyMassIndexValue);

            lowestWeightBottomValue2 = View.FindViewById<TextView>(Resource.Id.chartProgressBarBottomValueLabel2Bottom);
            highestWeightBottomValue2 = View.FindViewById<TextView>(Resource.Id.chartProgressBarBottomValueLabelBottom);

            startingWeightValue = View.FindViewById<TextView>(Resource.Id.startingWeightValue);

            lbmLabel = View.FindViewById<TextView>(Resource.Id.weightlbmlabel);
            sinceLastSync = View.FindViewById<TextView>(Resource.Id.sinceLastSync);
            weightLabel = View.FindViewById<TextView>(Resource.Id.sinceLastSync2);

            weekAverageLabel = View.FindViewById<TextView>(Resource.Id.contentWeightWeektAverageLabelTitle);
            vsWeekBeforeLabel = View.FindViewById<TextView>(Resource.Id.contentWeightVsWeekAverageLabelTitle);
            personalAverageLabel = View.FindViewById<TextView>(Resource.Id.contentWeightPersonalAverageLabelTitle);
            userGroupLabel = View.FindViewById<TextView>(Resource.Id.contentWeightUserGroupLabelTitle);

            helpButton = View.FindViewById<ImageView>(Resource.Id.weightOverlayHelpButton);
            // Opens the weight help overlay screen.
            helpButton.Click += OnOverlayHelpClick;
            /* body mass index items */
            bmrValue = View.FindViewById<TextView>(Resource.Id.bmrValue);
            lbmValue = View.FindViewById<TextView>(Resource.Id.lbmValue);
            bodyFatIndexValue = View.FindViewById<TextView>(Resource.Id.bodyFatIndexValue);
            bmiRuler = View.FindViewById<BMIRuler>(Resource.Id.bmiRuler);
            bmiProgressCircle = View.FindViewById<ProgressCircleSmall>(Resource.Id.bmiProgressCircle);
            bmiProgressCircle.SetMainColor(Resources.GetColor(Resource.Color.weightcolor));

            // Setlabels writes the unit suffix into four labels found above, so it must stay after
            // these lookups.
            Setlabels();

            var contentCircleLayout = View.FindViewById<RelativeLayout>(Resource.Id.contentSummaryCircle);
            var checkupCircleLayout = View.FindViewById<LinearLayout>(Resource.Id.contentSummaryLayout);

            // The dialog is built on every OnActivityCreated but shown only when no scale is
            // linked and the stored preference allows it.
            dialog = new Dialog(Activity);
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            dialog.SetContentView(Resource.Layout.PopupBuyADevice);
            dialog.SetCanceledOnTouchOutside(false);

            TextView instructionLink = dialog.FindViewById<TextView>(Resource.Id.instructionsLink);
            instructionLink.TextFormatted = Html.FromHtml(UserDefaultsHelper.BUY_SCALE_DESCRIPTION);

            TextView buyADevice = dialog.FindViewById<TextView>(Resource.Id.buyADevice);
            // Opens the device manager for weight and closes the dialog; unlike cancel it leaves
            // the preference unchanged, so the dialog can appear again later.
            buyADevice.Click += (sender, args) =>
            {
                var pluginIntent = new Intent(Activity, typeof(DeviceManagerActivity));
                pluginIntent.PutExtra("title", "Weight");
                StartActivity(pluginIntent);
                // Guard so Dismiss is called only on a dialog that is actually visible.
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
                }
            };

            TextView cancelTextview = (TextView)dialog.FindViewById(Resource.Id.cancelTextview);
            // Cancelling stores "false" for the preference, which stops the dialog from being
            // offered again.
            cancelTextview.Click += (sender, args) =>
            {
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
                    UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowWeightDialog, "false");
                }
            };

            // Skips the scale check and dialog while the hosting activity is finishing, when a
            // dialog cannot be shown.
            if (Activity != null && !Activity.IsFinishing)
            {
                // Without a linked scale, the summaries are dimmed and the buy-a-scale dialog is offered.
                var device = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale);
                if (device == null)
                {
                    contentCircleLayout.Alpha = 0.3f;
                    checkupCircleLayout.Alpha = 0.3f;
                    // Only the exact stored string "true" shows the dialog.
                    bool show = UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowWeightDialog).Equals("true");
                    if (show)
                    {
                        dialog.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and shows an alert on the UI thread when there is no network connection;
        /// callers return early on false.
        /// </summary>
        private bool CheckInternetConnection()
        {
            if (!HelperMethods.IsNetworkConnectionOn(Activity, false))
            {
                Activity.RunOnUiThread(() =>
                {
                    var aBuilder = new Android.App.AlertDialog.Builder(Activity);
                    aBuilder.SetTitle("No Internet connection");
                    aBuilder.SetIcon(global::Android.Resource.Drawable.IcDialogAlert);
                    aBuilder.SetMessage("Please check your connection and try again");
                    aBuilder.SetPositiveButton("OK", (ss, ee) => { });
                    aBuilder.Show();
                }
                );
                return false;
            }
            return true;
        }

        /// <summary>
        /// After the connectivity check, opens the learn-more address in a viewer activity; if
        /// starting it throws, an alert names the support link instead.
        /// </summary>
        void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
        {
            if (!CheckInternetConnection())
            {
                return;
            }

            try
            {
                var uri = Android.Net.Uri.Parse(Global.LearnMoreScale);
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch (Exception)
            {
                Activity.RunOnUiThread(() =>
                {
                    var aBuilder = new Android.App.AlertDialog.Builder(Activity);
                    aBuilder.SetTitle("Can not open url");
                    aBuilder.SetIcon(global::Android.Resource.Drawable.IcDialogAlert);
                    aBuilder.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
                    aBuilder.SetPositiveButton("OK", (ss, ee) => { });
                    aBuilder.Show();
                });
            }
        }

        /// <summary>
        /// Starts the weight overlay detail activity without extras.
        /// </summary>
        void OnOverlayHelpClick(object sender, EventArgs e)
        {
            var deviceIntent = new Intent(Activity, typeof(DalveTia.Activities.OverlayWeightDetailActivity));
            StartActivity(deviceIntent);
        }

        /// <summary>
        /// Values are recomputed on every resume, so changes made elsewhere in the database appear
        /// when the user returns.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (weekDisplayData == null)
            {
                return;
            }
            SetProgress();
            SetSinceLastSync();
        }

        /// <summary>
        /// Shows the change between the first two weight entries returned for now, converted to the
        /// display unit.
        /// </summary>
        void SetSinceLastSync()
        {
            var measurements = DatabaseHelper.GetLastWeightOnDateTimeForSinceLastSync(DateTime.Now);
            // With fewer than two readings there is no difference to show, so a plain "0" is
            // written.
            if (measurements.Count < 2)
            {
                sinceLastSync.Text = "0";
            }
            else
            {
                decimal weightDiffrence = measurements[0].Value - measurements[1].Value;
                var convertedWeightValue = measurementUnit == "Imperial"
                    ? MeasurementsHelper.GetImperialWeightNumber((float)weightDiffrence)
                    : (float)weightDiffrence;
                // A positive change gets an explicit plus sign: readings 80.4 and 79.9 give
                // "+0.5"; negatives already carry a minus and zero shows "0.0".
                sinceLastSync.Text = string.Format(convertedWeightValue > 0 ? "+{0:0.0}" : "{0:0.0}", convertedWeightValue);
            }
        }

        /// <summary>
        /// Converts a percentage to degrees of arc: 25 gives 90 and 100 gives 360; the result is
        /// truncated toward zero.
        /// </summary>
        public static int GetArcPercentage(int mesurementValue)
        {
            return (int)(CIRCLE_ARC * mesurementValue);
        }

        void SetProgress()
        {
            // When the selected day has no entry, the main circle, goal label and day count keep
            // their previous contents.
            var selectedDayData = weekDisplayData.GetDisplayDataForDay(selectedDate);

            if (selectedDayData != null)
            {
                var weightGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Weight);
                decimal currentWeight = DatabaseHelper.GetLastWeightForDate(selectedDate).Value;
                // The starting weight is the last reading before goal tracking began;
                // isLesThanStart is true when the goal weight lies below it.
                decimal startWeight = DatabaseHelper.GetLastWeightBeforeDate(weightGoal.GoalTrackingStart).Value;
                bool isLesThanStart = weightGoal.MondayValue < (float)startWeight;
                float totalDiff = Math.Abs(weightGoal.MondayValue - (float)startWeight);
                DbGoalSettings cloudgoal = GlobalBundle.dbAllGoalSettings;
                int progress = 0;
                // Progress stays 0 when the goal is switched off or the goal equals the start,
                // which also avoids dividing by zero.
                if (cloudgoal.IsWeightGoalOn && totalDiff > 0)
                {
                    // Start 90, goal 80, current 85: |85 - 90| / 10 * 100 = 50 percent, which
                    // becomes 180 degrees below.
                    progress = (int)Math.Round((double)((float)Math.Abs(currentWeight - startWeight) / totalDiff * 100));
                    if (isLesThanStart)
                    {
                        // Moving away from the goal, such as gaining weight on a loss goal, shows
                        // no progress instead of a positive value.
                        if (currentWeight > startWeight)
                        {
                            progress = 0;
                        }
                    }
                    else
                    {
                        if (currentWeight < startWeight)
                        {
                            progress = 0;
                        }
                    }
                }
                chartProgressBarMain.SetProgress(GetArcPercentage(progress));

                // Manual readings reset the main color and pass false to the bar width setter; all
                // other readings pass true.
                if (DatabaseHelper.GetLastWeightForDate(selectedDate).MeasurementSubtypeId == (int?)DBEnums.MeasureSubtype.Manual)
                {
                    chartProgressBarMain.SetMainColor(Resources.GetColor(Resource.Color.weightcolor));
                    chartProgressBarMain.SetBarPaintWidthForManualWeight(false);
                }
                else
                {
                    chartProgressBarMain.SetBarPaintWidthForManualWeight(true);
                }

                // The lean-mass and BMR circles are always drawn as full rings.
                chartLbmProgessBar.SetProgress(360);
                chartLbmProgessBar.SetCircleAnimation(360, true);
                chartBmrProgessBar.SetProgress(360);
                chartBmrProgessBar.SetCircleAnimation(360, true);

                var valueToSetInMainCircle = measurementUnit == "Imperial"
                    ? MeasurementsHelper.GetImperialWeightNumber((float)currentWeight)
                    : (float)currentWeight;
                chartProgressBarMainValue.Text = string.Format("{0:0.0}", valueToSetInMainCircle);

                var dbgoal = DatabaseHelper.GetGoalValuesForDate(selectedDate);

                var valueToSetInMainCircleGoalsLabel = measurementUnit == "Imperial"
                    ? MeasurementsHelper.GetImperialWeightNumber(dbgoal.WeightGoal)
                    : dbgoal.WeightGoal;

                // Convert.ToInt32 rounds to the nearest whole number, so a goal of 72.6 displays
                // as 73.
                chartGoalValue.Text = Convert.ToInt32(valueToSetInMainCircleGoalsLabel).ToString();

                DateTime regDate;
                // The registration date is parsed first with the exact server format and otherwise
                // through Converter; either way it is moved to local time before counting days.
                if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER,
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out regDate))
                {
                    regDate = regDate.ToLocalTime();
                }
                else
                {
                    var startingUserDateOfGoals = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
                    regDate = startingUserDateOfGoals.ToLocalTime();
                }
                // Whole days from the local registration date to today, rounded by
                // Convert.ToInt32.
                int count = Convert.ToInt32((DateTime.Today.Date - regDate.Date).TotalDays);
                daysSinceStartValue.Text = Convert.ToString(count);
            }
            // Averages and body composition are updated independently of whether the selected day
            // has data.
            if (weekDisplayData.UserAverageData != null)
            {
                if (averageGoal > 0)
                {
                    // Integer percentage of the average goal: a week average of 70 against a goal
                    // of 80 gives 7000 / 80 = 87 percent.
                    int progress = averageGoal == 0 ? 0 : (weekDisplayData.UserAverageData.AvgWeight.WeekAverage * 100) / averageGoal;
                    weekAveragePercentage.Text = Convert.ToString(progress) + "%";
                    progressBarWeekAverage.SetProgress(FlowerProgress.GetArcPercentage(progress));
                    int vsweekbefore = averageGoal == 0 ? 0 : (weekDisplayData.UserAverageData.AvgWeight.VSweekBefore * 100) / averageGoal;

                    vsWeekBeforePercentage.Text = Convert.ToString(vsweekbefore) + "%";
                    vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage(vsweekbefore));
                }
                var weekAverageNum = measurementUnit == "Imperial"
                    ? MeasurementsHelper.GetImperialWeightNumber(weekDisplayData.UserAverageData.AvgWeight.WeekAverage)
                    : (float)weekDisplayData.UserAverageData.AvgWeight.WeekAverage;

                var vsWeekBeforeNum = measurementUnit == "Imperial"
                    ? MeasurementsHelper.GetImperialWeightNumber((float)weekDisplayData.UserAverageData.AvgWeight.VSweekBefore)
                    : (float)weekDisplayData.UserAverageData.AvgWeight.VSweekBefore;

                Console.WriteLine("weightTB: {0}", weekAverageNum);
                // Both averages are shown as whole numbers rounded by Convert.ToInt32.
                weekAverageValue.Text = Convert.ToInt32(weekAverageNum).ToString();
                vsWeekBeforeValue.Text = Convert.ToInt32(vsWeekBeforeNum).ToString();
                /* weight data section */

                var user = DatabaseHelper.GetCurrentUser();
                // Without a current user the body composition and highest/lowest fields keep their
                // previous contents.
                if (user == null)
                {
                    return;
                }
                // Uses the selected day's measurement when there is one, otherwise the user's
                // stored weight.
                float localWeight = 0;
                if (selectedDayData != null)
                {
                    localWeight = selectedDayData.Weight.MeasurementValue;
                }
                else
                {
                    localWeight = (float)user.Weight;
                }
                var height = user.Height;
                var isMale = user.Gender == (int)DBEnums.Gender.Male;
                var age = user.Age;
                // body fat data
                var fatData = DatabaseHelper.GetLastFatForDate(selectedDate);
                // A body fat value of zero or above 100 is treated as missing and both related
                // labels show "--" in the disabled color.
                if (fatData.Value == 0 || fatData.Value > 100)
                {

                    lbmValue.SetTextColor(Resources.GetColor(Resource.Color.disabledcolor));
                    bodyFatIndexValue.SetTextColor(Resources.GetColor(Resource.Color.disabledcolor));
                    /*  display "--" instead of zero in case of no weight data available  */
                    lbmValue.Text = "--";
                    bodyFatIndexValue.Text = "--";
                    /*  overwrite decimal measurement value with zero integer to avoid bad formatting value */
                    fatData.Value = 0;
                }
                else
                {
                    lbmValue.SetTextColor(Resources.GetColor(Resource.Color.weightcolor));
                    bodyFatIndexValue.SetTextColor(Resources.GetColor(Resource.Color.weightcolor));

                    // Lean mass is computed from the weight in the display unit, so its result
                    // matches the unit suffix written by Setlabels.
                    double cconvertedLocalWeight = localWeight;
                    if (measurementUnit == "Imperial")
                    {
                        cconvertedLocalWeight = MeasurementsHelper.GetImperialWeightNumber(localWeight);
                    }
                    double appLbm = CommonBusiness.CalculateLBMValue(cconvertedLocalWeight, (double)fatData.Value);
                    lbmValue.Text = Convert.ToString(Math.Round(appLbm));
                    bodyFatIndexValue.Text = String.Format("{0:0.0}%", fatData.Value);
                }

                // bmi calculation
                double bmiValue = CommonBusiness.CalculateBMIValue(Convert.ToDouble(localWeight), Convert.ToDouble(height) * 0.01, false);
                double bmr = CommonBusiness.CalculateBMRValue(Convert.ToDouble(localWeight), Convert.ToDouble(height), Convert.ToDouble(age), isMale);

                // update bmi
                if (bmiRuler != null)
                {
                    bmiRuler.SetBmiValue((float)bmiValue);

                    // calculate bmi circle progress: 50 bmi is full progress
                    int bmiProgress = (int)((bmiValue / 50.0F) * 360.0F);
                    if (bmiProgress > 360)
                    {
                        bmiProgress = 360;
                    }
                    bmiProgressCircle.SetProgress(bmiProgress);
                }

                // Days with a zero measurement are treated as having no reading and are left out
                // of the highest and lowest search.
                List<DailyDisplayData> listOfWeightDays = weekDisplayData.DisplayData.Where(i => i.Weight.MeasurementValue != 0).ToList();
                DailyDisplayData minWeightDayData = null;
                DailyDisplayData maxWeightDayData = null;

                if (listOfWeightDays.Count > 0)
                {
                    // Sorted ascending, the first entry is the lightest day and the last the
                    // heaviest; OrderBy is stable, so equal weights keep their original order.
                    minWeightDayData = listOfWeightDays.OrderBy(p => p.Weight.MeasurementValue).FirstOrDefault();
                    maxWeightDayData = listOfWeightDays.OrderBy(p => p.Weight.MeasurementValue).LastOrDefault();
                }

                var maxWeightValue = maxWeightDayData != null ? maxWeightDayData.Weight.MeasurementValue : 0;
                var maxWeightDayText = maxWeightDayData != null
                    ? maxWeightDayData.dayOfWeek.ToString("MMM d yyyy")
                    : "Not available yet";
                // This branch tests for "Metric", so any other preference value is formatted in
                // pounds.
                var maxWeightValueMeasurementText = UserDefaultsHelper.GetMeasurementUnit() == "Metric"
                    ? maxWeightValue.ToString("0") + " kg"
                    : MeasurementsHelper.GetImperialWeightNumber(maxWeightValue).ToString("0") + " lbs";

                var minWeightValue = minWeightDayData != null ? minWeightDayData.Weight.MeasurementValue : 0;
                var minWeightDayText = minWeightDayData != null
                    ? minWeightDayData.dayOfWeek.ToString("MMM d yyyy")
                    : "Not available yet";
                var minWeightValueMeasurementText = UserDefaultsHelper.GetMeasurementUnit() == "Metric"
                    ? minWeightValue.ToString("0") + " kg"
                    : MeasurementsHelper.GetImperialWeightNumber(minWeightValue).ToString("0") + " lbs";

                // A text of "0 kg" or "0 lbs" means no reading, or one that rounds to zero, and is
                // shown as "N/A".
                highestWeightBottomValue.Text = maxWeightValueMeasurementText == "0 kg" || maxWeightValueMeasurementText == "0 lbs" ? "N/A" : maxWeightValueMeasurementText;
                highestWeightBottomValue2.Text = maxWeightDayText;

                lowestWeightBottomValue.Text = minWeightValueMeasurementText == "0 kg" || minWeightValueMeasurementText == "0 lbs" ? "N/A" : minWeightValueMeasurementText;
                lowestWeightBottomValue2.Text = minWeightDayText;

                // bmi
                bodyMassIndexValue.Text = String.Format("{0:0.0}", bmiValue);
                // bmr
                bmrValue.Text = String.Format("{0:0}", Math.Round(bmr));
                // bf progress bar
                int bfProgress = (int)Math.Round(((fatData.Value * 360) / 100));
                if (bfProgress > 360)
                {
                    bfProgress = 360;
                }

                chartBodyFatProgressBar.SetProgress(bfProgress);

                // Stays "Not set" when no weight goal exists.
                var formattedStartingWeightValue = "Not set";
                var weightGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Weight);

                if (weightGoal != null)
                {
                    var startWeightValue = DatabaseHelper.GetLastWeightBeforeDate(weightGoal.GoalTrackingStart).Value;
                    if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
                    {
                       // The starting weight is rounded to one decimal place in the chosen unit.
                       formattedStartingWeightValue = Math.Round((double)MeasurementsHelper.GetImperialWeightNumber((float)startWeightValue), 1).ToString();
                    }
                    else
                    {
                        formattedStartingWeightValue = Math.Round(startWeightValue, 1).ToString();
                    }
                }
                startingWeightValue.Text = formattedStartingWeightValue;
            }
        }
        private void Setlabels()
        {
            // The leading space lets the unit sit directly after a number in the layout.
            var weightTypeLabel = (measurementUnit == "Imperial" ? " lbs" : " kg");
            weekAverageLabel.Text = weightTypeLabel;
            vsWeekBeforeLabel.Text = weightTypeLabel;
            weightLabel.Text = weightTypeLabel;
            lbmLabel.Text = weightTypeLabel;
        }
    }
}
