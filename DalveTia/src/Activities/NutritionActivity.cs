/*
 * Shows one day's intake of five food groups (grain, fruit, dairy, vegetable, protein) against
 * per-user targets, as progress circles, fragment panels and a bar chart split into time-of-day
 * bands. OnCreate finds the views, places one fragment per group into its layout slot, and posts
 * the circle colouring and InitUI to the UI thread. InitUI builds the chart and sets isLoaded,
 * which unlocks SetNutritionProgress. SetNutritionProgress sums each group's entries and calls
 * SetNutritionTarget before the per-group progress setters, because those setters read the targets
 * it stores. OnResume registers a broadcast receiver, and a sync-ended message re-runs the
 * refresh; OnPause unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Analytics;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using BarChart;
using Newtonsoft.Json;
using GalriVel;
using DalveTia.Views;
using SQLite;

namespace DalveTia.Activities
{
    [Activity(Label = "NutritionActivity",
        ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/NoActionBar")]
    class NutritionActivity : BaseActivity, View.IOnTouchListener, CustomScrollView.ScrollViewListener, ViewPager.IOnPageChangeListener
    {
        #region fields
        /// <summary>
        /// Touch points saved by OnTouch on Down and Up. On Up, the difference between them decides
        /// whether the gesture counts as a swipe.
        /// </summary>
        float downX, downY, upX, upY;
        /// <summary>
        /// Bars for the chart. SetupDataForBarChart clears the list and GetGroupNutriValueByTime
        /// appends five bars per time band, so a full build holds 5 bands × 5 groups = 25 bars.
        /// </summary>
        private IList<BarModel> chartData;
        FragmentGrain fragmentGrain;
        FragmentFruit fragmentFruit;
        FragmentDairy fragmentDairy;
        FragmentProtein fragmentProtein;
        FragmentVegatables fragmentVegetables;
        ImageView HelpButton;
        /// <summary>
        /// Public so code outside this class can read the pager. OnResume moves it to a page based
        /// on GlobalBundle.datePickerCurrentPosition.
        /// </summary>
        public ViewPager ViewPager;
        public DatePickerAdapter DpAdapter;
        IntentFilter intentFilter;

        MessageReceiver messageReceiver;
        /// <summary>
        /// Snapshot of MeasurementsHelper.selectingDate.Date taken in OnCreate and used by
        /// OnResume. The chart and the receiver read MeasurementsHelper.selectingDate directly
        /// instead.
        /// </summary>
        public DateTime SelectedDate;
        Button backToDashboard;
        /// <summary>
        /// The five small circles take their group's colour. The two big circles are set to light
        /// gray and filled to UserDefaultsHelper.CIRCLE_DEGREE in OnCreate.
        /// </summary>
        ProgressCircle dairyCircle, fruitCircle, graintCircle, vegetableCircle, proteinCircle, bigDairyCircle, bigNutritionCircle;
        AutoSizeTextView grainValue, vegetableValue, fruitValue, proteinValue, dairyValue;
        TextView grainLabel, vegetableLable, fruitLabel, proteinLabel, dairyLabel;
        ImageView grainIcon, vegetableIcon, fruitIcon, proteinIcon, dairyIcon;

        private static int MIN_DISTANCE_SCROLL = 400;
        /// <summary>
        /// Largest vertical travel, in pixels, that OnTouch still accepts as a horizontal swipe.
        /// </summary>
        private static int MIN_Y_DISTANCE_SCROLL = 300;

        /// <summary>
        /// One flag per group. A flag is cleared once that group's pulse starts and is set again
        /// when the group leaves the on-screen band in OnScrollChanged. Each entry into the band
        /// therefore pulses at most once, not on every scroll event.
        /// </summary>
        bool canPulseGrain = true;
        bool canPulseFruit = true;
        bool canPulseDairy = true;
        bool canPulseVeggy = true;
        bool canPulseProtein = true;
        /// <summary>
        /// Buffer reused by every GetLocationOnScreen call in OnScrollChanged. Index 1 receives the
        /// view's y position on screen.
        /// </summary>
        readonly int[] location = new int[2];
        ScrollView chartScroll;
        View chartTop;
        /// <summary>
        /// Set true in OnResume and false in OnPause and OnStop. MessageReceiver refreshes the
        /// progress only while it is true.
        /// </summary>
        public bool IsInForeground;
        /// <summary>
        /// Bottom edge of the band in which a day group may pulse. OnScrollChanged recomputes it on
        /// every scroll event.
        /// </summary>
        int yTop;
        /// <summary>
        /// Targets written by SetNutritionTarget and read by every Set*ProgressValue method.
        /// SetNutritionTarget must have run before any of those setters, which SetNutritionProgress
        /// ensures by calling it first.
        /// </summary>
        NutritionTargetValue nutritionTargetValue;
        Button historyButton;
        BarChartView barChart;
        /// <summary>
        /// False until InitUI has run. SetNutritionProgress returns at once while it is false, so a
        /// refresh requested before the chart and targets exist does nothing.
        /// </summary>
        bool isLoaded;
        /// <summary>
        /// Daily target per food group, in the same units as the summed measurement values.
        /// </summary>
        class NutritionTargetValue
        {
            public float TargetGrain;
            public float TargetVegetable;
            public float TargetDairy;
            public float TargetProtein;
            public float TargetFruit;
        }

        /// <summary>
        /// Per-group sums for one time band, filled and returned by GetGroupNutriValueByTime.
        /// </summary>
        class NutritionChartGroup
        {
            public float GrainValue;
            public float FruitValue;
            public float DairyValue;
            public float VeggyValue;
            public float ProtetinValue;
        }
        #endregion

        #region override method
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.NutritionLayout);

            backToDashboard = (Button)FindViewById(Resource.Id.backToDashboard);
            backToDashboard.Click += BackToDashboard;

            HelpButton = FindViewById<ImageView>(Resource.Id.imgHelp);
            HelpButton.Click += HelpNutrition;

            historyButton = FindViewById<Button>(Resource.Id.btnHistory);
            historyButton.Click += HistoryNutrition;
            // Stays hidden until ShowHistoryButton is called.
            historyButton.Visibility = Android.Views.ViewStates.Gone;

            ViewPager = FindViewById<ViewPager>(Resource.Id.bloodPressureViewPager);

            // The adapter receives this activity. The pager reports page changes to the
            // IOnPageChangeListener methods below, which are empty.
            DpAdapter = new DatePickerAdapter(this.FragmentManager, this);
            ViewPager.Adapter = DpAdapter;
            ViewPager.SetOnPageChangeListener(this);

            chartTop = (RelativeLayout)FindViewById(Resource.Id.chartTop);
            chartScroll = FindViewById<ScrollView>(Resource.Id.nutritionChartScroll);

            dairyCircle = (ProgressCircle)FindViewById(Resource.Id.progress_circle_dairy);
            fruitCircle = (ProgressCircle)FindViewById(Resource.Id.progress_circle_fruit);
            graintCircle = (ProgressCircle)FindViewById(Resource.Id.progress_circle_grain);
            vegetableCircle = (ProgressCircle)FindViewById(Resource.Id.progress_circle_vegetable);
            proteinCircle = (ProgressCircle)FindViewById(Resource.Id.progress_circle_protein);

            bigDairyCircle = (ProgressCircle)FindViewById(Resource.Id.big_progress_circle_dairy);
            bigNutritionCircle = (ProgressCircle)FindViewById(Resource.Id.big_progress_circle);

            // Each fragment is first looked up by tag so that an instance the FragmentManager
            // already holds, for example after the activity is recreated, is reused rather than
            // created twice. The same pattern repeats for the other four groups.
            fragmentGrain = (FragmentGrain)FragmentManager.FindFragmentByTag("FragmentGrain");
            if (fragmentGrain == null)
            {
                fragmentGrain = new FragmentGrain();
                FragmentManager.BeginTransaction().Add(fragmentGrain, "FragmentGrain");
            }

            fragmentFruit = (FragmentFruit)FragmentManager.FindFragmentByTag("FragmentFruit");
            if (fragmentFruit == null)
            {
                fragmentFruit = new FragmentFruit();
                FragmentManager.BeginTransaction().Add(fragmentFruit, "FragmentFruit");
            }

            fragmentVegetables = (FragmentVegatables)FragmentManager.FindFragmentByTag("FragmentVegatables");
            if (fragmentVegetables == null)
            {
                fragmentVegetables = new FragmentVegatables();
                FragmentManager.BeginTransaction().Add(fragmentVegetables, "FragmentVegatables");
            }

            fragmentProtein = (FragmentProtein)FragmentManager.FindFragmentByTag("FragmentProtein");
            if (fragmentProtein == null)
            {
                fragmentProtein = new FragmentProtein();
                FragmentManager.BeginTransaction().Add(fragmentProtein, "FragmentProtein");
            }

            fragmentDairy = (FragmentDairy)FragmentManager.FindFragmentByTag("FragmentDairy");
            if (fragmentDairy == null)
            {
                fragmentDairy = new FragmentDairy();
                FragmentManager.BeginTransaction().Add(fragmentDairy, "FragmentDairy");
            }

            // One transaction puts all five fragments into their layout slots.
            // CommitAllowingStateLoss lets the commit go ahead even if the activity state has
            // already been saved.
            FragmentManager.BeginTransaction()
                .Replace(Resource.Id.grain_layout, fragmentGrain)
                .Replace(Resource.Id.fruit_layout, fragmentFruit)
                .Replace(Resource.Id.dairy_layout, fragmentDairy)
                .Replace(Resource.Id.vegetable_layout, fragmentVegetables)
                .Replace(Resource.Id.protein_layout, fragmentProtein)
                .CommitAllowingStateLoss();

            grainValue = FindViewById<AutoSizeTextView>(Resource.Id.value_nutation_grain);
            vegetableValue = FindViewById<AutoSizeTextView>(Resource.Id.value_nutation_vegetable);
            proteinValue = FindViewById<AutoSizeTextView>(Resource.Id.value_nutation_protein);
            dairyValue = FindViewById<AutoSizeTextView>(Resource.Id.value_nutation_dairy);
            fruitValue = FindViewById<AutoSizeTextView>(Resource.Id.value_nutation_fruit);
            grainValue.SetTextSize(100f);
            vegetableValue.SetTextSize(100f);
            proteinValue.SetTextSize(100f);
            dairyValue.SetTextSize(100f);
            fruitValue.SetTextSize(100f);

            grainLabel = FindViewById<TextView>(Resource.Id.textview_grain_label);
            vegetableLable = FindViewById<TextView>(Resource.Id.textview_vegetable_label);
            proteinLabel = FindViewById<TextView>(Resource.Id.textview_protein_label);
            dairyLabel = FindViewById<TextView>(Resource.Id.textview_dairy_label);
            fruitLabel = FindViewById<TextView>(Resource.Id.textview_fruit_label);

            grainIcon = FindViewById<ImageView>(Resource.Id.grain_icon);
            vegetableIcon = FindViewById<ImageView>(Resource.Id.vegetable_icon);
            proteinIcon = FindViewById<ImageView>(Resource.Id.protein_icon);
            dairyIcon = FindViewById<ImageView>(Resource.Id.dairy_icon);
            fruitIcon = FindViewById<ImageView>(Resource.Id.fruit_icon);

            // Copies the shared selected date, with the time part removed, for use in OnResume.
            SelectedDate = MeasurementsHelper.selectingDate.Date;

            // The receiver listens for these four sync actions. It is registered in OnResume and
            // unregistered in OnPause.
            intentFilter = new IntentFilter();
            intentFilter.AddAction(UserDefaultsHelper.UIFinishSyncingNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncStartedNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncEndedNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceUpdateDataEndedNotification);
            messageReceiver = new MessageReceiver(this);

            barChart = FindViewById<BarChartView>(Resource.Id.barChartView_nutrition);

            // The background task only posts two actions back to the UI thread, and they run in
            // order there. OnResume may run before InitUI does; its SetNutritionProgress call then
            // returns early on isLoaded, and InitUI performs the first refresh itself.
            Task.Factory.StartNew(() =>
            {
                this.RunOnUiThread(() =>
                {
                    dairyCircle.SetMainColor(this.Resources.GetColor(Resource.Color.DARK_GREEN_DAIRY));
                    fruitCircle.SetMainColor(this.Resources.GetColor(Resource.Color.DARK_RED));
                    graintCircle.SetMainColor(this.Resources.GetColor(Resource.Color.DARK_TEAL));
                    vegetableCircle.SetMainColor(this.Resources.GetColor(Resource.Color.DARK_GREEN));
                    proteinCircle.SetMainColor(this.Resources.GetColor(Resource.Color.DARK_PURPLE));

                    bigDairyCircle.SetMainColor(this.Resources.GetColor(Resource.Color.LIGHT_GRAY_NEW));
                    bigNutritionCircle.SetMainColor(this.Resources.GetColor(Resource.Color.LIGHT_GRAY_NEW));

                    // Both big circles are filled to the full CIRCLE_DEGREE value, so each draws a
                    // complete light-gray ring.
                    bigNutritionCircle.SetProgress(UserDefaultsHelper.CIRCLE_DEGREE);
                    bigDairyCircle.SetProgress(UserDefaultsHelper.CIRCLE_DEGREE);
                });

                this.RunOnUiThread(InitUI);
            });
        }

        /// <summary>
        /// Opens the nutrition help overlay as a separate activity.
        /// </summary>
        void HelpNutrition(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(OverlayNutritionActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Opens the nutrition history screen.
        /// </summary>
        void HistoryNutrition(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(NutritionHistoryActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Builds the chart, then sets isLoaded and performs the first refresh for the shared
        /// selected date. Setting isLoaded before the call is what lets SetNutritionProgress
        /// proceed past its guard.
        /// </summary>
        void InitUI()
        {
            InitializeBarChart();            
            isLoaded = true;
            SetNutritionProgress(MeasurementsHelper.selectingDate.Date);
        }

        /// <summary>
        /// Sizes the bars from the screen width: on a 1080-pixel-wide display the bar width is 1080
        /// × 0.015 = 16.2 pixels. MaximumValue is set to 8, and the legend font grows to 1.2 times
        /// its current size. InitUI is the only caller, so the font scaling happens once.
        /// </summary>
        void InitializeBarChart()
        {
            var displayMetrics = Resources.DisplayMetrics;
            var width = displayMetrics.WidthPixels;

            barChart.BarWidth = width * 0.015f;
            barChart.BarOffset = 2f;
            barChart.LegendColor = Color.Gray;
            barChart.LegendFontSize = barChart.LegendFontSize * 1.2f;
            barChart.MaximumValue = 8f;
            barChart.SetBackgroundColor(Android.Graphics.Color.White);

            SetupDataForBarChart();
        }

        void BackToDashboard(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Sums each group over one time band and appends five bars that share the band's
        /// GroupIndex, in the order grain, fruit, dairy, vegetable, protein. Only the grain bar
        /// carries GroupHeader. chartData must already exist, which SetupDataForBarChart ensures.
        /// </summary>
        NutritionChartGroup GetGroupNutriValueByTime(DateTime startTime, DateTime endTime, int index, string header)
        {
            var result = new NutritionChartGroup();
            result.GrainValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Grains, startTime, endTime);
            result.FruitValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Fruits, startTime, endTime);
            result.DairyValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Dairy, startTime, endTime);
            result.VeggyValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Vegetables, startTime, endTime);
            result.ProtetinValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Proteins, startTime, endTime);

            chartData.Add(new BarModel()
            {
                Value = result.GrainValue,
                Color = this.Resources.GetColor(Resource.Color.DARK_TEAL),
                GroupIndex = index,
                GroupHeader = header
            });

            chartData.Add(new BarModel()
            {
                Value = result.FruitValue,
                Color = this.Resources.GetColor(Resource.Color.DARK_RED),
                GroupIndex = index
            });

            chartData.Add(new BarModel()
            {
                Value = result.DairyValue,
                Color = this.Resources.GetColor(Resource.Color.DARK_GREEN_DAIRY),
                GroupIndex = index
            });

            chartData.Add(new BarModel()
            {
                Value = result.VeggyValue,
                Color = this.Resources.GetColor(Resource.Color.DARK_GREEN),
                GroupIndex = index
            });

            chartData.Add(new BarModel()
            {
                Value = result.ProtetinValue,
                Color = this.Resources.GetColor(Resource.Color.DARK_PURPLE),
                GroupIndex = index
            });

            return result;
        }

        /// <summary>
        /// Queries the entries of one subtype for the shared selected date within the given period
        /// and adds up their Value fields. LINQ Sum over an empty sequence gives 0.
        /// </summary>
        private float GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype subtype, DateTime start, DateTime end)
        {
            var items = DatabaseHelper.GetDailyNutritionSubtypeInPeriod(MeasurementsHelper.selectingDate.Date, subtype, start, end);
            return (float)items.Sum(item => item.Value);
        }

        /// <summary>
        /// Creates the list on first use and clears it on later calls, so rebuilding does not add
        /// bars on top of old ones.
        /// </summary>
        public void SetupDataForBarChart()
        {
            if (chartData == null)
            {
                chartData = new List<BarModel>();
            }
            chartData.Clear();

            // Five bands covering the whole day: 0–4, 4–11, 11–17, 17–22 and 22–24 hours, with
            // GroupIndex 0 to 4 from index++. AddHours(24) on the midnight date gives the next
            // midnight. Only bands 0, 2 and 3 get a header.
            int index = 0;
            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(0), MeasurementsHelper.selectingDate.Date.AddHours(4), index++, "Morning");
            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(4), MeasurementsHelper.selectingDate.Date.AddHours(11), index++, string.Empty);
            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(11), MeasurementsHelper.selectingDate.Date.AddHours(17), index++, "Afternoon");
            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(17), MeasurementsHelper.selectingDate.Date.AddHours(22), index++, "Evening");
            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(22), MeasurementsHelper.selectingDate.Date.AddHours(24), index++, string.Empty);
            barChart.ItemsSource = chartData;
        }

        /// <summary>
        /// Reveals the history button that OnCreate hid.
        /// </summary>
        public void ShowHistoryButton(DateTime date)
        {
            historyButton.Visibility = Android.Views.ViewStates.Visible;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // When offline this shows a dialog whose OK button closes the screen. The rest of
            // OnResume still runs either way.
            CheckInternetConnection();
            IsInForeground = true;
            RegisterReceiver(messageReceiver, intentFilter);

            // A negative saved position jumps to the last page (numberOfWeeks - 1). A positive one
            // is restored only if a date was clicked. Zero leaves the pager where it is.
            if (GlobalBundle.datePickerCurrentPosition < 0)
            {
                ViewPager.SetCurrentItem(DpAdapter.numberOfWeeks - 1, true);
            }
            else if (GlobalBundle.datePickerCurrentPosition > 0 && GlobalBundle.isDateClicked && ViewPager != null)
            {
                ViewPager.SetCurrentItem(GlobalBundle.datePickerCurrentPosition, true);
            }

            // Returns early if InitUI has not run yet.
            SetNutritionProgress(SelectedDate);

            if (UserDefaultsHelper.enableLoadBackground)
            {
                // Starts a sync of the selected day on a background task when background loading
                // is enabled. Any exception is caught and only logged, so a failed sync leaves the
                // screen as it was.
                Task.Factory.StartNew(() => {

                        try
                        {
                            MeasurementsHelper.AddSyncDay(this, MeasurementsHelper.selectingDate, false);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("SyncTwoWeekDataWithServer fail");
                        }
                });
            }
        }

        /// <summary>
        /// Returns false and shows a dialog when the network check fails; the dialog's OK button
        /// finishes the activity. Returns true otherwise.
        /// </summary>
        private bool CheckInternetConnection()
        {
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                this.RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                        Finish();
                    });

                    builder.Show();

                });

                return false;
            }
            return true;
        }


        /// <summary>
        /// Pulses each group's day strip the first time it enters a band while that strip reports
        /// today. The band runs from just below the top of the screen (y &gt; 0) down to yTop =
        /// scroll view height + half the grain strip's layout height. For example, with a scroll
        /// view 1500 high and a strip 200 high, yTop is 1600: a strip at y 1550 pulses once, and
        /// one at y 1700 re-arms its flag. The grain strip's height sets yTop for all five strips.
        /// </summary>
        public void OnScrollChanged(CustomScrollView scrollView, int l, int t, int oldl, int oldt)
        {
            DisplayMetrics displayMetrics = this.Resources.DisplayMetrics;
            int screen_height = displayMetrics.HeightPixels;

            // Every fragment slot contains a view with the same nutrationDayGroup id, so each
            // lookup starts from its slot to find the right strip.
            MyHorizontalScrollView grainDayGroup = this.FindViewById(Resource.Id.grain_layout).FindViewById<MyHorizontalScrollView>(Resource.Id.nutrationDayGroup);
            MyHorizontalScrollView fruitGroup = this.FindViewById(Resource.Id.fruit_layout).FindViewById<MyHorizontalScrollView>(Resource.Id.nutrationDayGroup);
            MyHorizontalScrollView dairyGroup = this.FindViewById(Resource.Id.dairy_layout).FindViewById<MyHorizontalScrollView>(Resource.Id.nutrationDayGroup);
            MyHorizontalScrollView veggyGroup = this.FindViewById(Resource.Id.vegetable_layout).FindViewById<MyHorizontalScrollView>(Resource.Id.nutrationDayGroup);
            MyHorizontalScrollView proteinGroup = this.FindViewById(Resource.Id.protein_layout).FindViewById<MyHorizontalScrollView>(Resource.Id.nutrationDayGroup);

            yTop = scrollView.Height + grainDayGroup.LayoutParameters.Height / 2;

            grainDayGroup.GetLocationOnScreen(location);

            if (location[1] > 0 && location[1] <= yTop)
            {
                if (canPulseGrain && grainDayGroup.GetIsToday())
                {
                    Animation pulse = AnimationUtils.LoadAnimation(this, Resource.Animation.pulse);
                    grainDayGroup.StartAnimation(pulse);
                    canPulseGrain = false;
                }
            }
            else
            {
                canPulseGrain = true;
            }

            fruitGroup.GetLocationOnScreen(location);

            if (location[1] > 0 && location[1] <= yTop)
            {
                if (canPulseFruit && fruitGroup.GetIsToday())
                {
                    Animation pulse = AnimationUtils.LoadAnimation(this, Resource.Animation.pulse);
                    fruitGroup.StartAnimation(pulse);
                    canPulseFruit = false;
                }
            }
            else
            {
                canPulseFruit = true;
            }

            dairyGroup.GetLocationOnScreen(location);

            if (location[1] > 0 && location[1] <= yTop)
            {
                if (canPulseDairy && dairyGroup.GetIsToday())
                {
                    Animation pulse = AnimationUtils.LoadAnimation(this, Resource.Animation.pulse);
                    dairyGroup.StartAnimation(pulse);
                    canPulseDairy = false;
                }
            }
            else
            {
                canPulseDairy = true;
            }

            veggyGroup.GetLocationOnScreen(location);

            if (location[1] > 0 && location[1] <= yTop)
            {
                if (canPulseVeggy && veggyGroup.GetIsToday())
                {
                    Animation pulse = AnimationUtils.LoadAnimation(this, Resource.Animation.pulse);
                    veggyGroup.StartAnimation(pulse);
                    canPulseVeggy = false;
                }
            }
            else
            {
                canPulseVeggy = true;
            }

            proteinGroup.GetLocationOnScreen(location);

            if (location[1] > 0 && location[1] <= yTop)
            {
                if (canPulseProtein && proteinGroup.GetIsToday())
                {
                    Animation pulse = AnimationUtils.LoadAnimation(this, Resource.Animation.pulse);
                    proteinGroup.StartAnimation(pulse);
                    canPulseProtein = false;
                }
            }
            else
            {
                canPulseProtein = true;
            }
        }

        /// <summary>
        /// Page-change callbacks required by ViewPager.IOnPageChangeListener; none of them does
        /// anything here.
        /// </summary>
        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
        }

        /// <summary>
        /// Takes the consumed sums and works out the targets. Defaults come from CommonBusiness
        /// using age, and gender where the method accepts it. When GlobalBundle.IsNutritionGoalsSet
        /// is true, the stored goals replace the defaults, and MondayValue is used whatever the
        /// date's weekday. The "consumed / target" text is written on the UI thread. With no
        /// current user the targets are left at zero and the text is not updated.
        /// </summary>
        private void SetNutritionTarget(float grain, float fruit, float dairy, float veggy, float protein)
        {
            DBUser user = DatabaseHelper.GetCurrentUser();
            if (user != null)
            {
                int age = user.Age;
                bool gender = user.Gender == (int)DBEnums.Gender.Male;

                // Default targets are derived from the user's age, and from gender where the
                // method takes it (Male maps to true). Dairy uses age only.
                float targetGrain = CommonBusiness.GrainsTarget(gender, age);
                float targetVegetable = CommonBusiness.VegetablesTarget(gender, age);
                float targetDairy = CommonBusiness.DairyTarget(age);
                float targetProtein = CommonBusiness.ProteinsTarget(gender, age);
                float targetFruit = CommonBusiness.FruitsTarget(gender, age);

                DbGoal grainGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionGrain);
                DbGoal fruitGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionFruit);
                DbGoal dairyGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionDairy);
                DbGoal veggieGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionVegetable);
                DbGoal proteinGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionProtein);

                if (GlobalBundle.IsNutritionGoalsSet)
                {
                    targetGrain = grainGoal.MondayValue;
                    targetFruit = fruitGoal.MondayValue;
                    targetDairy = dairyGoal.MondayValue;
                      targetVegetable = veggieGoal.MondayValue;
                    targetProtein = proteinGoal.MondayValue;
                }

                // Label text pairs the consumed amount with the target, each formatted by
                // GetFractionDisplay; for example, 2.5 eaten against a target of 6 shows "2½ / 6".
                this.RunOnUiThread(() =>
                {
                    grainValue.SetText(GetFractionDisplay(grain) + " / " + GetFractionDisplay(targetGrain));
                    fruitValue.SetText(GetFractionDisplay(fruit) + " / " + GetFractionDisplay(targetFruit));
                    vegetableValue.SetText(GetFractionDisplay(veggy) + " / " + GetFractionDisplay(targetVegetable));
                    dairyValue.SetText(GetFractionDisplay(dairy) + " / " + GetFractionDisplay(targetDairy));
                    proteinValue.SetText(GetFractionDisplay(protein) + " / " + GetFractionDisplay(targetProtein));
                });

                nutritionTargetValue = new NutritionTargetValue
                {
                    TargetDairy = targetDairy,
                    TargetFruit = targetFruit,
                    TargetGrain = targetGrain,
                    TargetProtein = targetProtein,
                    TargetVegetable = targetVegetable
                };
            }
            else
            {
                nutritionTargetValue = new NutritionTargetValue();
            }
        }

        /// <summary>
        /// Formats an amount in whole units plus a half sign. 0.5 gives "½" instead of "0½", 3
        /// gives "3", and 2.5 gives "2½". Any non-zero fraction shows as a half: 2.25 gives (int)2
        /// + "½" = "2½".
        /// </summary>
        public static string GetFractionDisplay(float value)
        {
            if (Convert.ToString(value).Equals("0.5"))
            {
                return "½";
            }

            return Convert.ToString((int)value) + (value % 1 == 0 ? string.Empty : "½");
        }

        /// <summary>
        /// Refreshes every group for the given date. Returns early until InitUI has run. Targets
        /// are computed from the sums before the progress setters run, because those setters read
        /// nutritionTargetValue.
        /// </summary>
        public void SetNutritionProgress(DateTime date)
        {
            if (!isLoaded)
            {
                return;
            }

            var grainValues = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Grains);
            var fruitValues = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Fruits);
            var dairyValues = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Dairy);
            var vegetableValues = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Vegetables);
            var proteinValues = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Proteins);

            float grainValue = (float)grainValues.Sum(item => item.Value);
            float fruitValue = (float)fruitValues.Sum(item => item.Value);
            float dairyValue = (float)dairyValues.Sum(item => item.Value);
            float vegetableValue = (float)vegetableValues.Sum(item => item.Value);
            float proteinValue = (float)proteinValues.Sum(item => item.Value);

            SetNutritionTarget(grainValue, fruitValue, dairyValue, vegetableValue, proteinValue);

            // Grain alone checks that its fragment is still attached (Activity is not null) before
            // updating the fragment's text; the other four groups update their fragments directly.
            if (grainValues != null && fragmentGrain != null)
            {
                SetGrainProgressValue((float)grainValues.Sum(item => item.Value));
                if (fragmentGrain.Activity != null)
                {
                    fragmentGrain.UpdateTextViewOnly((float)grainValues.Sum(item => item.Value));
                }
            }
            else
            {
                SetGrainProgressValue(0f);
                fragmentGrain.UpdateTextViewOnly(0);
            }

            if (fruitValues != null)
            {

                SetFruitProgressValue((float)fruitValues.Sum(item => item.Value));
                fragmentFruit.UpdateTextViewOnly((float)fruitValues.Sum(item => item.Value));
            }

            if (dairyValues != null)
            {
                SetDairyProgressValue((float)dairyValues.Sum(item => item.Value));
                fragmentDairy.UpdateTextViewOnly((float)dairyValues.Sum(item => item.Value));
            }

            if (vegetableValues != null)
            {
                SetVegetableProgressValue((float)vegetableValues.Sum(item => item.Value));
                fragmentVegetables.UpdateTextViewOnly((float)vegetableValues.Sum(item => item.Value));
            }

            if (proteinValues != null)
            {
                SetProteinProgressValue((float)proteinValues.Sum(item => item.Value));
                fragmentProtein.UpdateTextViewOnly((float)proteinValues.Sum(item => item.Value));
            }

        }

        /// <summary>
        /// Writes only the consumed amounts, with the same half rounding as GetFractionDisplay but
        /// without its 0.5 case, so 0.5 shows as "0½".
        /// </summary>
        private void UpdateNutritionCircleText(float grain, float fruit, float dairy, float veggy, float protein)
        {
            this.RunOnUiThread(() =>
            {

                grainValue.SetText(Convert.ToString((int)grain) + (grain % 1 == 0 ? string.Empty : "½"));
                fruitValue.SetText(Convert.ToString((int)fruit) + (fruit % 1 == 0 ? string.Empty : "½"));
                vegetableValue.SetText(Convert.ToString((int)veggy) + (veggy % 1 == 0 ? string.Empty : "½"));
                dairyValue.SetText(Convert.ToString((int)dairy) + (dairy % 1 == 0 ? string.Empty : "½"));
                proteinValue.SetText(Convert.ToString((int)protein) + (protein % 1 == 0 ? string.Empty : "½"));
            });

        }

       

        /// <summary>
        /// Asks each existing fragment to set its values again; any fragment that is null is
        /// skipped.
        /// </summary>
        public void CheckEnableSlider()
        {
            if (fragmentGrain != null)
            {
                fragmentGrain.SetValues();
            }

            if (fragmentFruit != null)
            {
                fragmentFruit.SetValues();
            }

            if (fragmentDairy != null)
            {
                fragmentDairy.SetValues();
            }

            if (fragmentVegetables != null)
            {
                fragmentVegetables.SetValues();
            }

            if (fragmentProtein != null)
            {
                fragmentProtein.SetValues();
            }
        }


        /// <summary>
        /// Fills the grain circle in proportion to the target via GetProgressNutrition and animates
        /// it there. Reaching the target turns the label and value white; below target they use
        /// gray and the group colour. Grain swaps the icon drawable, while the other groups tint
        /// their icon with a colour filter.
        /// </summary>
        public void SetGrainProgressValue(float value)
        {
            int valueResult = GetProgressNutrition(value, nutritionTargetValue.TargetGrain);
            graintCircle.SetProgress(valueResult);
            graintCircle.SetCircleAnimation(valueResult, true);

            this.RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetGrain)
                {
                    grainLabel.SetTextColor(Color.White);
                    grainValue.SetTextColor(Color.White);
                    grainIcon.SetBackgroundResource(Resource.Drawable.grain_icon_white);
                }
                else
                {
                    grainLabel.SetTextColor(this.Resources.GetColor(Resource.Color.LIGHT_GRAY));
                    grainValue.SetTextColor(this.Resources.GetColor(Resource.Color.DARK_TEAL));
                    grainIcon.SetBackgroundResource(Resource.Drawable.grain_icon_lightgray);
                }
            });

        }


        /// <summary>
        /// Same pattern for dairy. When the user-less path left the targets at zero, value &gt;= 0
        /// holds and the white styling is applied.
        /// </summary>
        public void SetDairyProgressValue(float value)
        {
            int valueResult = GetProgressNutrition(value, nutritionTargetValue.TargetDairy);
            dairyCircle.SetProgress(valueResult);
            dairyCircle.SetCircleAnimation(valueResult, true);

            this.RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetDairy)
                {
                    dairyLabel.SetTextColor(Color.White);
                    dairyValue.SetTextColor(Color.White);
                    dairyIcon.SetColorFilter(Color.White);
                }
                else
                {
                    dairyLabel.SetTextColor(this.Resources.GetColor(Resource.Color.LIGHT_GRAY));
                    dairyValue.SetTextColor(this.Resources.GetColor(Resource.Color.DARK_GREEN_DAIRY));
                    dairyIcon.SetColorFilter(this.Resources.GetColor(Resource.Color.DARK_GREEN_DAIRY));
                }
            });
        }

        /// <summary>
        /// Same pattern for vegetables, using the vegetable target and the dark green colour.
        /// </summary>
        public void SetVegetableProgressValue(float value)
        {
            int valueResult = GetProgressNutrition(value, nutritionTargetValue.TargetVegetable);
            vegetableCircle.SetProgress(valueResult);
            vegetableCircle.SetCircleAnimation(valueResult, true);

            this.RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetVegetable)
                {
                    vegetableLable.SetTextColor(Color.White);
                    vegetableValue.SetTextColor(Color.White);
                    vegetableIcon.SetColorFilter(Color.White);
                }
                else
                {
                    vegetableLable.SetTextColor(this.Resources.GetColor(Resource.Color.LIGHT_GRAY));
                    vegetableValue.SetTextColor(this.Resources.GetColor(Resource.Color.DARK_GREEN));
                    vegetableIcon.SetColorFilter(this.Resources.GetColor(Resource.Color.DARK_GREEN));
                }
            });

        }

        /// <summary>
        /// Same pattern for fruit, using the fruit target and the dark red colour.
        /// </summary>
        public void SetFruitProgressValue(float value)
        {
            int valueResult = GetProgressNutrition(value, nutritionTargetValue.TargetFruit);
            fruitCircle.SetProgress(valueResult);
            fruitCircle.SetCircleAnimation(valueResult, true);

            this.RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetFruit)
                {
                    fruitLabel.SetTextColor(Color.White);
                    fruitValue.SetTextColor(Color.White);
                    fruitIcon.SetColorFilter(Color.White);
                }
                else
                {
                    fruitLabel.SetTextColor(this.Resources.GetColor(Resource.Color.LIGHT_GRAY));
                    fruitValue.SetTextColor(this.Resources.GetColor(Resource.Color.DARK_RED));
                    fruitIcon.SetColorFilter(this.Resources.GetColor(Resource.Color.DARK_RED));
                }
            });
        }

        /// <summary>
        /// Same pattern for protein, using the protein target and the dark purple colour.
        /// </summary>
        public void SetProteinProgressValue(float value)
        {
            int valueResult = GetProgressNutrition(value, nutritionTargetValue.TargetProtein);
            proteinCircle.SetProgress(valueResult);
            proteinCircle.SetCircleAnimation(valueResult, true);
            this.RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetProtein)
                {
                    proteinLabel.SetTextColor(Color.White);
                    proteinValue.SetTextColor(Color.White);
                    proteinIcon.SetColorFilter(Color.White);
                }
                else
                {
                    proteinLabel.SetTextColor(this.Resources.GetColor(Resource.Color.LIGHT_GRAY));
                    proteinValue.SetTextColor(this.Resources.GetColor(Resource.Color.DARK_PURPLE));
                    proteinIcon.SetColorFilter(this.Resources.GetColor(Resource.Color.DARK_PURPLE));
                }
            });
        }

        /// <summary>
        /// Scales the value to the circle's full CIRCLE_DEGREE and truncates to int; 3 eaten
        /// against a target of 6 gives half of CIRCLE_DEGREE. The result is not capped, so going
        /// over target gives more than CIRCLE_DEGREE. A zero target returns 0 instead of dividing
        /// by zero.
        /// </summary>
        int GetProgressNutrition(float value, float target)
        {
            if (target == 0)
            {
                return 0;
            }

            return (int)(value * UserDefaultsHelper.CIRCLE_DEGREE / target);
        }

        protected override void OnPause()
        {
            // Unregistering a receiver that is not registered throws on Android, so the call is
            // wrapped and the failure is only logged.
            base.OnPause();
            IsInForeground = false;
            try
            {
                if (messageReceiver != null)
                {
                    UnregisterReceiver(messageReceiver);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            IsInForeground = false;
            // Reports the activity stop to Google Analytics.
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }
        #endregion


        #region Message receiver

        /// <summary>
        /// Broadcast receiver tied to one activity instance, so it can update the sync indicator
        /// and refresh that activity's progress.
        /// </summary>
        public class MessageReceiver : BroadcastReceiver
        {
            readonly NutritionActivity activity;

            public MessageReceiver(NutritionActivity activity)
            {
                this.activity = activity;
            }

            /// <summary>
            /// A sync-started message with an empty message extra shows the indicator. A sync-ended
            /// message with an empty extra hides it and refreshes the progress if the activity is
            /// in the foreground. A sync-ended message with any other extra, including a missing
            /// one (which reads as null), or a finish-syncing message, only hides the indicator.
            /// The update-data-ended action that the filter also accepts matches no branch and is
            /// ignored.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                var message = intent.GetStringExtra(UserDefaultsHelper.MessageLoadDataNotification);

                ProgressBar indicatorSyncing = (ProgressBar)activity.FindViewById(Resource.Id.indicator_data_syncing);

                if (intent.Action == UserDefaultsHelper.UIServiceSyncStartedNotification && message == string.Empty)
                {
                    if (indicatorSyncing != null)
                    {
                        HelperMethods.ShowIndicatorSyncing(indicatorSyncing);
                    }
                }
                else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification && message == string.Empty)
                {
                    if (indicatorSyncing != null)
                    {
                        HelperMethods.HideIndicatorSyncing(indicatorSyncing);
                    }

                    if (activity != null && activity.IsInForeground)
                    {
                        DateTime selectedDate = MeasurementsHelper.selectingDate.Date;
                        activity.SetNutritionProgress(selectedDate);
                    }
                }
                else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification ||
                         intent.Action == UserDefaultsHelper.UIFinishSyncingNotification)
                {
                    if (indicatorSyncing != null)
                    {
                        HelperMethods.HideIndicatorSyncing(indicatorSyncing);
                    }
                }
            }
        }

        #endregion

        #region on touch

        /// <summary>
        /// On Up, the gesture finishes the activity when all of these hold: horizontal travel
        /// exceeds an eighth of the view width, the finger moved right (deltaX &lt; 0), vertical
        /// travel is under MIN_Y_DISTANCE_SCROLL, and the release point, shifted by the chart
        /// scroll offset, lies within chartTop's vertical bounds. For a 1080-wide view the
        /// threshold is 1080 / 8 = 135, so a move from x 100 to x 400 (deltaX -300) qualifies.
        /// Returns true only when it consumes the gesture.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action) {
                case MotionEventActions.Down:
                    downX = e.GetX();
                    downY = e.GetY();
                    break;
                case MotionEventActions.Up:
                    upX = e.GetX();
                    upY = e.GetY();

                    float deltaX = downX - upX;
                    float deltaY = downY - upY;

                    // Swipe
                    if (Math.Abs(deltaX) > v.Width / 8 && deltaX < 0 && Math.Abs(deltaY) < MIN_Y_DISTANCE_SCROLL && (upY + chartScroll.ScrollY >= chartTop.Top && upY + chartScroll.ScrollY <= chartTop.Bottom))
                    {
                        Finish();
                        return true;
                    }
                    break;
            }
            return false;

        }
        #endregion
    }
}
