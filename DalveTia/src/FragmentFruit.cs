/*
 * Shows a day's fruit total in cups and its percentage of a daily target in an Android fragment
 * that drives a horizontal scroll view. The host activity comes from OnAttach, and the views come
 * from OnCreateView. OnResume and resetValues then run SetValues, SetScrollView and the scroll
 * view's SetVariables in that order. SetValues sums the fruit measurements for
 * MeasurementsHelper.selectingDate and chooses a target from the user's gender and age or from
 * stored goals. SetCurrentValue raises the total, writes the entry on a background task and
 * refreshes the labels and the host NutritionActivity on the UI thread.
 */
using System;
using System.Linq;
using Android.Support.V4.App;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using ObbeTec;
using System.Threading.Tasks;
using DalveTia;
using Android.Graphics;
using DalveTia.Activities;
using DalveTia.Helpers;
using GalriVel;

namespace DalveTia
{
    public class FragmentFruit : Android.App.Fragment, Fragments.ISliderUpdatable
    {
        private bool toClick = true;
        private int valueToAdd = 1;

        private bool isLeftToRight = true;
        /// <summary>
        /// Only controls arrow visibility and the first IsToday value; data is read for
        /// MeasurementsHelper.selectingDate.
        /// </summary>
        DateTime dyOfWeek;
        public FlowerProgress progress;
        DatePickerFragment fragment;
        TextView _fruitValue,
        fruitPercentage,
        dummyTextView;
        MyHorizontalScrollView myScrollView;
        View root;
        float initialX, oldX;
        int first;
        string measureUnit;
        /// <summary>
        /// Fruit total for the selected date: replaced by SetValues, increased by SetCurrentValue.
        /// </summary>
        double currentValue;
        Activity mActivity;
        int age;
        bool isMale;
        /// <summary>
        /// Divides every percentage label and is assigned only in SetValues.
        /// </summary>
        float targetFruit;

