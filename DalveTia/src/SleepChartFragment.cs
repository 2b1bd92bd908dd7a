/*
 * Shows the sleep details of one selected night together with comparisons across the week.
 * NewInstance stores the date, the week's per-day progress and its display data, and then
 * InitializeComponents works out the week's highest goal and highest measurement and picks the
 * night's samples. OnActivityCreated runs after OnCreateView has inflated the layout. It places
 * the bar chart and calendar, looks up the widgets, puts the background chart fragment and a
 * SleepChartView into one frame, and calls SetProgress. SetProgress turns the samples, the
 * database goals and the weekly values into the main ring, the night statistics and the weekly
 * averages, and passes those to SetValuesPersonalUserGroup and SetValuesWeekVsBefore. Last,
 * OnActivityCreated builds the dialog_buy_band dialog and shows it only when its conditions hold.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVel;
using Android.Content;


namespace DalveTia
{
    public class SleepChartFragment : Android.App.Fragment
    {
        #region Variables

        /// <summary>
        /// Date whose night is shown; it is also compared for exact equality, time of day included,
        /// with each WeeklyProgress entry's SyncTime.
        /// </summary>
        DateTime SelectedDate;
        WeeklyDisplayData WeekDisplayData;

        ProgressCircle chart_progressBarMain;
        ProgressCircleSmall progressBarWeekAverage;
        ProgressCircleSmall vsWeekBeforeprogressBar;
		TextView chart_progressBarMainValue;
		TextView chartGoalValue;
		TextView weekAverageValue;
		TextView weekAveragePercentage;
		TextView vsWeekBeforeValue;
		TextView vsWeekBeforePercentage;
		TextView personalAverageValue;
		TextView highestChartBottomValue;
		TextView highestChartBottomValueOnDate;
        TextView timeToSleepValue;
        TextView chartImageText;
        TextView awakeAtValue;
        TextView deepSleepValue;
        TextView timesWokeUpValue;
        TextView userGroupValue;

        TextView vsWeekBeforeLabel;
        TextView weekAverageLabel;
        TextView personalAverageLabel;
        TextView userGroupLabel;

        TextView textView1;
        TextView textView3;
        ImageView sleepIcon;
        TextView sleepLabel;
        
        Dialog dialog;

        BackgroundChartFragment backgroundChart;
		
        /// <summary>
        /// Highest daily goal and highest daily measurement of the displayed week;
        /// OnActivityCreated passes the larger of the two to the bar chart.
        /// </summary>
        int MaxGoal;
		int MaxDaily;
		int AverageGoal;
        
        /// <summary>
        /// Samples of the selected night in order; the first and last SyncTime give the start and
        /// wake-up times, and each Value is grouped in SetProgress.
        /// </summary>
        List<DbDailyMeasurement> sleepMoves;
		/// <summary>
		/// Per-day entries of the week; Value feeds the weekly averages and the highest day, and
		/// ListCurrent supplies a day's samples.
		/// </summary>
		List<DbDailyMeasurement> WeeklyProgress;
        #endregion

        /// <summary>
        /// Leaves every field unset; a fragment made this way has no WeekDisplayData, so
        /// OnActivityCreated returns right after the base call.
        /// </summary>
        public SleepChartFragment()
        {

        }

        /// <summary>
        /// weeklyProgress and weekDispData must be non-null, because InitializeComponents runs at
        /// once and dereferences both.
        /// </summary>
        public static SleepChartFragment NewInstance(DateTime date, List<DbDailyMeasurement> weeklyProgress, WeeklyDisplayData weekDispData)
        {
            SleepChartFragment instance = new SleepChartFragment() { WeeklyProgress = weeklyProgress, SelectedDate = date, WeekDisplayData = weekDispData };
            instance.InitializeComponents();
            return instance;
        }
        
        public void InitializeComponents()
        {
			//max value
			List<float> goodValues =  WeekDisplayData.DisplayData.Select (dd => dd.Sleep)
			                                .Select (st => st.GoalValue)
			                                .ToList ();
			
			// DefaultIfEmpty(0) gives 0 for a week with no days, where Max and Average over an
			// empty sequence would throw.
			MaxGoal = (int)goodValues.DefaultIfEmpty(0).Max();
			AverageGoal = (int)goodValues.DefaultIfEmpty(0).Average();
			
			// Only an entry synced at exactly SelectedDate matches; otherwise the night's samples
			// are loaded from the database by measurement type and date.
			var first = WeeklyProgress.Where(i => i.SyncTime == SelectedDate).FirstOrDefault();
			if (first != null)
			{
				sleepMoves = first.ListCurrent;
			}
			else
			{
				sleepMoves = DatabaseHelper.GetDailyBasedMeasurements((int)DBEnums.MeasurementType.Sleep, SelectedDate);
			}
			
			MaxDaily = (int) WeekDisplayData.DisplayData.Select(dd => dd.Sleep.MeasurementValue).DefaultIfEmpty(0).Max();
		}


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            return inflater.Inflate(Resource.Layout.activity_chart_detail_sleep_v2, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (WeekDisplayData == null)
            {
                return;
            }

            SleepBarFragment sleepBar = SleepBarFragment.NewInstance(WeekDisplayData);
            // Example: MaxGoal 480 and MaxDaily 510 pass 510.
            int maxVal = Math.Max(MaxGoal, MaxDaily);
            ChartHelper.ShowBarChartFragment(Activity, sleepBar, maxVal);

            ChartHelper.AddDaysToCalendar(this.View, WeekDisplayData);

            // Every lookup here needs the view inflated by OnCreateView, and these fields must be
            // filled before SetProgress writes into them.
            chart_progressBarMain = (ProgressCircle)this.View.FindViewById(Resource.Id.chart_progressBarMain);
            chart_progressBarMain.SetMainColor(this.Resources.GetColor(Resource.Color.circleGreen));
            sleepIcon = (ImageView)this.View.FindViewById(Resource.Id.chart_ImageView);
            sleepLabel = (TextView)this.View.FindViewById(Resource.Id.chart_progressBarMainLabel);

            progressBarWeekAverage = (ProgressCircleSmall)this.View.FindViewById(Resource.Id.progressBarWeekAverage);
            progressBarWeekAverage.SetMainColor(this.Resources.GetColor(Resource.Color.circleGreen));

            vsWeekBeforeprogressBar = (ProgressCircleSmall)this.View.FindViewById(Resource.Id.vsWeekBeforeprogressBar);
            vsWeekBeforeprogressBar.SetMainColor(this.Resources.GetColor(Resource.Color.pivotalBlue));
			
            chart_progressBarMainValue = (TextView)this.View.FindViewById(Resource.Id.chart_progressBarMainValue);
			chartGoalValue = (TextView)this.View.FindViewById(Resource.Id.chart_goalvalue);
			weekAverageValue = (TextView)this.View.FindViewById(Resource.Id.weekAverageValue);
			weekAveragePercentage = (TextView)this.View.FindViewById(Resource.Id.weekAveragePercentage);
			vsWeekBeforeValue = (TextView)this.View.FindViewById(Resource.Id.vsWeekBeforeValue);
			vsWeekBeforePercentage = (TextView)this.View.FindViewById(Resource.Id.vsWeekBeforePercentage);
			personalAverageValue = (TextView)this.View.FindViewById(Resource.Id.personalAverageValue);
			highestChartBottomValue = (TextView)this.View.FindViewById(Resource.Id.highestChartBottomValue);
			highestChartBottomValueOnDate = (TextView)this.View.FindViewById(Resource.Id.highestChartBottomValueOnDate);
            timeToSleepValue = (TextView)this.View.FindViewById(Resource.Id.timeToSleepValue);

            chartImageText = (TextView)this.View.FindViewById(Resource.Id.chart_ImageText);

            awakeAtValue = (TextView)this.View.FindViewById(Resource.Id.awakeAtValue);
            deepSleepValue = (TextView)this.View.FindViewById(Resource.Id.deepSleepValue);
            timesWokeUpValue = (TextView)this.View.FindViewById(Resource.Id.timesWokeUpValue);
            userGroupValue = (TextView)this.View.FindViewById(Resource.Id.userGroupValue);
            vsWeekBeforeLabel = (TextView)this.View.FindViewById(Resource.Id.vsWeekBeforeLabel);
            weekAverageLabel = (TextView)this.View.FindViewById(Resource.Id.weekAverageLabel);
            personalAverageLabel = (TextView)this.View.FindViewById(Resource.Id.personalAverageLabel);
            userGroupLabel = (TextView)this.View.FindViewById(Resource.Id.userGroupLabel);

            textView1 = (TextView)this.View.FindViewById(Resource.Id.textView1);
            textView3 = (TextView)this.View.FindViewById(Resource.Id.textView3);
			
            // Kept across calls, so a second OnActivityCreated reuses the same background chart
            // instance.
            if (backgroundChart == null)
            {
                backgroundChart = BackgroundChartFragment.NewInstance(0);
            }

            // CommitAllowingStateLoss commits even after the activity has saved its state, where
            // Commit would throw; SleepChartView is then added straight into the same FrameLayout.
            this.Activity.FragmentManager.BeginTransaction().Replace(Resource.Id.frameLayoutSleepChart, backgroundChart).CommitAllowingStateLoss();

            FrameLayout backgroundSheet = View.FindViewById<FrameLayout>(Resource.Id.frameLayoutSleepChart);
            backgroundSheet.AddView(new SleepChartView(this.Activity, sleepMoves, SelectedDate));
			
            SetProgress();
			
			// The dialog is built on every call but shown only when the checks at the end pass.
			dialog = new Dialog(this.Activity);
			dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
			dialog.SetContentView(Resource.Layout.dialog_buy_band);
			dialog.SetCanceledOnTouchOutside(false);

			TextView tw = (TextView)dialog.FindViewById (Resource.Id.buyBandDescription);
			tw.TextFormatted = Html.FromHtml(UserDefaultsHelper.BUY_BAND_DESCRIPTION); 
			
            TextView no_thanks = (TextView)dialog.FindViewById(Resource.Id.no_thanks);
            // Opens DeviceManagerActivity with a "title" extra of "Sleep", then closes the dialog
            // if it is still showing.
            no_thanks.Click += (sender, args) =>
            {
                Intent intent = new Intent(this.Activity, typeof(DeviceManagerActivity));
                intent.PutExtra("title", "Sleep");
                StartActivity(intent);

                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
                }
            };
			
            TextView i_own = (TextView)dialog.FindViewById(Resource.Id.i_own);

            // Writing "false" stops later showings, because the check below needs the stored
            // string to be exactly "true"; the flag is written only if the dialog was showing.
            i_own.Click += (sender, args) =>
            {
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
					UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowSleepDialog, "false");
                }
            };
            // Shows the dialog only while the activity is not finishing, the user has no device of
            // the band type and the flag reads "true".
            if (Activity != null && !Activity.IsFinishing)
            {
                var band = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
                if (band == null && UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowSleepDialog).Equals("true"))
                {
                    dialog.Show();
                }
            }
        }
        
        /// <summary>
        /// Returns false and posts an alert to the UI thread when there is no network, so callers
        /// can stop early.
        /// </summary>
        bool CheckInternetConnection()
        {
            if (!HelperMethods.IsNetworkConnectionOn(this.Activity, false))
            {
                this.Activity.RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this.Activity)
                                    .SetTitle("No Internet connection")
                                    .SetIcon(Android.Resource.Drawable.IcDialogInfo)
                                    .SetMessage("Please check your connection and try again")
                                    .SetPositiveButton("OK", (ss, ee) => { })
                                    .Show();
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops if there is no connection. Any exception from parsing the link or starting the
        /// view intent, such as no app handling it, ends in an alert and does not propagate.
        /// </summary>
        void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
        {
            if (!CheckInternetConnection())
            {
                return;
            }

            try
            {

                var uri = Android.Net.Uri.Parse(Global.LearnMoreLink);
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch (Exception)
            {
                this.Activity.RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this.Activity)
                                    .SetTitle("Can not open url")
                                    .SetIcon(Android.Resource.Drawable.IcDialogInfo)
                                    .SetMessage("Can not open url " + Global.ObbeTecSupportLink)
                                    .SetPositiveButton("OK", (ss, ee) => { })
                                    .Show();
                });
            }
        }
		
		/// <summary>
		/// Value averages are shown as hour strings when valuesAreHours, otherwise as rounded whole
		/// numbers; goal averages are percentages of the goal, drawn as arcs.
		/// </summary>
		public void SetValuesWeekVsBefore(float thisWeekValueAverage, float thisWeekGoalAverage, float lastWeekValueAverage, float lastWeekGoalAverage, string unit, bool goalNotSet = false, bool valuesAreHours = false)
        {
			weekAverageValue.Text = valuesAreHours ? MeasurementsHelper.GetHoursValueString((int)thisWeekValueAverage) : thisWeekValueAverage.ToString("0"); 
			weekAverageLabel.Text = unit;
            progressBarWeekAverage.SetProgress(FlowerProgress.GetArcPercentage((int)thisWeekGoalAverage));
			
			// Math.Round defaults to banker's rounding, so 92.5 shows as "92%".
			weekAveragePercentage.Text = Math.Round(thisWeekGoalAverage).ToString() + "%";
			
			// Example: this week 450 and last week 480 give -30, shown in orange as "- " followed
			// by the hour string of 30.
			var vsWeekValue = Math.Round(thisWeekValueAverage - lastWeekValueAverage);
			var vsWeekGoal = thisWeekGoalAverage - lastWeekGoalAverage;

            Resources res = this.Resources;
			
			// A difference of zero takes the non-negative branch and is shown in blue with no
			// sign.
			if (vsWeekValue < 0)
            {
				vsWeekBeforeValue.Text = valuesAreHours ? "- " + MeasurementsHelper.GetHoursValueString((int)Math.Abs(vsWeekValue)) : "- " + ((int)Math.Abs(vsWeekValue)).ToString("0");
				vsWeekBeforeValue.SetTextColor(res.GetColor(Resource.Color.orange));
				vsWeekBeforePercentage.SetTextColor(res.GetColor(Resource.Color.orange));
				vsWeekBeforeLabel.SetTextColor(res.GetColor(Resource.Color.orange));
			}
			else
            {
				vsWeekBeforeValue.Text = valuesAreHours ? MeasurementsHelper.GetHoursValueString((int)Math.Abs(vsWeekValue)) : ((int)Math.Abs(vsWeekValue)).ToString("0");
				vsWeekBeforeValue.SetTextColor(res.GetColor(Resource.Color.pivotalBlue));
				vsWeekBeforePercentage.SetTextColor(res.GetColor(Resource.Color.pivotalBlue));
				vsWeekBeforeLabel.SetTextColor(res.GetColor(Resource.Color.pivotalBlue));
			}

            vsWeekBeforeLabel.Text = unit;
			
			// The arc uses the size of the change while the text keeps its sign: 93.75 against 100
			// gives an arc for 6 and the text "-6%". Only this branch recolors the ring.
			if (vsWeekGoal < 0)
            {
				vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage((int)Math.Abs(vsWeekGoal)));
				vsWeekBeforeprogressBar.SetMainColor(res.GetColor(Resource.Color.orange));
				vsWeekBeforePercentage.Text = Math.Round(vsWeekGoal).ToString() + "%";
			}
			else
			{
				vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage((int)vsWeekGoal));
				vsWeekBeforePercentage.Text = Math.Round(vsWeekGoal).ToString() + "%";
			}

            if (goalNotSet)
            {
                progressBarWeekAverage.SetProgress(FlowerProgress.GetArcPercentage((int)thisWeekGoalAverage));
                vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage((int)Math.Abs(vsWeekGoal)));
                vsWeekBeforePercentage.Text = Math.Round(vsWeekGoal).ToString() + "%";
            }

            
        }

        /// <summary>
        /// Both values are cast to int before formatting, so fractions are dropped: 452.8 is
        /// formatted as 452.
        /// </summary>
        public void SetValuesPersonalUserGroup(float firstValue, string firstUnitLabel, float secondValue, string secondUnitLabel, bool valuesAreHours = false)
        {
            personalAverageValue.Text = valuesAreHours ? MeasurementsHelper.GetHoursValueString((int)firstValue) : ((int)firstValue).ToString();
            personalAverageLabel.Text = firstUnitLabel;
            userGroupValue.Text = valuesAreHours ? MeasurementsHelper.GetHoursValueString((int)secondValue) : ((int)secondValue).ToString();
            userGroupLabel.Text = secondUnitLabel;
        }
		
		void SetProgress()
		{
			// The date's goal values go into GetDailyProgress together with the night's samples,
			// and that returns the percent and value for the main ring.
			DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate(SelectedDate);
			DbDailyProgress displayValues = DatabaseHelper.GetDailyProgress(SelectedDate, goalValues, sleepMoves);
			
			chart_progressBarMain.SetProgress(FlowerProgress.GetArcPercentage(displayValues.SleepTimePercent));
			
			// At or above CIRCLE_DEGREE the icon switches to its active image and the texts turn
			// white; below it nothing is changed, so the layout defaults remain.
			if (FlowerProgress.GetArcPercentage(displayValues.SleepTimePercent) >= UserDefaultsHelper.CIRCLE_DEGREE)
            {
                sleepIcon.SetImageResource(Resource.Drawable.sleep_active);
                sleepLabel.SetTextColor(this.Resources.GetColor(Android.Resource.Color.White));
                chart_progressBarMainValue.SetTextColor(this.Resources.GetColor(Android.Resource.Color.White));
			}

			chart_progressBarMainValue.Text = MeasurementsHelper.GetHoursValueString(displayValues.SleepTimeValue);
			
			var alarmTime = DatabaseHelper.GetAlarmTimeForDate(SelectedDate);
			
			// GetAlarmTimeForDate reports a missing alarm as the text "Not set", so the comparison
			// is on that exact string.
			if (alarmTime != "Not set")
            {
				chartImageText.Text = "There is an alarm\nset for " + alarmTime;
			}
			else
            {
				chartImageText.Text = "Wake up alarm\nhas not been set.";
			}

            // Values from 0 up to but not including 10 count as deep sleep; values of 50 or more
            // count as wake-ups, except those equal to 255.
            List<DbDailyMeasurement> deep = sleepMoves.Where(item => item.Value < 10 && item.Value >= 0).ToList();
            List<DbDailyMeasurement> wokeUp = sleepMoves.Where(item => item.Value >= 50 && item.Value != 255).ToList();
			
			if (deep.Count > 0)
			{
				// Each deep sample adds 20, so 9 samples give 180 for the hour string.
				var deepS = MeasurementsHelper.GetHoursValueString(deep.Count * 20);
				deepSleepValue.Text = deepS;
			}
			
            timesWokeUpValue.Text = "" + wokeUp.Count;

			if (wokeUp.Count > 0)
				timesWokeUpValue.Text = "" + wokeUp.Count;
			
            awakeAtValue.Text = "N/A";

			// Wake time is the last sample's SyncTime, and a night with a single sample has 20
			// minutes added to it.
			if (sleepMoves.Count > 0)
            {
                DateTime awakeTime = sleepMoves.ElementAt(sleepMoves.Count-1).SyncTime;

                if (sleepMoves.Count == 1)
                {
                    awakeTime = awakeTime.AddMinutes(20);
                }
                // hh is a 12-hour clock; awakeAtValue has no AM/PM marker, while textView3 and
                // textView1 add one with tt.
                awakeAtValue.Text = awakeTime.ToString("hh:mm");
                textView3.Text = awakeTime.ToString("hh:mm tt");

                
                textView1.Text = sleepMoves.ElementAt(0).SyncTime.ToString("hh:mm tt");

                // Counts the leading samples whose Value is above 10, stopping at the
                // second-to-last index, then adds one. Values 30, 40, 5 stop at index 2, which
                // becomes 3, so 60 is shown; a first value of 10 or less gives 20.
                int index = 0;
                while (sleepMoves[index].Value > 10)
                {
                    index++;
                    if (index >= sleepMoves.Count-1)
                    {
                        break;
                    }
                }
                index++;
                    
                timeToSleepValue.Text = MeasurementsHelper.GetHoursValueString(index* 20);
            }
            else
            {
                textView3.Text = String.Empty;
                textView1.Text = String.Empty;
            }

			List<float> dailyProgress = WeeklyProgress.Select(item => item.Value).ToList();

			DbGoal goals = DatabaseHelper.GetGoals(DBEnums.GoalType.Sleep);
			List<float> weeklySleepGoalVms = new List<float> { goals.SundayValue, goals.MondayValue,
				goals.TuesdayValue, goals.WednesdayValue,
				goals.ThursdayValue, goals.FridayValue,
				goals.SaturdayValue 
			};
			
			// Mean of the seven weekday goals, Sunday through Saturday, with days whose goal is 0
			// still counted.
			float averageWeeklyGoal = weeklySleepGoalVms.Sum (item => item) / 7;
			
			var lastWeek = DatabaseHelper.GetWeeklyProgress(SelectedDate.AddDays(-7), DBEnums.MeasurementType.Sleep);
			
			List<float> dailyProgressLastWeek = lastWeek.Select(item => item.Value).ToList();

			// Days with a Value of 0 are left out of both averages: 0, 420, 480 and four more
			// zeros average 450, not about 129.
			var existingDaysThisWeek = dailyProgress.Where(item => item != 0);
			var existingDaysLastWeek = dailyProgressLastWeek.Where(item => item != 0);
			float averageThisWeek = 0;
			
			if (existingDaysThisWeek.Count () != 0)
				averageThisWeek = existingDaysThisWeek.Sum (item => item) / existingDaysThisWeek.Count ();
			
			float averageLastWeek = 0;
			
			if (existingDaysLastWeek.Count () != 0)
				averageLastWeek = existingDaysLastWeek.Sum (item => item) / existingDaysLastWeek.Count ();
			
			float averageGoalThisWeekPercentage = 0;
			float averageGoalLastWeekPercentage = 0;
			
			// If every goal is 0, both percentages stay 0 and nothing is divided by zero. Example:
			// 450 against a goal of 480 gives 93.75.
			if (averageWeeklyGoal != 0)
            {
				averageGoalThisWeekPercentage = averageThisWeek * 100 / averageWeeklyGoal;
				averageGoalLastWeekPercentage = averageLastWeek * 100 / averageWeeklyGoal;
			}
			
			// Unlike averageThisWeek, this keeps the zero days. Average throws on an empty
			// sequence, so WeeklyProgress needs at least one entry here.
			float average = WeeklyProgress.Average(item => item.Value);
			
			// The user group value is passed as 0, so that widget shows the hour string of 0.
			SetValuesPersonalUserGroup(average, "sleep / day", 0, "sleep / day", true);
			
			var settings = DatabaseHelper.GetGoalSettings();
			
			// When the sleep goal is off, the goal text stays "Not set" and goalNotSet is passed
			// on to SetValuesWeekVsBefore.
			var goalNotSet = settings.IsSleepGoalOn == false;
			var goal = "Not set";
			
			if (settings.IsSleepGoalOn)
			{
				goal = MeasurementsHelper.GetHoursValueString(goalValues.SleepTimeGoal);
			}
			
			chartGoalValue.Text = goal;
			
			SetValuesWeekVsBefore(averageThisWeek, averageGoalThisWeekPercentage, averageLastWeek, averageGoalLastWeekPercentage, "sleep time", goalNotSet, true);
			
			if (WeeklyProgress.Any())
            {
                // Takes the first entry holding the week's largest Value; a maximum under 1 after
                // the int cast is shown as "N/A".
                DbDailyMeasurement highestWeekProgress = WeeklyProgress.Where(item => item.Value == WeeklyProgress.Max(max => max.Value)).FirstOrDefault();

                if ((int)highestWeekProgress.Value > 0)
                {
                    highestChartBottomValue.Text = MeasurementsHelper.GetHoursValueString((int)highestWeekProgress.Value);
                    highestChartBottomValueOnDate.Text = "on " + highestWeekProgress.SyncTime.ToString("MMM d yyyy");
                }
                else
                {
                    highestChartBottomValue.Text = "N/A";
					highestChartBottomValueOnDate.Text = "Not available yet";
				}
			}
			else
            {
				highestChartBottomValue.Text = "N/A";
				highestChartBottomValueOnDate.Text = "Not available yet";
			}
		}
		
    }
}
