/*
 * Shows one day's activity against its goal, along with week statistics, on an activity chart
 * screen. NewInstance takes the day and a WeeklyDisplayData. From the week's activity entries it
 * precomputes the largest goal, the largest measurement and the average goal, and it reads the
 * reminder time for the day. OnCreateView inflates the layout, hosts a bar chart scaled to the
 * larger of the two maxima, binds the views and fills them through SetProgress. OnActivityCreated
 * then builds a dialog offering a band, shown only when the user has no band and a saved flag
 * allows it.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Linq;
using DalveTia.Activities;
using GalriVel;
using Android.Content;
using Java.Lang;
using Android.Text;

namespace DalveTia
{
    public class ActivityChartFragment: Fragment
    {
        /// <summary>
        /// Only NewInstance sets these. A fragment built through the parameterless constructor, as
        /// Android does when it recreates a fragment, keeps them null or default, and OnCreateView
        /// checks for that.
        /// </summary>
        DateTime SelectedDate;
        WeeklyDisplayData WeekDisplayData;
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
        private Dialog dialog;
        private ImageView activityIcon;
        private TextView activityLabel;
        
        /// <summary>
        /// Both maxima are truncated to int and are 0 for an empty week. OnCreateView scales the
        /// bar chart to the larger of the two.
        /// </summary>
        int MaxGoal;
        int MaxDaily;
        /// <summary>
        /// Truncated mean of the week's activity goals. SetProgress shows week percentages only
        /// while this is above 0.
        /// </summary>
        int AverageGoal;
        /// <summary>
        /// Reminder text for the selected day. The value "Not set" leaves the layout's own text in
        /// place.
        /// </summary>
        string activityReminderStr;

        public ActivityChartFragment(): base()
        {

        }

        /// <summary>
        /// Week values are computed once, here, from the week as passed in. For goals 30, 45 and
        /// 60, MaxGoal is 60 and AverageGoal is 45. Changes made to weekDispData later do not
        /// update these ints.
        /// </summary>
        public static ActivityChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
        {
            var instance = new ActivityChartFragment();
            instance.WeekDisplayData = weekDispData;
            instance.SelectedDate = date;

            var goalsList = weekDispData.DisplayData.Select(dd => dd.Activity).Select(st => st.GoalValue).ToList();
            instance.MaxGoal = goalsList.Any() ? (int)goalsList.Max() : 0;
            instance.AverageGoal = (int)goalsList.DefaultIfEmpty(0f).Average();
            instance.activityReminderStr = DatabaseHelper.GetActivityAlarmTimeForDate(date);
            instance.MaxDaily = (int)weekDispData.DisplayData.Select(dd => dd.Activity.MeasurementValue).DefaultIfEmpty(0f).Max();

            return instance;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var fragment_view = inflater.Inflate(Resource.Layout.ActivityChartFragment, container, false);

            // Without week data the bare layout is returned and no view field is bound, so
            // SetProgress must not run in this case.
            if (WeekDisplayData == null)
            {
                return fragment_view;
            }

            var barChartFragment = ActivityBarFragment.NewInstance(WeekDisplayData);
            // With MaxGoal 60 and MaxDaily 90 the scale is 90, so neither the highest goal nor the
            // highest measurement exceeds it.
            var max = System.Math.Max(MaxGoal, MaxDaily);
            ChartHelper.ShowBarChartFragment(Activity, barChartFragment, max);
            ChartHelper.AddDaysToCalendar(fragment_view, WeekDisplayData);

            chart_progressBarMain = fragment_view.FindViewById<ProgressCircle>(Resource.Id.MainChart_goalProgress);
            chart_progressBarMain.SetMainColor (Resources.GetColor (Resource.Color.activity_color));

            activityIcon = fragment_view.FindViewById<ImageView>(Resource.Id.hydration_second_activity_icon);
            activityLabel = fragment_view.FindViewById<TextView>(Resource.Id.hydration_second_activity_count);

            //Week Chart block
            progressBarWeekAverage = fragment_view.FindViewById<ProgressCircleSmall>(Resource.Id.WeekAverageProgressBar);
            progressBarWeekAverage.SetMainColor (Resources.GetColor (Resource.Color.activity_color));
            vsWeekBeforeprogressBar = fragment_view.FindViewById<ProgressCircleSmall>(Resource.Id.VsWeekBeforeProgressBar);
            vsWeekBeforeprogressBar.SetMainColor (Resources.GetColor (Resource.Color.hydration_color));

            chart_progressBarMainValue = fragment_view.FindViewById<TextView>(Resource.Id.hydration_first_activity_count);
            chartGoalValue = fragment_view.FindViewById<TextView>(Resource.Id.BottomChart_GoalTitleValue);

            weekAverageValue = fragment_view.FindViewById<TextView>(Resource.Id.WeekAverageFirstValue);
            weekAveragePercentage = fragment_view.FindViewById<TextView>(Resource.Id.WeekAverageSecondValue);
            vsWeekBeforeValue = fragment_view.FindViewById<TextView>(Resource.Id.VsWeekBeforeFirstValue);
            vsWeekBeforePercentage = fragment_view.FindViewById<TextView>(Resource.Id.VsWeekBeforeSecondValue);
            personalAverageValue = fragment_view.FindViewById<TextView>(Resource.Id.PersonalBestValue);
            highestChartBottomValue = fragment_view.FindViewById<TextView>(Resource.Id.UsersPercentageValue);

            chartImageText = fragment_view.FindViewById<TextView>(Resource.Id.MainChart_Image_textview);

            // This runs last because it writes to every view field looked up above.
            SetProgress();

            return fragment_view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The dialog is built on each OnActivityCreated call and kept in a field so both click
            // handlers can dismiss it.
            dialog = new Dialog(Activity);
            // The dialog has no title bar.
            dialog.RequestWindowFeature ((int)WindowFeatures.NoTitle);
            dialog.SetContentView (Resource.Layout.BuyDeviceLayout);
            dialog.SetCanceledOnTouchOutside (false);
            var descriptionView = (TextView)dialog.FindViewById (Resource.Id.BuyBandDescriptionTextView);
            descriptionView.TextFormatted = Html.FromHtml (UserDefaultsHelper.BUY_BAND_DESCRIPTION);

            var buyBand = dialog.FindViewById<TextView> (Resource.Id.ShopForBandsTextView);

            // Opening the device manager dismisses the prompt but leaves the saved flag unchanged,
            // so the prompt can appear again on a later visit.
            buyBand.Click += (sender, args) => {
                var intent = new Intent(Activity, typeof(DeviceManagerActivity));
                intent.PutExtra("title", "Activity");
                this.StartActivity(intent);

                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
                }
            };

            var dismissView = (TextView)dialog.FindViewById(Resource.Id.MomentDialogDismissbutton);
            // Only this button stores "false", which stops the prompt from being shown again.
            dismissView.Click += (sender, args) => {
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
                    UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog, "false");
                }
            };

            // This check keeps a dialog from being shown on an activity that is gone or closing.
            if (Activity != null && !Activity.IsFinishing)
            {
                // The prompt shows only when the user has no band and the saved
                // flag is exactly "true".
                var device = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);

                if (device == null && UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog).Equals("true"))
                {
                    dialog.Show ();
                }
            }
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// When there is no network, this posts an alert on the UI thread and returns false, and
        /// callers stop on false.
        /// </summary>
        bool CheckInternetConnection()
        {
            if (!HelperMethods.IsNetworkConnectionOn(Activity, false))
            {
                Activity.RunOnUiThread(() =>
                    {
                        var builder = new AlertDialog.Builder(Activity);
                        builder.SetTitle("No Internet connection");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Please check your connection and try again");
                        builder.SetPositiveButton("OK", (ss, ee) =>  {  });
                        builder.Show();
                    });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens Global.LearnMoreLink through a view intent. Any exception from parsing or starting
        /// it, such as having no app to handle it, becomes an alert instead of propagating.
        /// </summary>
        void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
        {
            if (!CheckInternetConnection())
                return;

            try
            {
                var uri = Android.Net.Uri.Parse(Global.LearnMoreLink);
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch (System.Exception)
            {
                Activity.RunOnUiThread(() =>
                    {
                        var builder = new AlertDialog.Builder(Activity);
                        builder.SetTitle("Can not open url");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
                        builder.SetPositiveButton("OK", (ss, ee) =>  {  });
                        builder.Show();
                    });
            }
        }

        void SetProgress()
        {
            // When GetDisplayDataForDay returns null, the main ring, the day value and the goal
            // text keep their layout defaults.
            var SelectedDayData = WeekDisplayData.GetDisplayDataForDay(SelectedDate);

            if (SelectedDayData != null)
            {
                var flowerProgress = new FlowerProgress(SelectedDayData);
               
                chart_progressBarMain.SetProgress(flowerProgress.ActivityAngle);
                // An angle at or above UserDefaultsHelper.CIRCLE_DEGREE switches to the target
                // icon and white text.
                if (flowerProgress.ActivityAngle >= UserDefaultsHelper.CIRCLE_DEGREE)
                {
                    activityIcon.SetImageResource(Resource.Drawable.activity_detail_target_reached);
                    activityLabel.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
                    chart_progressBarMainValue.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
                }

                // Both the measured value and the goal are formatted by GetHoursFromFloat.
                chart_progressBarMainValue.Text = FlowerProgress.GetHoursFromFloat(SelectedDayData.Activity.MeasurementValue);
                chartGoalValue.Text = FlowerProgress.GetHoursFromFloat(SelectedDayData.Activity.GoalValue);
            }

            if(activityReminderStr != "Not set"){
                chartImageText.Text = activityReminderStr;
            }

            if (WeekDisplayData.UserAverageData != null)
            {
                // When AverageGoal is 0, the percentage texts and small rings keep their layout
                // defaults. For WeekAverage 45 and AverageGoal 60, the text reads 75%, and that
                // value is passed through GetArcPercentage before reaching the ring.
                if (AverageGoal > 0)
                {
                    var weekAveragePercent = AverageGoal == 0 ? 0 : WeekDisplayData.UserAverageData.AvgActivity.WeekAverage * 100 / AverageGoal;
                    weekAveragePercentage.Text = weekAveragePercent + "%";
                    progressBarWeekAverage.SetProgress (FlowerProgress.GetArcPercentage (weekAveragePercent));
                    var vsWeekBeforePercent = AverageGoal == 0 ? 0 : WeekDisplayData.UserAverageData.AvgActivity.VSweekBefore * 100 / AverageGoal;
                    vsWeekBeforePercentage.Text = vsWeekBeforePercent + "%";
                    vsWeekBeforeprogressBar.SetProgress (FlowerProgress.GetArcPercentage (vsWeekBeforePercent));
                }

                // These four values are shown whenever average data exists, even when AverageGoal
                // is 0.
                personalAverageValue.Text = FlowerProgress.GetHoursFromFloat(WeekDisplayData.UserAverageData.AvgActivity.PersonalAverage);
                highestChartBottomValue.Text = FlowerProgress.GetHoursFromFloat(WeekDisplayData.UserAverageData.AvgActivity.PersonalBest);
                weekAverageValue.Text = FlowerProgress.GetHoursFromFloat(WeekDisplayData.UserAverageData.AvgActivity.WeekAverage);
                vsWeekBeforeValue.Text = FlowerProgress.GetHoursFromFloat(WeekDisplayData.UserAverageData.AvgActivity.VSweekBefore);
            }
        }
    }
}
