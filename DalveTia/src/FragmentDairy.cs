/*
 * Shows a day's dairy total and its percentage of a daily target in an Android fragment, together
 * with a horizontal scroll view that holds a reference back to this fragment. OnAttach stores the
 * host activity and OnCreateView inflates the layout and caches the views. OnResume and
 * resetValues then call SetValues, SetScrollView and the scroll view's SetVariables, in that
 * order. SetValues loads the summed dairy measurements for MeasurementsHelper.selectingDate and
 * picks the target that the label methods reuse. SetCurrentValue adds an amount to the running
 * total, stores it on a background task, and then updates the labels and the host
 * NutritionActivity on the UI thread.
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
    public class FragmentDairy : Android.App.Fragment, Fragments.ISliderUpdatable
    {
        private bool toClick = true;
        private int valueToAdd = 1;

        private bool isLeftToRight = true;
        /// <summary>
        /// The day this fragment stands for. It only decides whether the arrow is visible and sets
        /// the first IsToday value; the totals come from MeasurementsHelper.selectingDate.
        /// </summary>
        DateTime dyOfWeek;
        public FlowerProgress progress;
        DatePickerFragment fragment;
        TextView dummyTextView,
        _dairyValue,
        dairyPercentage;
        MyHorizontalScrollView myScrollView;
        View root;
        float initialX, oldX;
        int first;
        /// <summary>
        /// Running dairy total for the selected date. SetValues replaces it with the database sum
        /// and SetCurrentValue adds to it.
        /// </summary>
        double currentValue;
        string measureUnit;
        private Activity mActivity;
        int age;
        bool isMale;
        /// <summary>
        /// Divisor for every percentage label. It is set only in SetValues, so SetValues has to run
        /// before the label methods.
        /// </summary>
        float targetDairy;
        ImageView dairyIcon;

        public FragmentDairy() { }
        public static FragmentDairy NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // The public constructor takes no arguments, so the day, progress and picker are
            // filled in through an object initializer.
            return new FragmentDairy { dyOfWeek = day, progress = prog, fragment = frag };
        }
        public void resetValues (DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // The check reads the existing progress field, not the prog argument. A fragment that
            // never got a FlowerProgress ignores the call even when prog is passed. Fragments not
            // yet added are skipped too, because their views may not exist.
            if (!IsAdded || progress == null)
            {
                return;
            }
            dyOfWeek = day;
            progress = prog;
            fragment = frag;
            // Same order as OnResume: load values, scroll to the right end, then let the scroll
            // view recompute its state.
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

            // Keeps this instance across configuration changes such as rotation, so fields like
            // dyOfWeek and progress are kept when the activity is re-created.
            RetainInstance = true;
        }
        public override void OnResume()
        {
            base.OnResume();

            // Drops cached culture data so the number formatting in the labels follows a locale
            // change made while paused.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            // Relies on OnCreateView having cached the views and root, because SetValues and
            // SetScrollView dereference them.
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
            View view = inflater.Inflate(Resource.Layout.PL_FragmentDairy, container, false);

            // Year 1 is the default DateTime, meaning no day was given, for example when the
            // parameterless constructor was used, so today is taken.
            if (dyOfWeek.Year == 1)
            {
                dyOfWeek = DateTime.Now;
            }

            _dairyValue = view.FindViewById<TextView>(Resource.Id.nut_fragment_progress_value);
            dairyPercentage = view.FindViewById<TextView>(Resource.Id.nut_fragment_progress_percent);
            dummyTextView = view.FindViewById<TextView>(Resource.Id.nut_fragment_space_text);
            myScrollView = view.FindViewById<MyHorizontalScrollView>(Resource.Id.NutHorizontalScrollView);

            myScrollView.TextViewToChange = dummyTextView;
            myScrollView.RootFragment = this;

            // False, as in the fruit fragment, so the scroll view works with the same cup values
            // that GetDisplayValueToC shows here.
            myScrollView.IsGrain = false;

            myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;

            dairyIcon = view.FindViewById<ImageView>(Resource.Id.nut_fragment_imgview_icon);
            // Tints the icon with the app's nutrition colour resource.
            dairyIcon.SetColorFilter(Resources.GetColor(Resource.Color.PivotalNutrition));

            root = view;

            // Must come after root is assigned, because SetDimensions finds its layout through
            // root.
            SetDimensions();

            return view;
        }

        public void SetValues()
        {
            // Queries by the shared selectingDate, not dyOfWeek, so the total follows whatever
            // date is currently selected.
            var measurments = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Dairy);

            // Sums every record's Value, and an empty result gives 0. The float cast rounds the
            // sum to single precision before it is stored in the double.
            currentValue = (float)(from m in measurments select m.Value).Sum();
            _dairyValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);

            age = DatabaseHelper.GetCurrentUser().Age;
            var goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionDairy);
            // Without user-set nutrition goals, the target depends on age alone. Otherwise the
            // stored goal's MondayValue is used whatever the day.
            if (!GlobalBundle.IsNutritionGoalsSet)
            {
                targetDairy = GalriVel.CommonBusiness.DairyTarget(age);
            }
            else
            {
                targetDairy = goal.MondayValue;
            }

            // The int cast truncates. For example, 1.5 against a target of 3 gives 50%, and 2.9
            // against 3 gives 96.67, shown as 96%.
            dairyPercentage.Text = (int)(currentValue * 100 / (double)targetDairy) + "%";


            // The arrow is shown only when dyOfWeek is today. It is looked up through root on each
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

            // Recomputed from selectingDate, which can differ from the dyOfWeek value used in
            // OnCreateView.
            myScrollView.IsToday = DateTime.Now.Date == MeasurementsHelper.selectingDate.Date;

        }

        /// <summary>
        /// Formats a value for display without adding it to currentValue or storing it. The work is
        /// posted to the UI thread, and it uses the target from the last SetValues.
        /// </summary>
        public void UpdateTextViewOnly(double value)
        {
            mActivity.RunOnUiThread(() =>
            {
                _dairyValue.Text = NutritionHelper.GetDisplayValueToC(value);
                dairyPercentage.Text = (int)(value * 100 / (double)targetDairy) + "%";

                return;
            });
        }
        public void SetCurrentValue(double value)
        {

            double addedValue = value;
            // The total rises at once on the calling thread, before the insert, so later reads of
            // currentValue already include the amount.
            currentValue += addedValue;

            // Both timestamps are taken now, so the stored entry covers one instant; user id 0 is
            // passed along with them.
            var start = DateTime.Now;
            var end = DateTime.Now;
            var userId = 0;

            // The insert runs off the UI thread, and the labels and host update only after it
            // returns.
            Task.Factory.StartNew(() =>
            {
                MeasurementsHelper.InsertDairy(Convert.ToDecimal(addedValue), start, end, userId);

                mActivity.RunOnUiThread(() =>
                {
                    // Reads currentValue when this runs, so it includes any additions made in the
                    // meantime. The casts below require the host to be a NutritionActivity and
                    // refresh dairy progress, then overall progress for the selected date, then
                    // the bar chart.
                    _dairyValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);
                    dairyPercentage.Text = (int)(currentValue * 100 / (double)targetDairy) + "%";

                    ((NutritionActivity)mActivity).SetDairyProgressValue((float)currentValue);
                    ((NutritionActivity)mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);
                    ((NutritionActivity)mActivity).SetupDataForBarChart();
                    return;
                });
            }
            );
        }
        public void SetScrollView()
        {

            // Posted so the scroll happens after the view is laid out, when its scroll range is
            // known.
            myScrollView.Post(new Java.Lang.Runnable(() => myScrollView.FullScroll(Android.Views.FocusSearchDirection.Right)));

        }
        private void SetDimensions()
        {
            Android.Util.DisplayMetrics metrics = Resources.DisplayMetrics;
            var hourlyLayout = root.FindViewById<RelativeLayout>(Resource.Id.nut_fragment_width_layout);
            // Sets the inner layout to the full screen width in pixels; the change takes effect at
            // the next layout pass.
            hourlyLayout.LayoutParameters.Width = metrics.WidthPixels;
        }
    }
}
