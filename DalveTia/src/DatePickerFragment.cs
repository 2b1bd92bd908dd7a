/*
 * Shows a pager of weeks, each page holding seven day buttons, and loads the chosen day's
 * dashboard data into child fragments. DatePickerAdapter works out the weeks from the user's
 * registration date and builds and caches one DatePickerFragment per page. Tapping a day writes
 * that date into the host activity, which is either the main screen or the nutrition screen. The
 * tap also sets the shared MeasurementsHelper.selectingDate and asks the adapter to repaint the
 * highlight on every page. On the main screen, a delayed RenderDashboardFragments call then reads
 * goal values and daily progress from the database on a background task, and creates or resets the
 * child fragments on the UI thread.
 */
using GalriVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalveTia.Fragments;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Xamarin;

namespace DalveTia
{

    /// <summary>
    /// One pager page covering a single week. It keeps a date-to-button map for its seven days, the
    /// dashboard child fragments it last rendered, and the cancellation state that lets a newer
    /// render drop the result of an older one.
    /// </summary>
    public class DatePickerFragment : Fragment
	{
		/// <summary>
		/// Replaced with a new source on every RenderDashboardFragments call, so a caller holding
		/// an earlier source or token cannot cancel the current render.
		/// </summary>
		public CancellationTokenSource tokenSource = new CancellationTokenSource ();
		public CancellationToken token;
		/// <summary>
		/// The most recent render task. Its status decides whether the previous token source is
		/// cancelled before a new render starts.
		/// </summary>
		Task t;

        DatePickerWeek week;
        ListFragmentHydration hydrationListFragment;
        ListFragmentSteps stepsListFragment;
        ListFragmentWght weighttListFragment;
        FragmentWeightScale fragmentWeightScale;
        ListFragmentCalories caloriesListFragment;
        ListFragmentActivity activityListFragment;
        ListFragmentSleep sleepListFragment;
        DashboardFlower flowerFragment;
        private ListFragmentLifeTracker lifeTrackerListFragment;
        Android.OS.Handler mHandler;
        /// <summary>
        /// Rebuilt in OnActivityCreated. Dictionary.Add throws on a duplicate key, so week.days
        /// must hold seven distinct dates.
        /// </summary>
        Dictionary<DateTime, Android.Widget.Button> daysAndButtons;

        /// <summary>
        /// Set by the adapter when today is before the registration date. It makes
        /// OnActivityCreated render at once instead of waiting for a day click.
        /// </summary>
        public bool forceRender = false;
        /// <summary>
        /// The host activity, later cast to MainScreenActivity or NutritionActivity.
        /// AddEventsAndDates falls back to Activity when it is null.
        /// </summary>
        Context parent;
        DbDailyProgress dbProgress;
        /// <summary>
        /// The date last chosen or rendered. getFragmentDay returns it, OnResume reloads it, and
        /// the background sync reads it.
        /// </summary>
        DateTime dyOfWeek;
        /// <summary>
        /// Held in local time. Days before it are disabled, just like days after today.
        /// </summary>
        DateTime registrationDate;

        /// <summary>
        /// The button this page last clicked. SetClickedState clears it once the host's selected
        /// date has moved elsewhere, and after that refreshClickDay does nothing on this page.
        /// </summary>
        Android.Widget.Button clickedDay;
        static Android.Widget.Button selectingButton = null;

        List<Task> tasks = new List<Task>();

        private const bool IS_SKIP_RELOAD = false;

		private Android.Widget.ProgressBar spinnerImgSyncing;

		/// <summary>
		/// The object initializer sets parent and week before InitData runs. InitData reads
		/// GlobalBundle.localUser.RegistrationDate, so a null user throws here.
		/// </summary>
		public static DatePickerFragment NewInstance (DatePickerWeek dpWeek, Context context)
		{
			var datePickerFragment = new DatePickerFragment { parent = context, week = dpWeek };
			datePickerFragment.token = datePickerFragment.tokenSource.Token;
            datePickerFragment.InitData();
            return datePickerFragment;
		}

