/*
 * Shows one day's water intake and its goal percentage in a list item with a horizontal
 * MyHorizontalScrollView, and records new intake through SetCurrentHydrationValue. OnCreateView
 * builds the view. OnResume and resetValues then refresh it by calling SetValues, scrolling to the
 * right end and calling SetVariables on the scroll view, in that order. Each added amount is saved
 * in metric units on a background task. After that, daily progress is reloaded and the text views,
 * the shared FlowerProgress and the DatePickerFragment's flower are updated on the UI thread,
 * through the activity kept in OnAttach.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using GalriVel;
using Pivotal.Core;
using DalveTia;

namespace DalveTia
{
    public class ListFragmentHydration : Fragment
    {
        #region Private fields

        private bool toClick = true;

        private DateTime dyOfWeek;
        public FlowerProgress progress;
        private DatePickerFragment fragment;
        private TextView hydrationListNumber;
        private TextView hydrationListPercentage;
        private TextView dummyTextView;
        private MyHorizontalScrollView myScrollView;
        private View root;
        private float initialX, oldX;
        int first;
        int valueToAdd = 1;
        private int currentValue = 0;
        private string measureUnit;
        private Activity mActivity;
        private DbGoalValues goals;
        private DbDailyProgress dailyProgress;
        private DbGoalSettings goalSettings;
        private bool isLeftToRight = true;

        /// <summary>
        /// Timestamps used by the previous SetCurrentHydrationValue call; an equal pair on the next
        /// call selects an update instead of an insert.
        /// </summary>
        DateTime startTemp;
        DateTime endTemp;
        /// <summary>
        /// Counts calls to SetCurrentHydrationValue; each call's timestamps sit this many seconds
        /// after the current time.
        /// </summary>
        private int count = 0;
        #endregion

        #region public 
        public static ListFragmentHydration NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            ListFragmentHydration ls = new ListFragmentHydration();
            ls.dyOfWeek = day;
            ls.progress = prog;
            ls.fragment = frag;
            return ls;
        }

        public void resetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // Returns while progress is still null, that is before any progress was set or loaded,
            // so the new values are dropped rather than kept for later.
            if (!IsAdded || progress == null)
            {
                return;
            }
            dyOfWeek = day;
            progress = prog;
            fragment = frag;

            SetValues();
            SetScrollView();
            myScrollView.SetVariables();
        }

        public void SetFlowerProgress(FlowerProgress progress)
        {
        	this.progress = progress;
        }
        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RetainInstance = true;

        }

        public override void OnResume()
        {
            base.OnResume();
            // Drops cached culture data so the number parsing and formatting in SetValues follow
            // the current regional settings.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            SetValues();
            SetScrollView();
            myScrollView.SetVariables();
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            mActivity = activity;
        }

        #region overides
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            View v = inflater.Inflate(Resource.Layout.HydrationListItem, container, false);

            // Year 1 is the default DateTime, meaning no day was supplied, as when the fragment is
            // created without NewInstance; today is used instead.
            if (dyOfWeek.Year == 1)
            {
                dyOfWeek = DateTime.Now;
            }

            hydrationListNumber = (TextView)v.FindViewById(Resource.Id.hydrationListNumber);
            hydrationListPercentage = (TextView)v.FindViewById(Resource.Id.hydrationListPercentage);
            dummyTextView = (TextView)v.FindViewById(Resource.Id.scrollDummyTextViewHydration);

            myScrollView = (MyHorizontalScrollView)v.FindViewById(Resource.Id.HydrationHorizontalScrollView);
            myScrollView.TextViewToChange = dummyTextView;
            myScrollView.RootFragment = this;
            myScrollView.IsHydration = true;
            myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;
            goals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
            goalSettings = DatabaseHelper.GetGoalSettings();

            v.Click += ListFragmentClick;

            root = v;

            // SetDimensions reads root, so it must follow the assignment above.
            SetDimensions();

            return v;
        }
        #endregion

        public void ListFragmentClick(object sender, EventArgs e)
        {
            Intent intent = new Intent(Activity, typeof(ChartActivity));
            intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
            intent.PutExtra("chartName", "Hydration");
            StartActivity(intent);
            GoogleAnalyticsHelper.SendUXClickEvent(Activity, "ListFragmentHydrationClick");
        }

        #region Private Methods
        private void SetValues()
        {
            // Any unit setting other than "Imperial" falls back to millilitres.
            measureUnit = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " oz" : " ml";

            if (progress == null)
            {
                dyOfWeek = DateTime.Now;
                progress = HelperMethods.getProgress(dyOfWeek);
            }


            hydrationListNumber.Text = progress.HydrationValue + measureUnit;
            hydrationListPercentage.Text = progress.HydrationPercent.ToString() + "%";

            double value = 0;
            // Text that does not parse leaves 0. Otherwise Math.Round sends ties to the even
            // number, so "250.5" becomes 250 and "251.5" becomes 252.
            double.TryParse(progress.HydrationValue, out value);

            currentValue = (int)Math.Round(value);

            // The bottle image is shown only when the displayed day is today, and the scroll
            // view's IsToday flag is set to match.
            if (!(DateTime.Now.Date == dyOfWeek.Date))
            {
                root.FindViewById<ImageView>(Resource.Id.hydrationBottelImage).Visibility = ViewStates.Gone;
            }
            else
            {
                root.FindViewById<ImageView>(Resource.Id.hydrationBottelImage).Visibility = ViewStates.Visible;
            }
            myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;

        }

        public void SetCurrentHydrationValue(int hydrationValue)
        {
            int addedValue = hydrationValue;
            // currentValue becomes a running total of the amounts added since SetValues last set
            // it.
            currentValue += addedValue;

            count++; 
            // At current time T, the third call gets start and end of T plus 3 seconds, so
            // successive calls get increasing timestamps even within one second.
            DateTime start = DateTime.Now.AddSeconds((double)count);
            DateTime end = DateTime.Now.AddSeconds((double)count);

            int userId = 0;

            // The local user's last Band device, if any; with none, a null device code is passed.
            Device device = GlobalBundle.localUser.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);

            // The amount arrives in the display unit. Imperial amounts are converted to metric,
            // and either way the stored value is rounded to a whole number.
            double addedValueMetric = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? Math.Round((double)MeasurementsHelper.GetMetricHydrationNumber(addedValue)) : Math.Round((double)addedValue);


            // An update is chosen only when both timestamps exactly equal those stored by the
            // previous call; otherwise a new record is inserted.
            if (((start - startTemp).TotalSeconds == 0) && ((end - endTemp).TotalSeconds == 0))
            {
                Task.Factory.StartNew(() =>
               {

                   MeasurementsHelper.UpdateHydration((int)addedValueMetric, start, end, userId, device?.DeviceCode);


                   DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
                   // Daily progress is reloaded after the write, so the UI shows the stored totals
                   // rather than currentValue.
                   dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goalValues);

                   // Text views and progress are changed only on the UI thread, so the results go
                   // through the activity kept in OnAttach.
                   mActivity.RunOnUiThread(() =>
                   {
                       hydrationListPercentage.Text = MeasurementsHelper.GetPercentString(dailyProgress.HydrationPercent);
                       progress.HydrationPercent = dailyProgress.HydrationPercent;
                       progress.HydrationValue = UserDefaultsHelper.GetMeasurementUnit() == "Imperial"
                            ? MeasurementsHelper.GetImperialHydrationRound((float)dailyProgress.HydrationValue).ToString()
                            : dailyProgress.HydrationValue.ToString();
                       hydrationListNumber.Text = (UserDefaultsHelper.GetMeasurementUnit() == "Imperial"
                            ? MeasurementsHelper.GetImperialHydrationRound((float)dailyProgress.HydrationValue).ToString()
                            : dailyProgress.HydrationValue.ToString()) + measureUnit;

                       // With the hydration goal switched off, the percentage text is replaced by
                       // "Not set".
                       var isGoalOn = goalSettings.IsHydrationGoalOn;

                       if (isGoalOn == false)
                       {
                           hydrationListPercentage.Text = "Not set";
                       }

                       // The date picker fragment redraws its flower for the current time after
                       // each change.
                       fragment.RenderJustFlower(DateTime.Now);
                   });

               });
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    // Same sequence as the update branch, but the amount is written as a new
                    // record.
                    MeasurementsHelper.InsertHydration((int)addedValueMetric, start, end, userId, device?.DeviceCode);

                    DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
                    dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goalValues);

                    mActivity.RunOnUiThread(() =>
                    {
                        hydrationListPercentage.Text = MeasurementsHelper.GetPercentString(dailyProgress.HydrationPercent);
                        progress.HydrationPercent = dailyProgress.HydrationPercent;
                        progress.HydrationValue = UserDefaultsHelper.GetMeasurementUnit() == "Imperial"
                            ? MeasurementsHelper.GetImperialHydrationRound((float)dailyProgress.HydrationValue).ToString()
                            : dailyProgress.HydrationValue.ToString();
                        hydrationListNumber.Text = (UserDefaultsHelper.GetMeasurementUnit() == "Imperial"
                            ? MeasurementsHelper.GetImperialHydrationRound((float)dailyProgress.HydrationValue).ToString()
                            : dailyProgress.HydrationValue.ToString()) + measureUnit;

                        var isGoalOn = goalSettings.IsHydrationGoalOn;

                        if (isGoalOn == false)
                        {
                            hydrationListPercentage.Text = "Not set";
                        }

                        fragment.RenderJustFlower(DateTime.Now);
                    });

                });
            }

            // Saved after the tasks are started; the tasks use their own captured start and end.
            startTemp = start;
            endTemp = end;

        }

        public void SetScrollView()
        {
            // Posting defers the scroll until the view has been laid out, so FullScroll to the
            // right end uses the real content width.
            myScrollView.Post(new Java.Lang.Runnable(() => {
                myScrollView.FullScroll(FocusSearchDirection.Right);
            }));
        }

        private void SetDimensions()
        {

            Android.Util.DisplayMetrics displaymetrics = Resources.DisplayMetrics;

            RelativeLayout root1 = root.FindViewById<RelativeLayout>(Resource.Id.rootLinear);
            // Stretches the item's root layout to the full screen width in pixels.
            root1.LayoutParameters.Width = displaymetrics.WidthPixels;
            
        }
        #endregion
    }


}
