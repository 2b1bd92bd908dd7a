/*
 * Shows one week as seven day buttons and, for the chosen day, loads that week's data on a
 * background task and swaps in the child chart fragment that matches the parent ChartActivity's
 * chart name. A day click records the date on the activity, on dyOfWeek and on the shared
 * MeasurementsHelper.selectingDate before rendering. Each render replaces the token source, so an
 * older render sees cancellation and never commits its fragment. The parent must be a
 * ChartActivity, and it is set only by the two-argument constructor. Days after today or before
 * the user's registration date are disabled.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using GalriVel;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;
using Android.Util;
using DalveTia.Helpers;


namespace DalveTia
{
	public class DatePickerChartFragment : Fragment
	{
		public DatePickerWeek week;
		public CancellationToken token;
		Task t;
		public CancellationTokenSource tokenSource = new CancellationTokenSource();
		Dictionary<DateTime, Button> daysAndButtons;
		public bool forceRender;
		DateTime dyOfWeek;
		DateTime registrationDate;
		Button clickedDay;
		TextView chartNameView;
		public Context parent;
		WeeklyDisplayData weekDisplayData;
		Intent editOnChart;
		ProgressBar spinnerImgSyncing;
		public DatePickerChartFragment ()
		{ 
		}
		/// <summary>
		/// Reads the registration date from GlobalBundle.localUser, so that user must be set before
		/// this runs. The server format is tried first, then Converter is the fallback, and either
		/// result is turned into local time for the day-range checks.
		/// </summary>
		public DatePickerChartFragment (DatePickerWeek dpWeek, Context context)
		{ 
			token = tokenSource.Token;	
			parent = context;
			week = dpWeek;
			if (DateTime.TryParseExact (GlobalBundle.localUser.RegistrationDate,
				    UserDefaultsHelper.DATE_FORMAT_FROM_SERVER,
				    CultureInfo.InvariantCulture, DateTimeStyles.None,
				    out registrationDate)) {
				registrationDate = registrationDate.ToLocalTime ();
			} else {
				registrationDate =Converter.parseDateTimeFromString (GlobalBundle.localUser.RegistrationDate);
				registrationDate = registrationDate.ToLocalTime ();
			}      
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.DatepickerChart, container, false);
		}
		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			// With the parameterless constructor parent stays null, so no buttons are wired and
			// nothing renders.
			if(parent==null)
				return;
			chartNameView = (parent as ChartActivity).FindViewById<TextView> (Resource.Id.txtmeasurement_name);
			// Maps week.days[0..6] to the Sunday..Saturday buttons. The collection initializer
			// calls Add, so two equal dates in week.days would throw.
			daysAndButtons = new Dictionary<DateTime, Button> {
				{week.days[0], View.FindViewById<Button>(Resource.Id.sun)},
				{week.days[1], View.FindViewById<Button>(Resource.Id.mon)},
				{week.days[2], View.FindViewById<Button>(Resource.Id.tue)},
				{week.days[3], View.FindViewById<Button>(Resource.Id.wed)},
				{week.days[4], View.FindViewById<Button>(Resource.Id.thu)},
				{week.days[5], View.FindViewById<Button>(Resource.Id.fri)},
				{week.days[6], View.FindViewById<Button>(Resource.Id.sat)}
			};
			// Runs after the dictionary exists because it may click the selected day's button,
			// which starts a render.
			AddEventsAndDates ();
			if (forceRender) {
				// Renders the shared selected date rather than a day of this week, for pages
				// created while another date is already chosen.
				RenderChartFragments (MeasurementsHelper.selectingDate);
			}
			this.spinnerImgSyncing = (ProgressBar)Activity.FindViewById (Resource.Id.spinnerImgSyncing);

		}
		public override void OnResume ()
		{
			base.OnResume ();
			// Clears cached culture data so format or locale changes made while paused apply to
			// the redraw.
			CultureInfo.CurrentCulture.ClearCachedData ();

			if (GlobalBundle.shouldBeRefreshed) {
				// Re-renders on dyOfWeek, the last clicked day, then clears the shared flag so
				// later resumes skip the reload until it is set again.
				weekDisplayData = DatabaseHelper.GetWeeklyDisplayData (week.days [0]);
				RenderChartFragments (dyOfWeek);
				GlobalBundle.shouldBeRefreshed = false;
			}             
		}

		void AddEventsAndDates ()
		{
			foreach (KeyValuePair<DateTime, Button> entry in daysAndButtons) {
				var button = entry.Value;
				var date = entry.Key;
				button.Text = date.Day.ToString ();
				// The handler is attached before PerformClick below, so that click reaches
				// DatePickerDayClick.
				button.Click += DatePickerDayClick;

				// The currently selected day is clicked and never disabled, even if it lies
				// outside the allowed range.
				if (DateTime.Compare (date.Date, (parent as ChartActivity).selectedDate.Date) == 0) {
					
					button.PerformClick();

				} else if (date.Date > DateTime.Now.Date || date.Date < registrationDate.Date) {
					button.Enabled = false;
					button.SetTextColor (Resources.GetColor (Resource.Color.color_chart_datepicker_disable_date));
				}
			}
		}

		private void DatePickerDayClick (object sender, EventArgs e)
		{
		
			clickedDay = (Button)sender;
			GoogleAnalyticsHelper.SendUXClickEvent(Activity,"DashboardDatePickerDayClick");
			var date = DateTime.Now;
		
			// Button ids map to indexes in week.days, with 0 for Sunday through 6 for Saturday. An
			// unmatched id leaves date at the current time and dyOfWeek unchanged.
			switch (clickedDay.Id) {
			case Resource.Id.sun:
				date = week.days [0];
				(parent as ChartActivity).selectedDate = week.days [0];
				dyOfWeek = week.days [0];
				break;
			case Resource.Id.mon:
				date = week.days [1];
				(parent as ChartActivity).selectedDate = week.days [1];
				dyOfWeek = week.days [1];
				break;
			case Resource.Id.tue:
				date = week.days [2];
				(parent as ChartActivity).selectedDate = week.days [2];
				dyOfWeek = week.days [2];
				break;
			case Resource.Id.wed:
				date = week.days [3];
				(parent as ChartActivity).selectedDate = week.days [3];
				dyOfWeek = week.days [3];
				break;
			case Resource.Id.thu:
				date = week.days [4];
				(parent as ChartActivity).selectedDate = week.days [4];
				dyOfWeek = week.days [4];
				break;
			case Resource.Id.fri:
				date = week.days [5];
				(parent as ChartActivity).selectedDate = week.days [5];
				dyOfWeek = week.days [5];
				break;
			case Resource.Id.sat:
				date = week.days [6];
				(parent as ChartActivity).selectedDate = week.days [6];
				dyOfWeek = week.days [6];
				break;
			}

			HelperMethods.ShowIndicatorSyncing(this.spinnerImgSyncing);


			// Shared with other screens, such as the nutrition fragments that read their totals
			// for this date.
			MeasurementsHelper.selectingDate = date;
			(parent as ChartActivity).chartMainFragment.dpAdapter.refreshClickDay();
			RenderChartFragments (date);
			GlobalBundle.isDateClicked = true;
			// Remembers which pager page holds the clicked day so it can be reopened there.
			GlobalBundle.datePickerCurrentPosition = (parent as ChartActivity).chartMainFragment._viewPager.CurrentItem;

			if (UserDefaultsHelper.enableLoadBackground) {
				// The sync runs off the UI thread. Its failures are only written to the console,
				// so the chart still shows local data.
				Task.Factory.StartNew (() => {
					try {
						MeasurementsHelper.AddSyncDay (parent, dyOfWeek, false);
					} catch (Exception) {
						Console.WriteLine ("SyncTwoWeekDataWithServer fail");
					}
				});
			}
		}

		/// <summary>
		/// Cancels any still-running render and starts a new one; each task checks its own token
		/// and drops its result once cancelled, so only the latest render displays.
		/// </summary>
		private void RenderChartFragments (DateTime date)
		{		
			var chartName = (parent as ChartActivity).chartNameFromExtra;
			chartNameView.Text = chartName;	
		
			// Cancels only a task that is still running. A finished task needs nothing.
			if (t != null && !t.IsCanceled && !t.IsCompleted && !t.IsFaulted) {
				tokenSource.Cancel ();
			}
			tokenSource = new CancellationTokenSource ();
			token = tokenSource.Token;	
			// Captured in a local so each lambda checks its own token and not the field that the
			// next render replaces.
			var renderToken = token;
			t = Task.Factory.StartNew (() => {
				try {
					// The week is keyed by its first day, the Sunday entry, whatever day was
					// clicked.
					weekDisplayData = DatabaseHelper.GetWeeklyDisplayData (week.days [0]);
					// Stops before posting to the UI when a newer render has started or the
					// activity is going away.
					if(renderToken.IsCancellationRequested || this.Activity == null || this.Activity.IsFinishing || this.Activity.IsDestroyed){
						return;
					}
					Activity.RunOnUiThread (() => {
						// Checked again on the UI thread because a newer render can begin between
						// posting and running.
						if (renderToken.IsCancellationRequested) {
							return;
						}
						// Matches exact, case-sensitive names. Any other name leaves the current
						// chart in place.
						switch (chartName) {
						case "Activity":
							DisplayChart (ActivityChartFragment.NewInstance(date, weekDisplayData));
							break;
						case "Hydration":						
							/*Showing edit measurement view only for the current day*/
							if (date.Date == DateTime.Now.Date) {								
								(parent as ChartActivity).chartMainFragment.editOnChart.Visibility = ViewStates.Visible;
								(parent as ChartActivity).chartMainFragment.editOnChart.Click -= OnEditChartClick;
								(parent as ChartActivity).chartMainFragment.editOnChart.Click += OnEditChartClick;
							} else {
								(parent as ChartActivity).chartMainFragment.editOnChart.Visibility = ViewStates.Invisible;
								(parent as ChartActivity).chartMainFragment.editOnChart.Click -= OnEditChartClick;
							}
							DisplayChart (HydrationChartFragment.NewInstance (date, weekDisplayData));
							break;
						case "Weight":
							DisplayChart (WeightChartFragment.NewInstance (date, weekDisplayData));
							break;
						case "Sleep":
							// Sleep also needs per-day progress, which is copied into
							// weekDisplayData before the fragment is built.
							var sleepProgress = DatabaseHelper.GetWeeklyProgress (date, DBEnums.MeasurementType.Sleep);
							SetDataWeeklyProgressToWeekDisplay (sleepProgress, weekDisplayData);
							DisplayChart (SleepChartFragment.NewInstance (date, sleepProgress, weekDisplayData));
							break;
						case "Steps":
							DisplayChart (StepsChartFragment.NewInstance (date, weekDisplayData));
							break;
						case "Calories":
							DisplayChart (CaloriesChartFragment.NewInstance (date, weekDisplayData));
							break;
						default:
							break;		
						}					
					});
				} catch (Exception ex) {
					// Errors in loading or posting are only logged, so a failed render leaves the
					// previous chart showing.
					Android.Util.Log.Debug ("Exception", ex.Message + ex.StackTrace);
				}
			});
		}

		void DisplayChart (Fragment chartFragment)
		{
			// Insights reports exceptions from the transaction, and they do not propagate.
			try {
				if (Activity == null || Activity.IsFinishing || Activity.IsDestroyed) {
					Android.Util.Log.Debug ("Finished", "Activity finish");
				} else {
					if (FragmentManager != null) {
						// Fills dashboard_child with the new chart. CommitAllowingStateLoss lets
						// this run after the activity has saved its state without throwing.
						FragmentManager.BeginTransaction ().Replace (Resource.Id.dashboard_child, 
							chartFragment).CommitAllowingStateLoss ();
					}
				}
			} catch (Exception ex) {
				Xamarin.Insights.Report (ex, Xamarin.Insights.Severity.Warning);
			}

		}

		/// <summary>
		/// Writes nothing to outState, so week, parent and the chosen day exist only in this
		/// instance's fields.
		/// </summary>
		public override void OnSaveInstanceState (Bundle outState)
		{
		}

	
		public void SetDataWeeklyProgressToWeekDisplay (List<DbDailyMeasurement> weeklyProgress,WeeklyDisplayData weeklyDisplayData)
		{

			// Copies by index, so DisplayData needs at least as many entries as weeklyProgress. An
			// empty list leaves the data unchanged.
			if (weeklyProgress.Count > 0) {
				for (int i = 0; i < weeklyProgress.Count; i++) {	
					weeklyDisplayData.DisplayData [i].Sleep.MeasurementValue = weeklyProgress [i].Value;
				}
			}					            
		}

		void OnEditChartClick (object sender, EventArgs e)
		{
			// The intent is built once and reused. Only its clickedDate extra is replaced on each
			// click.
			if (editOnChart == null) {
				editOnChart = new Intent (parent as ChartActivity, typeof(EditMeasurementsActivity));
			}
					
			// dyOfWeek, the last clicked day, is the date passed on to the edit screen.
			editOnChart.PutExtra ("clickedDate", dyOfWeek.ToString ());
			editOnChart.SetFlags (ActivityFlags.NoHistory | ActivityFlags.SingleTop);                
			(parent as ChartActivity).StartActivity (editOnChart);
		}

		void SetClickedState (Button clickedButton)
		{
			clickedButton.Background = Resources.GetDrawable(Resource.Drawable.DatePickerButtonBackground);			
			clickedButton.SetTextColor (Resources.GetColor (Resource.Color.color_chart_datepicker_datetext_highlight));
		
			foreach (KeyValuePair<DateTime, Button> entry in daysAndButtons) {
				var button = entry.Value;
				var date = entry.Key;
								
				// Because && binds before ||, this matches any enabled button other than the
				// clicked one, plus the clicked one when its date no longer equals the activity's
				// selected date.
				if (button != clickedButton && (button.Enabled == true) || button == clickedButton &&
				    date.Date!=(parent as ChartActivity).selectedDate.Date) {
					button.Background = Resources.GetDrawable (Resource.Color.color_chart_datepicker_datetext_highlight);
					button.SetTextColor (Resources.GetColor (Resource.Color.color_datepicker_button_text));
				}
				// Today's date gets its own text color, and this is applied after the reset above.
				if (DateTime.Compare (date.Date, DateTime.Now.Date) == 0) {
					button.SetTextColor (Resources.GetColor (Resource.Color.datepicker_date_shade));
				}
			}
		}

		public void refreshWithDate (DateTime newDate)
		{
			foreach (KeyValuePair<DateTime, Button> entry in daysAndButtons) {
				var button = entry.Value;
				var date = entry.Key;
				// Clicking the matching button runs the full click path, which includes the render
				// and the background sync.
				if (date.Date == newDate.Date) {
					button.PerformClick();
				}
				// The range is checked again here because today may have moved since the buttons
				// were first set up.
				if (date.Date > DateTime.Now.Date || date.Date < registrationDate.Date) {
					button.Enabled = false;
					button.SetTextColor (Resources.GetColor (Resource.Color.color_chart_datepicker_disable_date));
				}
				
			}
		}

		public DateTime getFragmentDay ()
		{
			// Holds DateTime.MinValue until a day is clicked.
			return this.dyOfWeek;
		}


		public void refreshClickDay ()
		{
			// Does nothing until a day has been clicked.
			if (this.clickedDay != null) {
				SetClickedState(this.clickedDay);
			}
		}
	}
}
