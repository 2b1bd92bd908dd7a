/*
 * Shows a day's grain total in ounces and its percentage of a daily target in an Android fragment
 * that is linked to a horizontal scroll view. OnAttach keeps the host activity and OnCreateView
 * inflates and caches the views. OnResume and ResetValues then call SetValues, SetScrollView and
 * the scroll view's SetVariables in sequence. SetValues sums the grain measurements for
 * MeasurementsHelper.selectingDate and takes the target either from gender and age or from stored
 * goals. SetCurrentValue adds an amount, saves it on a background task and updates the labels and
 * the host NutritionActivity on the UI thread.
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
    public class FragmentGrain : Android.App.Fragment, Fragments.ISliderUpdatable
    {
        private bool toClick = true;
        private int valueToAdd = 1;

        private bool isLeftToRight = true;
        /// <summary>
        /// Decides arrow visibility and the first IsToday value; totals come from
        /// MeasurementsHelper.selectingDate instead.
        /// </summary>
        DateTime dyOfWeek;
        public FlowerProgress progress;
        DatePickerFragment fragment;
        TextView dummyTextView,
        _grainValue,
        grainPercentage;
        MyHorizontalScrollView myScrollView;
        View root;
        float initialX, oldX;
        int first;
        /// <summary>
        /// Grain total for the selected date. SetValues replaces it and SetCurrentValue adds to it.
        /// </summary>
        double currentValue;
        string measureUnit;
        private Activity mActivity;
        int age;
        bool isMale;

        /// <summary>
        /// Shared divisor for the percentage labels, assigned only by SetValues.
        /// </summary>
        float targetGrain;

        public FragmentGrain() { }
        public static FragmentGrain NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            return new FragmentGrain { dyOfWeek = day, progress = prog, fragment = frag };
        }
        public void ResetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // The guard uses the stored progress field, not the prog argument, and skips fragments
            // whose views may not exist because they are not added.
            if (!IsAdded || progress == null)
            {
                return;
            }
            dyOfWeek = day;
            progress = prog;
            fragment = frag;
            // Same sequence as OnResume: load, scroll right, then the scroll view refresh.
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

            // Retained through configuration changes, so its fields are kept when the activity is
            // rebuilt.
            RetainInstance = true;
        }
        public override void OnResume()
        {
            base.OnResume();

            // Clears cached culture data so the ounce formatting reflects the current locale after
            // a pause.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            // Depends on OnCreateView having set the views and root, which happens before
            // OnResume.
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
            View view = inflater.Inflate(Resource.Layout.PL_FragmentGrain, container, false);

            // A year of 1 is the default DateTime value, meaning no day was passed, so today is
            // used.
            if (dyOfWeek.Year == 1)
            {
                dyOfWeek = DateTime.Now;
            }

            _grainValue = view.FindViewById<TextView>(Resource.Id.nut_fragment_progress_value);
            grainPercentage = view.FindViewById<TextView>(Resource.Id.nut_fragment_progress_percent);
            dummyTextView = view.FindViewById<TextView>(Resource.Id.nut_fragment_space_text);
            myScrollView = view.FindViewById<MyHorizontalScrollView>(Resource.Id.NutHorizontalScrollView);

            myScrollView.TextViewToChange = dummyTextView;
            myScrollView.RootFragment = this;
            // Grain and protein set IsGrain to true (ounce display); the cup fragments leave it false.
            myScrollView.IsGrain = true;
            // Initial value from dyOfWeek; SetValues later overwrites it from selectingDate.
            myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;

            root = view;

            // Runs after root is assigned, which it needs for the layout lookup.
            SetDimensions();

            return view;
        }

        public void SetValues()
        {

            // Loads grain entries for the shared selected date rather than dyOfWeek.
            var measurments = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Grains);

            // Sum of all values, 0 when there are none, narrowed through float before it is
            // stored.
            currentValue = (float)(from m in measurments select m.Value).Sum();
            _grainValue.Text = NutritionHelper.GetDisplayValueToOz(currentValue);
            // Fetches the user once and reads both age and gender from that one object.
            var user = DatabaseHelper.GetCurrentUser();
            age = user.Age;

            isMale = (user.Gender == (int)DBEnums.Gender.Male) ? true : false;
            var goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionGrain);
            // The default target uses gender and age; stored goals supply MondayValue for every
            // day.
            if (!GlobalBundle.IsNutritionGoalsSet)
            {
                targetGrain = GalriVel.CommonBusiness.GrainsTarget(isMale, age);
            }
            else
            {
                targetGrain = goal.MondayValue;
            }
            // The int cast truncates: 4.5 oz against 6 gives 450 / 6 = 75%, and 5.9 against 6
            // gives 98.33, shown as 98%.
            grainPercentage.Text = (int)(currentValue * 100 / (double)targetGrain) + "%";


            // The arrow is visible only when dyOfWeek is today, and it is looked up through root
            // each time.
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

            // Recomputed against selectingDate, which may differ from the dyOfWeek value used at
            // view creation.
            myScrollView.IsToday = DateTime.Now.Date == MeasurementsHelper.selectingDate.Date;
        }


        public void SetCurrentValue(double grainValue)
        {

            double addedValue = grainValue;
            // The total changes immediately on the caller's thread, ahead of the stored insert.
            currentValue += addedValue;

            // Equal start and end times mark a single instant; the user id passed is 0.
            var start = DateTime.Now;
            var end = DateTime.Now;
            var userId = 0;

            // Persistence happens on a worker task, and the UI thread is reached only after the
            // insert returns.
            Task.Factory.StartNew(() =>
            {
                MeasurementsHelper.InsertGrain(Convert.ToDecimal(addedValue), start, end, userId);

                mActivity.RunOnUiThread(() =>
                {
                    // Shows the total as it is when this runs. The casts below need a
                    // NutritionActivity host and refresh grain progress, overall progress for the
                    // date, then the bar chart.
                    _grainValue.Text = NutritionHelper.GetDisplayValueToOz(currentValue);
                    grainPercentage.Text = (int)(currentValue * 100 / (double)targetGrain) + "%";

                    ((NutritionActivity)mActivity).SetGrainProgressValue((float)currentValue);
                    ((NutritionActivity)mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);
                    ((NutritionActivity)mActivity).SetupDataForBarChart();
                    return;
                }
                );
            }
            );
        }

        /// <summary>
        /// Shows a value in ounces with its percentage without storing it or changing currentValue,
        /// using the target from the last SetValues.
        /// </summary>
        public void UpdateTextViewOnly(double value)
        {
            mActivity.RunOnUiThread(() =>
            {
                _grainValue.Text = NutritionHelper.GetDisplayValueToOz(value);
                grainPercentage.Text = (int)(value * 100 / (double)targetGrain) + "%";

                return;
            });
        }

        //set the scroll view to the right side
        public void SetScrollView()
        {
            // Posting defers the scroll until after layout, when the full content width is known.
            myScrollView.Post(new Java.Lang.Runnable(() => myScrollView.FullScroll(Android.Views.FocusSearchDirection.Right)));
        }

        private void SetDimensions()
        {
            Android.Util.DisplayMetrics metrics = Resources.DisplayMetrics;
            var hourlyLayout = root.FindViewById<RelativeLayout>(Resource.Id.nut_fragment_width_layout);
            // Makes the inner layout as wide as the screen in pixels, applied at the next layout
            // pass.
            hourlyLayout.LayoutParameters.Width = metrics.WidthPixels;
        }
    }
}