        /// <summary>
        /// Tries the server's exact format first and falls back to
        /// Converter.parseDateTimeFromString. With DateTimeStyles.None the parsed kind is normally
        /// Unspecified, and ToLocalTime treats that as UTC. For example, 23:30 read in a zone two
        /// hours ahead becomes 01:30 on the next day, which moves the first enabled button by one
        /// day.
        /// </summary>
        public void InitData()
        {
            if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER,
                          System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out registrationDate))
            {
                registrationDate = registrationDate.ToLocalTime();
            }
            else
            {
                registrationDate = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
                registrationDate = registrationDate.ToLocalTime();
            } 
        }

		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment manager attaches the returned view to the
			// container itself.
			return inflater.Inflate (Resource.Layout.PickerWeekView, container, false);
		}



		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
            // A fresh map for each created view, so a recreated view does not hit duplicate keys
            // left over from the previous one.
            daysAndButtons = new Dictionary<DateTime, Android.Widget.Button> ();
			
            // A fragment recreated without NewInstance has no week, so it falls back to the
            // current week.
            if (week == null) {
                week = new DatePickerWeek (DatePickerWeek.StartOfWeek (DateTime.Now));
            }
                
            // The seven button ids map to week.days[0] to [6] by position. DatePickerDayClick
            // relies on this same mapping through its switch on button id.
            daysAndButtons.Add(week.days[0], (Android.Widget.Button)View.FindViewById(Resource.Id.dayWeek1));
            daysAndButtons.Add(week.days[1], (Android.Widget.Button)View.FindViewById(Resource.Id.dayWeek2));
            daysAndButtons.Add(week.days[2], (Android.Widget.Button)View.FindViewById(Resource.Id.dayWeek3));
            daysAndButtons.Add(week.days[3], (Android.Widget.Button)View.FindViewById(Resource.Id.dayWeek4));
            daysAndButtons.Add(week.days[4], (Android.Widget.Button)View.FindViewById(Resource.Id.dayWeek5));
            daysAndButtons.Add(week.days[5], (Android.Widget.Button)View.FindViewById(Resource.Id.dayWeek6));
            daysAndButtons.Add(week.days[6], (Android.Widget.Button)View.FindViewById(Resource.Id.dayWeek7));

			// Must run after the map is filled. It can call PerformClick, which runs
			// DatePickerDayClick synchronously, and that handler uses the buttons and the week.
			AddEventsAndDates ();

            if (forceRender) {
                
				// Renders the shared selecting date rather than a date from this page's week.
				RenderDashboardFragments (MeasurementsHelper.selectingDate);
            }

			// Looked up on the host activity's window, not on this fragment's view. Because this
			// line comes after AddEventsAndDates, a day clicked programmatically there sees this
			// field as it was before the lookup.
			spinnerImgSyncing = Activity.FindViewById<Android.Widget.ProgressBar>(Resource.Id.spinnerImageView);
		}

		public override void OnResume ()
		{
			base.OnResume ();


			// Drops cached culture and time-zone data, so dates and day names follow any locale or
			// zone change made while the screen was paused.
			System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            // Runs only after a render has created the hydration fragment and some other code has
            // set the shared refresh flag. It reloads progress for dyOfWeek synchronously on the
            // UI thread.
            if (hydrationListFragment != null && GlobalBundle.shouldBeRefreshed)
            {
                DbGoalValues values = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
                dbProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, values, null);

                // Only the flower, hydration and weight list receive the new progress here. The
                // other child fragments keep the values from their last render.
                progress = new FlowerProgress(dbProgress);
                RenderJustFlower(dyOfWeek);
                hydrationListFragment.SetFlowerProgress(progress);

                if (weighttListFragment != null)
                    weighttListFragment.progress = progress;

                // Cleared so that later resumes skip the reload until the flag is set again.
                GlobalBundle.shouldBeRefreshed = false;
            }
		}

		public override void OnStop ()
		{
			base.OnStop ();

			selectingButton = null;
		}

        /// <summary>
        /// Set when a render was requested while the fragment was not added. OnAttach then replays
        /// the render with the shared selecting date, not the date originally requested.
        /// </summary>
        bool isDeferRender = false;
        FlowerProgress progress;
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            if (isDeferRender)
            {
                RenderDashboardFragments(MeasurementsHelper.selectingDate);
            }
        }
        /// <summary>
        /// Labels the buttons, wires their clicks, and picks or disables days. Each call adds
        /// another Click handler, so calling it twice on the same buttons would make one tap run
        /// DatePickerDayClick twice. If there is no activity it returns early, which leaves every
        /// button unlabelled and without a handler.
        /// </summary>
        void AddEventsAndDates()
        {
            if(Activity == null)
                return;
			
            foreach (KeyValuePair<DateTime, Android.Widget.Button> entry in daysAndButtons)
            {
                // do something with entry.Value or entry.Key
                Android.Widget.Button dayAndButton = entry.Value;
                DateTime day = entry.Key;
                // The label is only the day-of-month number.
                dayAndButton.Text = day.Day.ToString ();

                dayAndButton.Click += DatePickerDayClick;

                // When the framework recreates the fragment without NewInstance, parent is unset.
                // It is taken from Activity here, and the registration date is parsed again.
                if(parent == null)
                {
                    parent = Activity;
                    InitData();
                }

                // The exact-type checks mean a subclass of either activity matches neither branch.
                // The catch swallows a failed cast when parent is of a different type than
                // Activity.
                try {
                    if (Activity.GetType () == typeof(MainScreenActivity)) {
                        // The day equal to the host's selected date is clicked programmatically,
                        // which selects it and starts its render. Only the other days are checked
                        // against the range. For example, if a week starts two days before
                        // registration and ends two days after today, its first two and last two
                        // buttons are disabled.
                        if (DateTime.Compare (day.Date, ((MainScreenActivity)parent).selectedDate.Date) == 0) {
                            //  if we're on the main screen, select today's date
                            dayAndButton.PerformClick ();
                        } else if (day.Date > DateTime.Now.Date || day.Date < registrationDate.Date) {
                            dayAndButton.Enabled = false;
                            dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey));
                        }
                    } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                        //  this will handle the case that we are on the nutrition screen
                        if (DateTime.Compare (day.Date, ((Activities.NutritionActivity)parent).SelectedDate.Date) == 0) {
                            dayAndButton.PerformClick ();
                        } else if (day.Date > DateTime.Now.Date || day.Date < registrationDate.Date) {
                            dayAndButton.Enabled = false;
                            dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey));
                        }
                    }
                } catch(InvalidCastException)
                {
                }
            }
        }
      

        /// <summary>
        /// Turns the tapped button into a date by its id. It stores that date in the host and in
        /// dyOfWeek, then runs the refresh path for whichever host is showing.
        /// </summary>
        void DatePickerDayClick (object sender, EventArgs e)
        {
            clickedDay = (Android.Widget.Button)sender;
            
            GoogleAnalyticsHelper.SendUXClickEvent (Activity, "DashboardDatePickerDayClick");
            
            // Stays as the current time if the id matches no case. In that case neither dyOfWeek
            // nor the host's date is changed.
            DateTime weekDaySelected = DateTime.Now;

            // Each case uses the index given by the id's number minus one. For example, dayWeek3
            // maps to week.days[2].
            switch (clickedDay.Id)
            {
            case Resource.Id.dayWeek1:            
                weekDaySelected = week.days [0];
                    if (Activity.GetType () == typeof(MainScreenActivity)) {
                        ((MainScreenActivity)parent).selectedDate = week.days [0];
                    } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                        ((Activities.NutritionActivity)parent).SelectedDate = week.days [0];
                    }
                dyOfWeek = week.days [0];
                break;
            case Resource.Id.dayWeek2:           
                weekDaySelected = week.days [1];
                    if (Activity.GetType () == typeof(MainScreenActivity)) {
                        ((MainScreenActivity)parent).selectedDate = week.days [1];
                    } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                        ((Activities.NutritionActivity)parent).SelectedDate = week.days [1];
                    }
                dyOfWeek = week.days [1];
                break;
            case Resource.Id.dayWeek3:            
                weekDaySelected = week.days [2];
                    if (Activity.GetType () == typeof(MainScreenActivity)) {
                        ((MainScreenActivity)parent).selectedDate = week.days [2];
                    } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                        ((Activities.NutritionActivity)parent).SelectedDate = week.days [2];
                    }

                dyOfWeek = week.days [2];
                break;
            case Resource.Id.dayWeek4:            
                weekDaySelected = week.days [3];
                    if (Activity.GetType () == typeof(MainScreenActivity)) {
                        ((MainScreenActivity)parent).selectedDate = week.days [3];
                    } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                        ((Activities.NutritionActivity)parent).SelectedDate = week.days [3];
                    }

                dyOfWeek = week.days [3];
                break;
            case Resource.Id.dayWeek5:           
                weekDaySelected = week.days [4];
                    if (Activity.GetType () == typeof(MainScreenActivity)) {
                        ((MainScreenActivity)parent).selectedDate = week.days [4];
                    } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                        ((Activities.NutritionActivity)parent).SelectedDate = week.days [4];
                    }

                dyOfWeek = week.days [4];
                break;
            case Resource.Id.dayWeek6:            
                weekDaySelected = week.days [5];
                    if (Activity.GetType () == typeof(MainScreenActivity)) {
                        ((MainScreenActivity)parent).selectedDate = week.days [5];
                    } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                        ((Activities.NutritionActivity)parent).SelectedDate = week.days [5];
                    }

                dyOfWeek = week.days [5];
                break;
            case Resource.Id.dayWeek7:            
                weekDaySelected = week.days [6];
                    if (Activity.GetType () == typeof(MainScreenActivity)) {
                        ((MainScreenActivity)parent).selectedDate = week.days [6];
                    } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                        ((Activities.NutritionActivity)parent).SelectedDate = week.days [6];
                    }

                dyOfWeek = week.days [6];
                break;
            }
            HelperMethods.ShowIndicatorSyncing (spinnerImgSyncing);
            // A shared static value. The OnAttach replay and forceRender also read it.
            MeasurementsHelper.selectingDate = weekDaySelected;
            if (Activity.GetType () == typeof(MainScreenActivity)) {
                // The adapter is created lazily. Its refreshClickDay repaints every added week
                // page, so the highlight ends up only on this click's button.
                if (((MainScreenActivity)parent).dashboardFragment.dpAdapter == null) {
                    ((MainScreenActivity)parent).dashboardFragment.dpAdapter = new DatePickerAdapter (Activity.FragmentManager, parent);
                }

                ((MainScreenActivity)parent).dashboardFragment.dpAdapter.refreshClickDay ();
                // Handler() with no arguments binds to the current thread's looper, which is the
                // UI thread in a click handler. The render therefore runs at least 100 ms later,
                // after this handler returns. The lambda captures weekDaySelected, so a later
                // click cannot change this render's date.
                mHandler = new Handler ();
                mHandler.PostDelayed (() => {
                        RenderDashboardFragments (weekDaySelected);
                }, 100);
                // Records for other code that a date was clicked and which pager page was showing.
                GlobalBundle.isDateClicked = true;
                if (((MainScreenActivity)parent).dashboardFragment._viewPager != null)
                    GlobalBundle.datePickerCurrentPosition = ((MainScreenActivity)parent).dashboardFragment._viewPager.CurrentItem;

                // A fire-and-forget sync. The lambda reads the dyOfWeek field when it runs, not
                // when the click happened, and any failure is only written to the console.
                if (UserDefaultsHelper.enableLoadBackground) {
                    Task.Factory.StartNew (() => {
                        try {

                            //  we need to ger remote data every time to make sure we have bubbles rendered properly
                            MeasurementsHelper.AddSyncDay (parent, dyOfWeek, false);

                        } catch (Exception) {
                            Console.WriteLine ("SyncTwoWeekDataWithServer fail");
                        }
                    });
                }       
            } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                // The nutrition branch skips the delayed dashboard render. Instead it updates the
                // activity's own views synchronously for dyOfWeek.
                if (((Activities.NutritionActivity)parent).DpAdapter == null) {
                    ((Activities.NutritionActivity)parent).DpAdapter = new DatePickerAdapter (Activity.FragmentManager, parent);
                }

                ((Activities.NutritionActivity)parent).DpAdapter.refreshClickDay ();
                ((Activities.NutritionActivity)parent).SetNutritionProgress (dyOfWeek);
                ((Activities.NutritionActivity)parent).SetupDataForBarChart ();
                ((Activities.NutritionActivity)parent).ShowHistoryButton (dyOfWeek);
                ((Activities.NutritionActivity)parent).CheckEnableSlider ();


                GlobalBundle.isDateClicked = true;
                if (((Activities.NutritionActivity)parent).ViewPager != null)
                    GlobalBundle.datePickerCurrentPosition = ((Activities.NutritionActivity)parent).ViewPager.CurrentItem;

                if (UserDefaultsHelper.enableLoadBackground) {
                    Task.Factory.StartNew (() => {
                        try {

                            //  we need to ger remote data every time to make sure we have bubbles rendered properly
                            MeasurementsHelper.AddSyncDay (parent, dyOfWeek, false);

                        } catch (Exception) {
                            Console.WriteLine ("SyncTwoWeekDataWithServer fail");
                        }
                    });
                }       
            }
        }

        /// <summary>
        /// Reads the database synchronously on the calling thread, then uses a task only to hop
        /// back through RunOnUiThread. The UI lambda reads the shared dbProgress field when it
        /// runs, not the value loaded on this line. If the flower does not exist yet it is created
        /// and replaced into its container; otherwise it is reset.
        /// </summary>
        public void RenderJustFlower(DateTime date)
        {
            dyOfWeek = date;
            if (Activity != null && !Activity.IsFinishing && !Activity.IsDestroyed) {
                DbGoalValues _values = DatabaseHelper.GetGoalValuesForDate (date);
                dbProgress = DatabaseHelper.GetDailyProgress (date, _values, null);
                    
                Task.Factory.StartNew (() => {
                    Activity.RunOnUiThread (()=> {
                        FlowerProgress _progress = new FlowerProgress (dbProgress);
                                
                        if (flowerFragment == null) {
                            flowerFragment = new DashboardFlower ();
                            flowerFragment.NewInstance (date, _progress, GlobalBundle.localUser.UserPic);

                            FragmentManager
                            .BeginTransaction ()
                            .Replace (Resource.Id.flowerFragmentContainer, flowerFragment)
                            .CommitAllowingStateLoss ();
                        } else {
                            flowerFragment.resetValues (date, _progress, GlobalBundle.localUser.UserPic);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Works like RenderJustFlower, but uses the progress passed in with no database read, and
        /// does not store it in the progress field.
        /// </summary>
        public void RenderFlower(DateTime date, FlowerProgress progress)
        {
            dyOfWeek = date;
            if (Activity != null && !Activity.IsFinishing && !Activity.IsDestroyed) {
                                    
                Task.Factory.StartNew (() => {
                    Activity.RunOnUiThread (()=> {
                                
                        if (flowerFragment == null) {
                            flowerFragment = new DashboardFlower ();
                            flowerFragment.NewInstance (date, progress, GlobalBundle.localUser.UserPic);

                            FragmentManager
                            .BeginTransaction ()
                            .Replace (Resource.Id.flowerFragmentContainer, flowerFragment)
                            .CommitAllowingStateLoss ();
                        } else {
                            flowerFragment.resetValues (date, progress, GlobalBundle.localUser.UserPic);
                        }
                    });
                });
            }
        }
			
		public void RenderDashboardFragments (DateTime date)
		{
            
			try {
                // Year 1 is default(DateTime), for example a selecting date that was never set.
                // The current time is used instead.
                if (date.Year == 1) {
                    date = DateTime.Now;
                }
                    
				// A fragment that is not added has no activity or fragment manager. The render is
				// deferred to OnAttach instead.
				if (IsAdded) {

					Android.Widget.TextView txtSelectedDate = Activity.Window.FindViewById<Android.Widget.TextView> (Resource.Id.txtSelectedDate);
					// DayOfWeek.ToString gives the enum name whatever the culture, while "MMM"
					// uses the current culture, so the two parts can come out in different
					// languages.
					txtSelectedDate.Text = date.DayOfWeek.ToString () + ", " + date.ToString ("MMM") + " " + date.Day.ToString ();
					
                    // A render still in flight is cancelled before a new one starts; a body that is
                    // already running still completes, but its result is dropped, so a slow query
                    // for an older date does not overwrite a newer selection.
                    if (t != null && !t.IsCanceled && !t.IsCompleted && !t.IsFaulted)
                    {
						tokenSource.Cancel ();
					}

					tokenSource = new CancellationTokenSource ();
					token = tokenSource.Token;
					// A local copy, so the UI lambda checks this render's token rather than the
					// field that a later call replaces.
					var renderToken = token;
					// Passing the token only stops the task from starting if it is already
					// cancelled. The database work itself never checks the token.
					t = Task.Factory.StartNew (() => {
						
						DbGoalValues values = DatabaseHelper.GetGoalValuesForDate (date);
						// A shared field written from the background thread. OnResume and
						// RenderJustFlower also write it.
						dbProgress = DatabaseHelper.GetDailyProgress (date, values, null);
						
                        var dayProgress = new FlowerProgress (dbProgress);

                        //  use this to ensure that after we return from our background thread, that it still has some place to render to
                        if (Activity != null && !Activity.IsFinishing && !Activity.IsDestroyed) {

                                Activity.RunOnUiThread(()=> {
                                    //  ensure that the fragment manager is available
                                    if(FragmentManager == null || renderToken.IsCancellationRequested) {
                                        return;
                                    }
                                    // The shared progress field changes only when this render is
                                    // still current.
                                    progress = dayProgress;

                                    // Each child is first looked up by tag, so instances the
                                    // fragment manager already holds are reused. When one is
                                    // missing it is created under that same tag; when found it is
                                    // reset with the new date and progress.
                                    var tmpFlower = FragmentManager.FindFragmentByTag("DashboardFlower");
                                    if(tmpFlower != null) {
                                        flowerFragment = (DashboardFlower) tmpFlower;
                                    }

                                    if (flowerFragment == null) {
                                        flowerFragment = new DashboardFlower ();
                                        flowerFragment.NewInstance (date, progress, GlobalBundle.localUser.UserPic);

                                        FragmentManager
                                            .BeginTransaction ()
                                            .Add (flowerFragment, "DashboardFlower");

                                    } else {
                                        flowerFragment.resetValues (date, progress, GlobalBundle.localUser.UserPic);
                                    }
                                    
                                    // Life tracker, weight scale, hydration and weight list also
                                    // receive this fragment, which lets them call back into it.
                                    lifeTrackerListFragment = (ListFragmentLifeTracker) FragmentManager.FindFragmentByTag("ListFragmentLifeTracker");
                                    if (lifeTrackerListFragment == null) {
                                        lifeTrackerListFragment = ListFragmentLifeTracker.NewInstance(date, progress, this);
                                        FragmentManager
                                            .BeginTransaction ()
                                            .Add (lifeTrackerListFragment, "ListFragmentLifeTracker");
                                    } else {
                                        lifeTrackerListFragment.ResetValues (date, progress, this);
                                    }

                                    fragmentWeightScale = (FragmentWeightScale)FragmentManager.FindFragmentByTag("FragmentWeightScale");
                                    if (fragmentWeightScale == null) {
                                        fragmentWeightScale = FragmentWeightScale.NewInstance(date, progress, this);
                                        FragmentManager
                                            .BeginTransaction ()
                                            .Add (fragmentWeightScale, "FragmentWeightScale");
                                    } else {
                                        fragmentWeightScale.ResetValues (date, progress, this);
                                    }

                                    hydrationListFragment = (ListFragmentHydration)FragmentManager.FindFragmentByTag("ListFragmentHydration");
                                    if (hydrationListFragment == null) {
                                        hydrationListFragment = ListFragmentHydration.NewInstance(date, progress, this);
                                        FragmentManager
                                        .BeginTransaction ()
                                        .Add (hydrationListFragment, "ListFragmentHydration");

                                    } else {
                                        hydrationListFragment.resetValues (date, progress, this);
                                    }

                                    weighttListFragment = (ListFragmentWght)FragmentManager.FindFragmentByTag("ListFragmentWght");
                                    if (weighttListFragment == null) {
                                        weighttListFragment = ListFragmentWght.NewInstance(date, progress, this);
                                        FragmentManager
                                        .BeginTransaction ()
                                        .Add (weighttListFragment, "ListFragmentWght");
                                    } else {
                                        weighttListFragment.resetValues (date, progress, this);
                                    }

                                    caloriesListFragment = (ListFragmentCalories)FragmentManager.FindFragmentByTag("ListFragmentCalories");
                                    if (caloriesListFragment == null) {
                                        caloriesListFragment = ListFragmentCalories.NewInstance(date, progress);
                                        FragmentManager
                                        .BeginTransaction ()
                                        .Add (caloriesListFragment, "ListFragmentCalories");
                                    } else {
                                        // Calories, activity, sleep and steps need an explicit
                                        // SetValues after reset. The children above are only
                                        // reset.
                                        caloriesListFragment.resetValues (date, progress);
                                        caloriesListFragment.SetValues ();
                                    }
                                    activityListFragment = (ListFragmentActivity)FragmentManager.FindFragmentByTag("ListFragmentActivity");
                                    if (activityListFragment == null) {
                                        activityListFragment = ListFragmentActivity.NewInstance(date, progress);
                                        FragmentManager
                                        .BeginTransaction ()
                                        .Add (activityListFragment, "ListFragmentActivity");
                                    } else {
                                        activityListFragment.resetValues (date, progress);
                                        activityListFragment.SetValues ();
                                    }

                                    sleepListFragment = (ListFragmentSleep)FragmentManager.FindFragmentByTag("ListFragmentSleep");
                                    if (sleepListFragment == null) {
                                        // Sleep receives the host context instead of this
                                        // fragment.
                                        sleepListFragment = ListFragmentSleep.NewInstance(date, progress, parent);
                                        FragmentManager
                                        .BeginTransaction ()
                                        .Add (sleepListFragment, "ListFragmentSleep");
                                    } else {
                                        sleepListFragment.resetValues (date, progress, parent);
                                        sleepListFragment.SetValues ();
                                    }

                                    stepsListFragment = (ListFragmentSteps)FragmentManager.FindFragmentByTag("ListFragmentSteps");
                                    // Whether the steps fragment exists decides placement. Only
                                    // when it is not found by tag does one transaction put all
                                    // nine children into their containers. If steps exists but
                                    // others do not, no container is replaced.
                                    if (stepsListFragment == null) {
                                        stepsListFragment = ListFragmentSteps.NewInstance(date, progress);
                                        FragmentManager
                                        .BeginTransaction ()
                                        .Add (stepsListFragment, "ListFragmentSteps");
                                        FragmentManager
                                        .BeginTransaction ()
                                        .Replace (Resource.Id.flowerFragmentContainer, flowerFragment)
                                        .Replace (Resource.Id.hydrationFragmentContainer, hydrationListFragment)
                                        .Replace (Resource.Id.weightFragmentContainer, weighttListFragment)
                                        .Replace (Resource.Id.caloriesFragmentContainer, caloriesListFragment)
                                        .Replace (Resource.Id.containerTrackers, lifeTrackerListFragment)
                                        .Replace (Resource.Id.containerWeight, fragmentWeightScale)
                                        .Replace (Resource.Id.containerActivities, activityListFragment)
                                        .Replace (Resource.Id.containerSleep, sleepListFragment)
                                        .Replace (Resource.Id.containerSteps, stepsListFragment)
                                        .CommitAllowingStateLoss ();
                            
                                    } else {
                                        stepsListFragment.resetValues (date, progress);
                                        stepsListFragment.SetValues ();
                                    }
                                });
                        }
					}, token);

                    // Cleared once the task is scheduled, whatever the task later does.
                    isDeferRender = false;
                    
				}    else {
                    isDeferRender = true;
                    
                }
			} catch (Exception ex) {
				// Only the synchronous part is covered here. Exceptions inside the task or the UI
				// lambda are not caught by this block.
				Insights.Report (ex);
			}
		}

		/// <summary>
		/// Highlights the clicked button, then greys every other enabled button. Disabled buttons
		/// keep their grey text. Because the adapter calls this on every added page, a page whose
		/// clicked button no longer matches the host's date also un-highlights that button and
		/// forgets it. For example, after tapping a Tuesday on one page and then a day on another
		/// page, the first page's Tuesday is reset and clickedDay becomes null.
		/// </summary>
		private void SetClickedState (Android.Widget.Button clickedButton)
		{
			clickedButton.Background = Activity.Resources.GetDrawable (Resource.Drawable.clock_with_border);
			clickedButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.grey_light));

			foreach (KeyValuePair<DateTime, Android.Widget.Button> entry in daysAndButtons) {
				// do something with entry.Value or entry.Key
				Android.Widget.Button dayAndButton = entry.Value;
				DateTime day = entry.Key;

                if (Activity.GetType () == typeof(MainScreenActivity)) {
                    // The first condition covers enabled non-clicked buttons. The clicked button
                    // is included only when its date differs from the host's selected date.
                    if ((dayAndButton != clickedButton && dayAndButton.Enabled) || 
                        (dayAndButton == clickedButton && day.Date != ((MainScreenActivity)parent).selectedDate.Date)) {
                        dayAndButton.Background = Activity.Resources.GetDrawable (Resource.Color.grey_light);
                        dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey_light_4));
                    }
                    if (dayAndButton == clickedButton && day.Date != ((MainScreenActivity)parent).selectedDate.Date) {
                        dayAndButton.Background = Activity.Resources.GetDrawable (Resource.Color.grey_light);
                        dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey_light_4));
                        clickedDay = null;
                    }
                } else if (Activity.GetType () == typeof(Activities.NutritionActivity)) {
                    if ((dayAndButton != clickedButton && dayAndButton.Enabled) || 
                        (dayAndButton == clickedButton && day.Date != ((Activities.NutritionActivity)parent).SelectedDate.Date)) {
                        dayAndButton.Background = Activity.Resources.GetDrawable (Resource.Color.grey_light);
                        dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey_light_4));
                    }
                    if (dayAndButton == clickedButton && day.Date != ((Activities.NutritionActivity)parent).SelectedDate.Date) {
                        dayAndButton.Background = Activity.Resources.GetDrawable (Resource.Color.grey_light);
                        dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey_light_4));
                        clickedDay = null;
                    }
                }
                //  set the current date text to the darker blue color
                if (DateTime.Compare(day.Date, DateTime.Now.Date) == 0){
                    dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_blue_light));
                }
			}
		}

        /// <summary>
        /// Clicks the day that matches newDate, which runs the whole click flow, then disables days
        /// outside the range. Unlike refreshEnableButton, it never re-enables a button.
        /// </summary>
        public void refreshWithDate(DateTime newDate)
        {
            foreach (KeyValuePair<DateTime, Android.Widget.Button> entry in daysAndButtons)
            {
                // do something with entry.Value or entry.Key
                Android.Widget.Button dayAndButton = entry.Value;
                DateTime day = entry.Key;

                if(day.Date == newDate.Date){
                    dayAndButton.PerformClick();
                }

                //Its not allow click on day not belong at installation time and future
                if (day.Date > DateTime.Now.Date || day.Date < registrationDate.Date) {
                    dayAndButton.Enabled = false;
                    dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey));
                }
            }
        }

        public DateTime getFragmentDay()
        {
            return dyOfWeek;
        }

        /// <summary>
        /// Does nothing once SetClickedState has cleared clickedDay, so a page whose day lost the
        /// selection stays plain.
        /// </summary>
        public void refreshClickDay()
        {
            if(clickedDay != null){
                SetClickedState (clickedDay);
            }
        }

        /// <summary>
        /// Resets every background, which also removes the click highlight until refreshClickDay
        /// runs. It then recomputes the enabled state from today and the registration date, so a
        /// day that has since become today is enabled again.
        /// </summary>
        public void refreshEnableButton()
        {
            foreach (KeyValuePair<DateTime, Android.Widget.Button> entry in daysAndButtons)
            {
                // do something with entry.Value or entry.Key
                Android.Widget.Button dayAndButton = entry.Value;
                DateTime day = entry.Key;

                dayAndButton.Background = Activity.Resources.GetDrawable (Resource.Color.grey_light);

                //Its not allow click on day not belong at installation time and future
                if (day.Date > DateTime.Now.Date || day.Date < registrationDate.Date) {
                    dayAndButton.Enabled = false;
                    dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey));
                }  else {
                    dayAndButton.Enabled = true;
                    dayAndButton.SetTextColor (Activity.Resources.GetColor (Resource.Color.secondary_grey_light_4));

                }
            }
        }

       
    }

    /// <summary>
    /// Serves one DatePickerFragment per week from registration onward. It caches each page by
    /// position so that later lookups and refreshes reach the same instances.
    /// </summary>
    public class DatePickerAdapter : Android.Support.V13.App.FragmentStatePagerAdapter
    {
        /// <summary>
        /// Starts as the current time and stays that way when there is neither a global user nor a
        /// database user.
        /// </summary>
        DateTime registrationDate;
        public List<DatePickerWeek> datePickerWeeks;
        Dictionary<int, DatePickerFragment> fragmentsDict;
        public DatePickerFragment fragment;
        public int numberOfWeeks = 0;
        private Context parent;

        public DatePickerAdapter (FragmentManager fm, Context context) :base(fm)
        {
            parent = context;

            User localUser = GlobalBundle.localUser;
            registrationDate = DateTime.Now; //  set this to not null to get around errors, ideally we would have the users registration date at this point

            // Three sources are tried in turn. The database user's date is used as stored, with no
            // ToLocalTime. The string date goes through the exact server format first and
            // Converter second, and both of those are converted to local time.
            if (localUser == null) {
                DBUser user = DatabaseHelper.GetCurrentUser ();
                if (user != null)
                    registrationDate = user.RegistrationDate;
            } else if (DateTime.TryParseExact (localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER,
                           System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out registrationDate)) {
                registrationDate = registrationDate.ToLocalTime ();
            } else {
                registrationDate = Converter.parseDateTimeFromString (localUser.RegistrationDate);
                registrationDate = registrationDate.ToLocalTime ();
            }
                
            // numberOfWeeks caches the count, while the Count property recounts the list on each
            // call. Both are rebuilt in Refresh.
            datePickerWeeks = DatePickerWeek.GetDatePickerWeeks(registrationDate);
            numberOfWeeks = datePickerWeeks.Count ();
            fragmentsDict = new Dictionary<int, DatePickerFragment> ();

        }

        public override int Count {
            get {
                return  datePickerWeeks.Count();
            }
        }

        /// <summary>
        /// Returns the cached page when one exists. Otherwise it builds a page for that week, sets
        /// forceRender, and caches it. The last fragment created or returned is kept in the public
        /// field.
        /// </summary>
        public override Fragment GetItem(int position)
        {
            fragment = getFragment (position);
            if (fragment != null) {
                return  fragment;
            }

            fragment = DatePickerFragment.NewInstance (datePickerWeeks [position], parent);

            // Today can be earlier than a registration date converted to local time. That page
            // then renders at once instead of waiting for a day click.
            if (DateTime.Today < registrationDate.Date) {
                fragment.forceRender = true;
            } else {
                fragment.forceRender = false;
            }

            fragmentsDict.Add (position, fragment);

            return fragment;
        }

        /// <summary>
        /// Rebuilds the week list, for example once today has moved into a new week. It then
        /// updates the enabled days on pages that are already added. Cached fragments keep the week
        /// they were built with for their position.
        /// </summary>
        public void Refresh()
        {
            datePickerWeeks = DatePickerWeek.GetDatePickerWeeks(registrationDate);
            numberOfWeeks = datePickerWeeks.Count ();

            foreach (KeyValuePair<int, DatePickerFragment> entry in fragmentsDict)
            {
                DatePickerFragment fragmentValue = entry.Value;
                if (fragmentValue != null && fragmentValue.IsAdded) {
                    fragmentValue.refreshEnableButton ();
                }


            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// A linear search that returns null when the position has no cached page.
        /// </summary>
        public DatePickerFragment getFragment(int key)
        {
            foreach (KeyValuePair<int, DatePickerFragment> entry in fragmentsDict)
            {
                if(entry.Key == key){
                    return entry.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Fans the highlight refresh out to every cached page that is still added.
        /// </summary>
        public void refreshClickDay()
        {
            foreach (KeyValuePair<int, DatePickerFragment> entry in fragmentsDict)
            {
                DatePickerFragment fragmentValue = entry.Value;
                if (fragmentValue != null && fragmentValue.IsAdded) {
                    fragmentValue.refreshClickDay ();
                }
            }
        }
    }

    
}
