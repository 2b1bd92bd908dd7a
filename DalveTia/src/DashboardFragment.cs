/*
 * Runs the dashboard screen: a scrolling page with a week date pager, a flower area and horizontal
 * hydration and weight rows, plus sync and drawer buttons. OnActivityCreated wires the views and
 * listeners and stores an initial weight the first time one can be found. OnResume moves the pager
 * to a page taken from GlobalBundle and refreshes the "since last sync" weight change. Scrolling
 * the page pulses the hydration and weight rows once each time they enter view, and showing the
 * fragment again scrolls both rows to their right end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using GalriVel;
using DalveTia.Views;
using Android.Views.InputMethods;

namespace DalveTia
{
    /// <summary>
    /// Acts as its own touch, page-scroll and pager listener, so the handlers below read the
    /// fragment's fields directly.
    /// </summary>
    public class DashboardFragment : Fragment, View.IOnTouchListener, CustomScrollView.ScrollViewListener, ViewPager.IOnPageChangeListener
    {
        private static int MIN_DISTANCE = 400;

        /// <summary>
        /// Largest vertical drift, in pixels, that OnTouch still accepts as part of a horizontal
        /// swipe.
        /// </summary>
        private static int MIN_Y_DISTANCE = 300;

        /// <summary>
        /// The Down position is kept here so the matching Up event can measure how far the finger
        /// moved.
        /// </summary>
        private float downX, downY, upX, upY;

        public ViewPager _viewPager;
        public Button syncDeviceBtn;
        public ImageView icDrawer;
        public DatePickerAdapter dpAdapter;
        /// <summary>
        /// Set on the first sync tap, after which further taps return at once while it stays true.
        /// </summary>
        public bool isSyncing;

        /// <summary>
        /// Armed while the hydration row is outside the pulse zone and cleared after a pulse, so
        /// the row pulses once per entry rather than on every scroll step.
        /// </summary>
        bool canPulseHydration = true;
        /// <summary>
        /// Shared buffer that GetLocationOnScreen fills with the screen X and Y, reused for both
        /// rows on every scroll event.
        /// </summary>
        int[] location = new int[2];

        public CustomScrollView scrollView1;

        FrameLayout dashboardFlowerFrame;

        public View rootView;

        TextView sinceLastSync;

        public Context parent;
        bool canPulseWeight = true;

        /// <summary>
        /// Lower edge of the pulse zone in screen pixels, recomputed on each scroll from the
        /// hydration row.
        /// </summary>
        int yTop;

        public DashboardFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Retained so the fragment instance and its fields survive configuration changes
            // instead of being rebuilt.
            RetainInstance = true;
        }

        public static DashboardFragment NewInstance(Context context)
        {
            // OnActivityCreated replaces a null or Activity context with the current hosting
            // activity, so a destroyed activity is never kept.
            return new DashboardFragment{parent = context};
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            rootView = inflater.Inflate(Resource.Layout.CustomScrollView, container, false);
            return rootView;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Covers instances created by the framework through the empty constructor, where
            // NewInstance never set parent, and retained instances whose activity was recreated.
            if (parent == null || parent is Android.App.Activity)
            {
                parent = Activity;
            }

            scrollView1 = (CustomScrollView)View.FindViewById(Resource.Id.scrollView1);
            dashboardFlowerFrame = View.FindViewById<FrameLayout>(Resource.Id.dashboard_flower_frame);

            scrollView1.setOnScrollViewListener(this);

            _viewPager = rootView.FindViewById<ViewPager>(Resource.Id.pager);
            dpAdapter = new DatePickerAdapter(Activity.FragmentManager, parent);
            _viewPager.Adapter = dpAdapter;
            _viewPager.SetOnPageChangeListener(this);

            syncDeviceBtn = (Button)View.FindViewById(Resource.Id.syncDeviceBtn);
            syncDeviceBtn.Click += SyncDeviceButtonOnClickEvent;

            icDrawer = (ImageView)View.FindViewById(Resource.Id.icDrawer);
            icDrawer.Click += DrawerButtonOnClickEvent;

            // The initial weight is worked out only while none has been stored.
            if (UserDefaultsHelper.GetInitialWeight() == null || UserDefaultsHelper.GetInitialWeight() == string.Empty)
            {
                DateTime registrationDate;

                // The registration date is read in the server format first and converted to local
                // time, so the weight lookup uses the user's own day.
                if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out registrationDate))
                {
                    registrationDate = registrationDate.ToLocalTime();
                }
                else
                {
                    // When the server format does not match, the project's own date parser is used
                    // as a fallback.
                    registrationDate = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
                    registrationDate = registrationDate.ToLocalTime();
                }

                DbMeasurement measurement = DatabaseHelper.GetLastWeightForDate(registrationDate);
                // A missing measurement gives 0, which is converted but not stored by the check
                // below.
                float measurementValue = measurement != null ? (float)measurement.Value : 0f;
                string initialWeight = MeasurementsHelper.GetImperialWeightNumber(measurementValue).ToString();

                // The weight is stored only when a measurement exists, so a user without one stays
                // without an initial weight and the lookup runs again next time.
                if (DatabaseHelper.GetLastWeightForDate(registrationDate) != null)
                {
                    UserDefaultsHelper.SetInitialWeight(initialWeight);
                }
            }
        }

        // Set "since last sync" data
        private void SetSinceLastSync()
        {
            //gets weight measurements for last date (2 of them)
            sinceLastSync = rootView.FindViewById<TextView>(Resource.Id.dashboard_since_last_sync_tv);
            // The helper is expected to return the weights for the current date; fewer than two
            // leave nothing to compare.
            List<DbMeasurement> dbMeasurements = DatabaseHelper.GetLastWeightOnDateTimeForSinceLastSync(DateTime.Now);

            if (dbMeasurements.Count < 2)
            {
                sinceLastSync.Text = "0";
            }
            else
            {
                // First entry minus second, in the order the helper returns them; for example 70.4
                // and 71.0 give -0.6.
                var differenceWeight = dbMeasurements[0].Value - dbMeasurements[1].Value;

                float value = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? MeasurementsHelper.GetImperialWeightNumber((float)differenceWeight) : (float)differenceWeight;

                // Positive values get a leading plus: 0.5 shows "+0.5", -0.6 shows "-0.6" and
                // exactly 0 shows "0.0", unlike the plain "0" used when there are too few
                // readings.
                sinceLastSync.Text = String.Format(value > 0 ? "+" + "{0:0.0}" : "{0:0.0}", value);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // A negative stored position jumps to the last page, numberOfWeeks - 1. A positive one
            // is used only after a date was clicked, and 0 leaves the pager where it is.
            if (GlobalBundle.datePickerCurrentPosition < 0)
            {
                _viewPager.SetCurrentItem(dpAdapter.numberOfWeeks - 1, true);
            }
            else if (GlobalBundle.datePickerCurrentPosition > 0 && GlobalBundle.isDateClicked && _viewPager != null)
            {
                _viewPager.SetCurrentItem(GlobalBundle.datePickerCurrentPosition, true);
            }

            // Set "since last sync" data
            SetSinceLastSync();
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (!hidden)
            {
                // Each row is searched for inside its own container frame, and either row may be
                // absent from the layout.
                var containerView = rootView.FindViewById(Resource.Id.dashboard_hydration_fl);
                MyHorizontalScrollView hydrationScrollView = containerView.FindViewById<MyHorizontalScrollView>(Resource.Id.hydrationHsv);

                var containerViewForWeight = rootView.FindViewById(Resource.Id.dashboard_weight_fl);
                MyHorizontalScrollView weightScrollView = containerViewForWeight.FindViewById<MyHorizontalScrollView>(Resource.Id.weighInHsv);

                if (hydrationScrollView != null)
                {
                    // Post queues the scroll on the row's UI thread, so it runs after pending
                    // layout and the row's full width is known.
                    hydrationScrollView.Post(new Java.Lang.Runnable(() =>
                    { 
                        hydrationScrollView.FullScroll(FocusSearchDirection.Right);
                    }));
                }



                if (weightScrollView != null)
                {
                    weightScrollView.Post(new Java.Lang.Runnable(() =>
                    {
                        weightScrollView.FullScroll(FocusSearchDirection.Right);
                    }));
                }
            }


        }

        private void DrawerButtonOnClickEvent(System.Object sender, System.EventArgs e)
        {
            if (Activity.GetType() == typeof(MainScreenActivity))
            {
                ((MainScreenActivity)Activity).OpenDrawer();
            }
        }

        private void SyncDeviceButtonOnClickEvent(System.Object sender, System.EventArgs e)
        {
           
            if (isSyncing)
            {
                return;
            }

            isSyncing = true;

            if (Activity.GetType() == typeof(MainScreenActivity))
            {
            }
        }

        /// <summary>
        /// Only Down and Up are handled; every other action falls through and returns false.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    {
                        downX = e.GetX();
                        downY = e.GetY();

                    }
                    break;
                case MotionEventActions.Up:
                    {
                        upX = e.GetX();
                        upY = e.GetY();

                        // Positive deltaX means the finger moved left and positive deltaY means it
                        // moved up.
                        float deltaX = downX - upX;
                        float deltaY = downY - upY;

                        // swipe horizontal?
                        if ((Math.Abs(deltaX) > v.Width / 8) && (deltaX > 0) && (Math.Abs(deltaY) < MIN_Y_DISTANCE) && upY + scrollView1.ScrollY >= dashboardFlowerFrame.Top && upY + scrollView1.ScrollY <= dashboardFlowerFrame.Bottom)
                        {
                            // Returning true consumes the Up event of a qualifying swipe.
                            return true;
                        }


                        break;
                    }
            }

            // Any other touch returns false, so the view still handles it normally.
            return false;

        }


        /// <summary>
        /// The rows are looked up again on every scroll event instead of being cached.
        /// </summary>
        public void OnScrollChanged(CustomScrollView scrollView, int l, int t, int oldl, int oldt)
        {
            var containerView = rootView.FindViewById(Resource.Id.dashboard_hydration_fl);
            MyHorizontalScrollView hydrationScrollView = containerView.FindViewById<MyHorizontalScrollView>(Resource.Id.hydrationHsv);

            var containerViewForWeight = rootView.FindViewById(Resource.Id.dashboard_weight_fl);
            MyHorizontalScrollView weightScrollView = containerViewForWeight.FindViewById<MyHorizontalScrollView>(Resource.Id.weighInHsv);

            if (hydrationScrollView != null)
            {
                // The zone ends half a row below the scroll view's height; with a 1000 px scroll
                // view and a 200 px row, yTop is 1100.
                yTop = scrollView.Height + hydrationScrollView.LayoutParameters.Height / 2;

                hydrationScrollView.GetLocationOnScreen(location);

                // The row counts as in view when its top edge on screen lies between 1 and yTop;
                // with yTop at 1100 a row at y=900 qualifies, while a row scrolled above the top
                // of the screen (y ≤ 0) does not.
                if (location[1] > 0 && location[1] <= yTop)
                {
                    if (canPulseHydration)
                    {

                        // The pulse runs only when the row reports it shows today; otherwise the
                        // flag stays armed and is tested again on the next scroll.
                        if (hydrationScrollView.GetIsToday())
                        {
                            Animation aniPulse = AnimationUtils.LoadAnimation(parent, Resource.Animation.pulse);
                            hydrationScrollView.StartAnimation(aniPulse);

                            canPulseHydration = false;
                        }
                    }
                    
                }
                else
                {
                    // Leaving the zone re-arms the pulse for the next time the row scrolls into
                    // view.
                    canPulseHydration = true;
                }
            }

            if (weightScrollView != null)
            {
                // The weight row uses the yTop computed above from the hydration row.
                weightScrollView.GetLocationOnScreen(location);

                if (location[1] > 0 && location[1] <= yTop)
                {
                    if (canPulseWeight)
                    {

                        if (weightScrollView.GetIsToday())
                        {
                            Animation aniPulse = AnimationUtils.LoadAnimation(parent, Resource.Animation.pulse);
                            weightScrollView.StartAnimation(aniPulse);

                            canPulseWeight = false;
                        }
                    }

                }
                else
                {
                    canPulseWeight = true;
                }
            }
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

    }
}