        public FragmentFruit() { }
        public static FragmentFruit NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            return new FragmentFruit { dyOfWeek = day, progress = prog, fragment = frag };
        }
        public void resetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // Tests the existing progress field rather than prog, and skips fragments that are not
            // added, whose views may be missing.
            if (!IsAdded || progress == null)
            {
                return;
            }
            dyOfWeek = day;
            progress = prog;
            fragment = frag;
            // Mirrors OnResume: values, scroll to the right end, then the scroll view's own
            // refresh.
            SetValues();
            SetScrollView();
            myScrollView.SetVariables();

        }
        public void SetFlowerProgress(FlowerProgress progress)
        {
            this.progress = progress;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Retained across configuration changes, so the day and progress fields survive
            // re-creation of the activity.
            RetainInstance = true;
        }
        public override void OnResume()
        {
            base.OnResume();

            // Clears cached culture data so the label formatting picks up locale changes made
            // while paused.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            // Needs the views and root from OnCreateView, which run earlier in the lifecycle.
            SetValues();
            SetScrollView();
            myScrollView.SetVariables();
        }
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);

            mActivity = activity;

        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Use this to return your custom view for this Fragment
            View view = inflater.Inflate(Resource.Layout.PL_FragmentFruit, container, false);

            // A year of 1 marks an unset default DateTime, which is replaced with today.
            if (dyOfWeek.Year == 1)
            {
                dyOfWeek = DateTime.Now;
            }

            _fruitValue = view.FindViewById<TextView>(Resource.Id.nut_fragment_progress_value);
            // This layout uses its own id for the percentage text, unlike the dairy and grain
            // layouts.
            fruitPercentage = view.FindViewById<TextView>(Resource.Id.nut_frgament_progress_percetage);
            dummyTextView = view.FindViewById<TextView>(Resource.Id.nut_fragment_space_text);
            myScrollView = view.FindViewById<MyHorizontalScrollView>(Resource.Id.NutHorizontalScrollView);

            myScrollView.TextViewToChange = dummyTextView;
            myScrollView.RootFragment = this;
            // False, as in the dairy fragment, so the scroll view works with the cup values that
            // GetDisplayValueToC shows here.
            myScrollView.IsGrain = false;

            myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;

            root = view;

            // Called after root is set, because it looks up the width layout through root.
            SetDimensions();

            return view;
        }
        public void SetValues()
        {
            // Reads the fruit subtype for the shared selected date, not dyOfWeek.
            var measurments = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Fruits);

            // Summing an empty set yields 0. The float cast narrows the sum before it is stored as
            // a double.
            currentValue = (float)(from m in measurments select m.Value).Sum();
            _fruitValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);
            age = DatabaseHelper.GetCurrentUser().Age;
            // Only Gender.Male counts as male. Every other value is treated as not male.
            isMale = (DatabaseHelper.GetCurrentUser().Gender == (int)DBEnums.Gender.Male) ? true : false;
            var goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionFruit);
            // Default targets need both gender and age. With goals set, MondayValue serves for
            // every day.
            if (!GlobalBundle.IsNutritionGoalsSet)
            {
                targetFruit = GalriVel.CommonBusiness.FruitsTarget(isMale, age);
            }
            else
            {
                targetFruit = goal.MondayValue;
            }
            // Truncated, not rounded: 0.75 cups against a target of 2 gives 75 / 2 = 37.5, shown
            // as 37%.
            fruitPercentage.Text = (int)(currentValue * 100 / (double)targetFruit) + "%";


            // The arrow appears only for today's dyOfWeek and is found again through root on each
            // call.
            if (DateTime.Now.Date != dyOfWeek.Date)
            {
                var arrow = root.FindViewById<ImageView>(Resource.Id.nut_fragment_arrow);
                arrow.Visibility = ViewStates.Gone;
            }
            else
            {
                var arrow = root.FindViewById<ImageView>(Resource.Id.nut_fragment_arrow);
                arrow.Visibility = ViewStates.Visible;
            }

            // Follows selectingDate, so it can differ from the flag OnCreateView derived from
            // dyOfWeek.
            myScrollView.IsToday = DateTime.Now.Date == MeasurementsHelper.selectingDate.Date;
        }



        /// <summary>
        /// Display only: currentValue and the database are left unchanged, and the update runs on
        /// the UI thread against the last computed target.
        /// </summary>
        public void UpdateTextViewOnly(double value)
        {
            mActivity.RunOnUiThread(() =>
            {
                _fruitValue.Text = NutritionHelper.GetDisplayValueToC(value);
                fruitPercentage.Text = (int)(value * 100 / (double)targetFruit) + "%";

                return;
            });
        }
        public void SetCurrentValue(double fruitValue)
        {

            double addedValue = fruitValue;
            // Added on the calling thread before the insert starts, so the in-memory total leads
            // the stored data.
            currentValue += addedValue;

            // The start and end times are equal, and a fixed user id of 0 goes with the insert.
            var start = DateTime.Now;
            var end = DateTime.Now;
            var userId = 0;

            // The insert happens on a worker task, and the UI refresh is queued only once it has
            // returned.
            Task.Factory.StartNew(() =>
            {
                MeasurementsHelper.InsertFruit(Convert.ToDecimal(addedValue), start, end, userId);

                mActivity.RunOnUiThread(() =>
                {
                    // Uses the total at the time this runs, so concurrent additions are included.
                    // The casts below assume a NutritionActivity host and update fruit progress,
                    // overall progress, then the chart.
                    _fruitValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);
                    fruitPercentage.Text = (int)(currentValue * 100 / (double)targetFruit) + "%";

                    ((NutritionActivity)mActivity).SetFruitProgressValue((float)currentValue);
                    ((NutritionActivity)mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);
                    ((NutritionActivity)mActivity).SetupDataForBarChart();
                    return;
                });
            }
            );
        }

        public void SetScrollView()
        {

            // Posting waits until layout is done, so scrolling to the right edge uses the real
            // content width.
            myScrollView.Post(new Java.Lang.Runnable(() => myScrollView.FullScroll(Android.Views.FocusSearchDirection.Right)));

        }
        private void SetDimensions()
        {
            Android.Util.DisplayMetrics metrics = Resources.DisplayMetrics;
            var hourlyLayout = root.FindViewById<RelativeLayout>(Resource.Id.nut_fragment_width_layout);
            // Widens the inner layout to the screen's pixel width; the new width applies at the
            // next layout pass.
            hourlyLayout.LayoutParameters.Width = metrics.WidthPixels;
        }
    }
}
