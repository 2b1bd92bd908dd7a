/*
 * Drives a seven-day strip for a nutrition dashboard: each button is bound to a day of a
 * DatePickerWeek, and a tap records that day as the main activity's selectedDate and
 * MeasurementsHelper.selectingDate. The tap also refreshes the dashboard's date picker adapter
 * and, 100 ms later, renders the five food-group child fragments for that date. Rendering loads
 * goal values and daily progress on a background task, then swaps the child fragments on the UI
 * thread. NewInstance must run first so parent, week and registrationDate are set;
 * OnActivityCreated then maps days to buttons before AddEventsAndDates wires them.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using DalveTia.Helpers;
using Xamarin;
using Java.Util;
using System.Globalization;

namespace DalveTia
{
	public class NutritionFragment: Fragment
	{
		/// <summary>
		/// Created with the fragment, so delayed renders run on the looper of the thread that built
		/// this object.
		/// </summary>
		private Handler mHandler = new Handler ();
		public DatePickerWeek week;
		public FragmentGrain fragmentGrain;
		public FragmentFruit fragmentFruit;
		public FragmentDairy fragmentDairy;
		public FragmentVegatables fragmentVegetables;
		public FragmentProtein fragmentProtein;
		/// <summary>
		/// Keys come from week.days; Add throws if two of those days are equal.
		/// </summary>
		private Dictionary<DateTime, Button> daysAndButtons;
		public bool forceRender;
		private DbDailyProgress dbProgress;
		/// <summary>
		/// Last tapped day; getFragmentDay returns it and the background sync reads it, with
		/// default(DateTime) before any tap.
		/// </summary>
		private DateTime dyOfWeek;
		private DateTime registrationDate;
		private Button clickedDay;
		private bool isSkipReload = false;
		private ProgressBar spinnerImgSyncing;
		private bool isDeferRender;
		public Context parent;
		private FlowerProgress	progress;

		public NutritionFragment ()
		{

		}

		/// <summary>
		/// Sets parent and week before initData so the registration date is ready when buttons are
		/// later enabled or disabled.
		/// </summary>
		public static NutritionFragment NewInstance (DatePickerWeek dpWeek, Context context)
		{
			var fragment = new NutritionFragment ();
			fragment.parent = context;
			fragment.week = dpWeek;
			fragment.initData ();
			return fragment;
		}

		public void initData()
		{
			// The server format is tried first with the invariant culture; otherwise Converter
			// parses the string, and both results go through ToLocalTime, which treats a Kind of
			// Unspecified as UTC.
			if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture,
				DateTimeStyles.None, out registrationDate)) {

				registrationDate = registrationDate.ToLocalTime ();
			} else {
				registrationDate = Converter.parseDateTimeFromString( GlobalBundle.localUser.RegistrationDate);
				registrationDate = registrationDate.ToLocalTime ();
			}
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment manager adds the view to the container
			// itself.
			return inflater.Inflate (Resource.Layout.FragmentNutrition, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			daysAndButtons = new Dictionary<DateTime, Button> ();

			// Without a week from NewInstance, the strip falls back to the week that contains
			// today.
			if (week == null) {
				week = new DatePickerWeek (DatePickerWeek.StartOfWeek (DateTime.Now));
			}

			// Index 0..6 pairs with buttonDate1..7, the same pairing DatePickerDayClick uses to
			// turn a button id back into a day.
			daysAndButtons.Add (week.days [0], View.FindViewById<Button> (Resource.Id.buttonDate1));
			daysAndButtons.Add (week.days [1], View.FindViewById<Button> (Resource.Id.buttonDate2));
			daysAndButtons.Add (week.days [2], View.FindViewById<Button> (Resource.Id.buttonDate3));
			daysAndButtons.Add (week.days [3], View.FindViewById<Button> (Resource.Id.buttonDate4));
			daysAndButtons.Add (week.days [4], View.FindViewById<Button> (Resource.Id.buttonDate5));
			daysAndButtons.Add (week.days [5], View.FindViewById<Button> (Resource.Id.buttonDate6));
			daysAndButtons.Add (week.days [6], View.FindViewById<Button> (Resource.Id.buttonDate7));

			// Wiring must follow the map; forceRender then draws the shared selecting date at once
			// rather than waiting for a tap.
			AddEventsAndDates ();
			if (forceRender) {
				RenderDashboardFragments (MeasurementsHelper.selectingDate);
			}
			// Looked up in the activity's layout, not in this fragment's view.
			spinnerImgSyncing = Activity.FindViewById<ProgressBar> (Resource.Id.spinner_img_syncing);
		}

		public override void OnResume ()
		{
			base.OnResume ();
			// Clears cached culture data so month names and day numbers follow any locale change
			// made while paused.
			CultureInfo.CurrentCulture.ClearCachedData ();
		}

		public override void OnDetach ()
		{
			base.OnDetach();
		}

		public override void OnStop ()
		{
			base.OnStop();
		}

		public override void OnAttach (Activity activity)
		{
			base.OnAttach (activity);
			if(isDeferRender)
			{
				RenderDashboardFragments (MeasurementsHelper.selectingDate);
			}
		}

		private void AddEventsAndDates ()
		{
			// Before attach there is no activity, so the buttons keep no text and no click
			// handler.
			if (Activity == null) {
				return;
			}
			foreach (KeyValuePair<DateTime, Button> pair in daysAndButtons) {
				Button button = pair.Value;
				DateTime day = pair.Key;

				button.Text = day.Day.ToString ();
				button.Click += DatePickerDayClick;

				// With no context from NewInstance, the activity becomes the parent and the
				// registration date is read again.
				if (parent == null) {
					parent = Activity;
					initData ();
				}

				// The selected day is clicked in code, running the full tap path, and is never
				// disabled here; other days after today or before registration are greyed out.
				// Example: registration on the 10th, today the 15th, week 9th–15th leaves only the
				// 9th disabled.
				if (DateTime.Compare (day.Date, ((MainScreenActivity)parent).selectedDate.Date) == 0) {
					button.PerformClick ();
				} else if (day.Date > DateTime.Now.Date || day.Date < registrationDate.Date) {
					button.Enabled = false;
					button.SetTextColor (Resources.GetColor (Resource.Color.light_grey_gray_week_date));
				}
			}
		}

		private void DatePickerDayClick (object sender, EventArgs e)
		{
			clickedDay = (Button)sender;
			GoogleAnalyticsHelper.SendUXClickEvent(Activity, "DashboardDatePickerDayClick");
			// Today is used if the sender's id matches none of the seven buttons.
			DateTime weekDaySelected = DateTime.Now;
			switch (clickedDay.Id) {
			case Resource.Id.buttonDate1:
				weekDaySelected = week.days [0];
				((MainScreenActivity)parent).selectedDate = week.days [0];
				dyOfWeek = week.days [0];
				break;
			case Resource.Id.buttonDate2:
				weekDaySelected = week.days [1];
				((MainScreenActivity)parent).selectedDate = week.days [1];
				dyOfWeek = week.days [1];
				break;
			case Resource.Id.buttonDate3:
				weekDaySelected = week.days [2];
				((MainScreenActivity)parent).selectedDate = week.days [2];
				dyOfWeek = week.days [2];
				break;
			case Resource.Id.buttonDate4:
				weekDaySelected = week.days [3];
				((MainScreenActivity)parent).selectedDate = week.days [3];
				dyOfWeek = week.days [3];
				break;
			case Resource.Id.buttonDate5:
				weekDaySelected = week.days [4];
				((MainScreenActivity)parent).selectedDate = week.days [4];
				dyOfWeek = week.days [4];
				break;
			case Resource.Id.buttonDate6:
				weekDaySelected = week.days [5];
				((MainScreenActivity)parent).selectedDate = week.days [5];
				dyOfWeek = week.days [5];
				break;
			case Resource.Id.buttonDate7:
				weekDaySelected = week.days [6];
				((MainScreenActivity)parent).selectedDate = week.days [6];
				dyOfWeek = week.days [6];
				break;
			default:
				break;
			}
			// Open indicator syncing

			HelperMethods.ShowIndicatorSyncing(spinnerImgSyncing);

			// Shared with OnActivityCreated and OnAttach, which render whatever date was chosen
			// last.
			MeasurementsHelper.selectingDate = weekDaySelected;
			// The adapter is created on demand so refreshClickDay always has an object to call.
			if (((MainScreenActivity)parent).dashboardFragment.dpAdapter == null) {
				((MainScreenActivity)parent).dashboardFragment.dpAdapter = new DatePickerAdapter(Activity.FragmentManager, parent);
			}
			((MainScreenActivity)parent).dashboardFragment.dpAdapter.refreshClickDay();
			// The render is deferred 100 ms and uses the captured date, not the field.
			mHandler.PostDelayed(() => {
				RenderDashboardFragments(weekDaySelected);
			}, 100);
			GlobalBundle.isDateClicked = true;
			if(((MainScreenActivity)parent).dashboardFragment._viewPager != null)
			{
				// Remembers the pager page so the date picker can return to the same week.
				GlobalBundle.datePickerCurrentPosition = ((MainScreenActivity)parent).dashboardFragment._viewPager.CurrentItem;
			}

			if (UserDefaultsHelper.enableLoadBackground) {
				// The sync reads dyOfWeek when the task runs, so a quick second tap can change
				// which day is synced; any failure is only logged.
				System.Threading.Tasks.Task.Factory.StartNew (() => {
					try {
						// Background sync
						MeasurementsHelper.AddSyncDay (parent, dyOfWeek, false);
					} catch (Exception) {
						System.Console.WriteLine ("SyncTwoWeekDataWithServer fail");
					}
				});
			}
		}

		public void RenderDashboardFragments (DateTime date)
		{
			try {
				// Year 1 catches DateTime.MinValue, so an unset date renders as today.
				if (date.Year == 1) {             //If date is DateTime.MinValue, set today to it
					date = DateTime.Now;
				}
				// Without IsAdded, Activity and FragmentManager would not be available.
				if (IsAdded) {

					TextView txtToday = (TextView)Activity.Window.FindViewById (Resource.Id.today_text);
					// Gives text such as "Monday, Mar 4"; the weekday is the English enum name
					// while the month follows the current culture.
					txtToday.Text = date.DayOfWeek.ToString () + ", " + date.ToString ("MMM") +" "+ date.Day.ToString();

					// Database reads run off the UI thread; dbProgress and progress are assigned
					// from that background thread.
					System.Threading.Tasks.Task.Factory.StartNew (() => {
						DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate (date);
						dbProgress = DatabaseHelper.GetDailyProgress (date, goalValues, null);

						progress = new FlowerProgress(dbProgress);

						if (!isSkipReload) {
							// Fragment transactions have to run on the UI thread, so the swap is
							// posted back there.
							Activity.RunOnUiThread (() => {
								fragmentGrain = (FragmentGrain)FragmentManager.FindFragmentByTag("FragmentGrain");
								if (fragmentGrain == null)
								{
									fragmentGrain = new FragmentGrain();
									FragmentManager.BeginTransaction().Add(fragmentGrain, "FragmentWeightScale");
								}
								fragmentFruit = new FragmentFruit();
								fragmentProtein = new FragmentProtein();
								fragmentVegetables = new FragmentVegatables();
								fragmentDairy = new FragmentDairy();


								FragmentManager.BeginTransaction().Add(fragmentGrain, "FragmentWeightScale");
								FragmentManager.BeginTransaction().Add(fragmentFruit, "FragmentWeightScale");
								FragmentManager.BeginTransaction().Add(fragmentVegetables, "FragmentWeightScale");
								FragmentManager.BeginTransaction().Add(fragmentProtein, "FragmentWeightScale");
								// CommitAllowingStateLoss lets the swap happen after the activity
								// has saved its state, at the cost of the change not being
								// restored.
								FragmentManager.BeginTransaction().Replace(Resource.Id.fragmentGrain, fragmentGrain).Replace(Resource.Id.fragmentFruit, fragmentFruit)
									.Replace(Resource.Id.fragmentDiary, fragmentDairy).Replace(Resource.Id.fragmentVegetables, fragmentVegetables)
									.Replace (Resource.Id.fragmentProtein, fragmentProtein).CommitAllowingStateLoss ();
							});
						}
					});
				}
			}
			catch (Exception ex) {
				// Only the synchronous part is guarded; exceptions inside the background task are
				// not caught here.
				Insights.Report (ex, Insights.Severity.Warning);
			}
		}

		/// <summary>
		/// Highlights the clicked button and restores the plain style on other enabled buttons;
		/// disabled buttons are left alone. If the clicked day no longer equals the activity's
		/// selectedDate, the highlight is removed and clickedDay cleared. Today's number always
		/// ends up burnt orange.
		/// </summary>
		private void SetClickedState (Button clickedButton)
		{
			clickedButton.Background = Resources.GetDrawable (Resource.Drawable.date_box_selected);
			clickedButton.SetTextColor (Resources.GetColor (Resource.Color.pure_white));

			foreach (KeyValuePair<DateTime, Button> pair in daysAndButtons) {
				Button button = pair.Value;
				DateTime day = pair.Key;

				if ((button != clickedButton && button.Enabled) || (button == clickedButton && day.Date != ((MainScreenActivity)parent).selectedDate.Date)) {
					button.Background = Resources.GetDrawable (Resource.Color.pure_white);
					button.SetTextColor (Resources.GetColor (Resource.Color.dry_grass));
				}
				if (button == clickedButton && day.Date != ((MainScreenActivity)parent).selectedDate.Date) {
					button.Background = Resources.GetDrawable (Resource.Color.pure_white);
					button.SetTextColor (Resources.GetColor (Resource.Color.dry_grass));
					clickedDay = null;
				}
				if(DateTime.Compare(day.Date, DateTime.Now.Date) == 0){
					button.SetTextColor (Resources.GetColor (Resource.Color.burnt_orange));
				}
			}
		}

		/// <summary>
		/// Taps the button for newDate, then disables out-of-range days; a day that is already
		/// disabled is never turned back on here.
		/// </summary>
		public void refreshWithDate (DateTime newDate)
		{
			foreach (KeyValuePair<DateTime, Button> pair in daysAndButtons) {
				Button button = pair.Value;
				DateTime day = pair.Key;

				if (day.Date == newDate.Date) {
					button.PerformClick ();
				}
				if (day.Date > DateTime.Now.Date || day.Date < registrationDate.Date) {
					button.Enabled = false;
					button.SetTextColor (Resources.GetColor (Resource.Color.light_grey_gray_week_date));
				}
			}
		}

		public DateTime getFragmentDay ()
		{
			return dyOfWeek;
		}

		/// <summary>
		/// Restyles only when a day has been tapped and not cleared by SetClickedState.
		/// </summary>
		public void refreshClickDay ()
		{
			if (clickedDay != null) {
				SetClickedState (clickedDay);
			}
		}

		/// <summary>
		/// Recomputes every button from today and the registration date, enabling as well as
		/// disabling, and removes any selection highlight.
		/// </summary>
		public void refreshEnableButton()
		{
			foreach (KeyValuePair<DateTime, Button> pair in daysAndButtons) {
				Button button = pair.Value;
				DateTime day = pair.Key;

				button.Background = Resources.GetDrawable (Resource.Color.pure_white);
				if (day.Date > DateTime.Now.Date || day.Date < registrationDate.Date) {
					button.Enabled = false;
					button.SetTextColor (Resources.GetColor (Resource.Color.light_grey_gray_week_date));
				}
				else{
					button.Enabled = true;
					button.SetTextColor (Resources.GetColor (Resource.Color.dry_grass));
				}
			}
		}
	}
}
