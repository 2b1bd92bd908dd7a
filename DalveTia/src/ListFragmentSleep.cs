/*
 * Shows one day's sleep in a tappable list row: start and end times, total sleep, percentage and a
 * small chart. NewInstance or resetValues supply the day, progress and context. OnCreateView loads
 * that day's sleep measurements from the database and places a background chart and a
 * SleepChartView in the same frame. UpdateUiValue fills the times and then calls SetValues for the
 * totals. Tapping opens ChartActivity for that day.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalriVel;

namespace DalveTia
{
	public class ListFragmentSleep : Android.App.Fragment
	{
		DateTime dyOfWeek;
		FlowerProgress progress;
		FrameLayout daySleepChart;
		TextView sleepListNumber;
		TextView sleepListPercentage;
		TextView sleepStartText,sleepEndText;
		Context parent;
		SleepChartView sleepChartView;
		List<DbDailyMeasurement> dailyBasedMeasurements;
		BackgroundChartFragment sleepListBackgroundChart;

		public ListFragmentSleep ()
		{
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Keeps this instance across activity recreation, so fields set by NewInstance or
			// resetValues, including the background chart, survive.
			RetainInstance = true;
		}

		public static ListFragmentSleep NewInstance (DateTime day, FlowerProgress prog, Context context)
		{
			return new ListFragmentSleep {parent = context, dyOfWeek = day, progress = prog };
		}

		public void resetValues(DateTime day, FlowerProgress prog, Context context)
		{
			parent = context;
			dyOfWeek = day;
			progress = prog;
			// Data is reloaded even before the view exists. UpdateUiValue then returns early, and
			// OnCreateView reloads again when it runs.
			dailyBasedMeasurements = DatabaseHelper.GetDailyBasedMeasurements((int)DBEnums.MeasurementType.Sleep, dyOfWeek);
			if (sleepChartView != null) {
				sleepChartView.UpdateSleepChart(dailyBasedMeasurements, day);
			}
			UpdateUiValue ();
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate (Resource.Layout.ActivityDaySleepList, container, false);
			// Year 1 is the default DateTime, meaning no day was ever supplied, so the bare layout
			// is returned without lookups.
			if (dyOfWeek.Year == 1)
			{
				return view;
			}

			sleepListNumber = view.FindViewById<TextView> (Resource.Id.SleepListNumber);
			sleepListPercentage = view.FindViewById<TextView> (Resource.Id.SleepListPercentage);
			sleepStartText = view.FindViewById<TextView> (Resource.Id.textView1);
			sleepEndText = view.FindViewById<TextView> (Resource.Id.textView3);

			// Reuses the retained background chart when the view is recreated, instead of creating
			// a new one each time.
			if (sleepListBackgroundChart == null) {
				sleepListBackgroundChart = BackgroundChartFragment.NewInstance(0);
			}
			FragmentManager.BeginTransaction().Replace(Resource.Id.sleepChartSmall, sleepListBackgroundChart).CommitAllowingStateLoss();

			// Daily sleep chart
			daySleepChart = view.FindViewById<FrameLayout>(Resource.Id.sleepChartSmall);
			// Get the data to display for the selected day
			dailyBasedMeasurements = DatabaseHelper.GetDailyBasedMeasurements((int)DBEnums.MeasurementType.Sleep, dyOfWeek);
			// Create the chart and add it to the parent layout
			sleepChartView = new SleepChartView(parent, dailyBasedMeasurements, dyOfWeek);
			daySleepChart.AddView(sleepChartView);
			view.Click += ListFragmentClick;

			UpdateUiValue ();
			return view;
		}

		void UpdateUiValue()
		{
			// Before OnCreateView has looked up the text views, nothing is drawn; OnCreateView
			// calls this again once they exist.
			if (sleepStartText == null) {
				return;
			}
			// Start comes from the first measurement's SyncTime and end from the last's, in list
			// order.
			if (dailyBasedMeasurements.Count > 0) {
				var sleepEndTime = dailyBasedMeasurements.ElementAt( dailyBasedMeasurements.Count -1).SyncTime;
				if (dailyBasedMeasurements.Count == 1) {
					// A single measurement would make start equal end, so end is pushed 20 minutes
					// later, for example 11:00 PM to 11:20 PM.
					sleepEndTime = sleepEndTime.AddMinutes (20);
				}
				sleepEndText.Text = sleepEndTime.ToString ("hh:mm tt");
				sleepStartText.Text = dailyBasedMeasurements.ElementAt (0).SyncTime.ToString ("hh:mm tt");
			} else {
				sleepEndText.Text = string.Empty;
				sleepStartText.Text = string.Empty;
			}
			SetValues ();
		}

		public override void OnStart ()
		{
			base.OnStart ();
		}

		void ListFragmentClick (object sender, EventArgs e)
		{
			var intent = new Intent(Activity, typeof(ChartActivity));
			// The day travels as a string in DateTime.ToString's default format, which the
			// receiving activity must parse.
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString ());
			intent.PutExtra ("chartName", "Sleep");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "ListFragmentSleepClick");
		}

		public void SetValues()
		{
			// Returns early while the fragment is detached or its text views were not looked up,
			// since they may not exist yet.
			if (this.IsAdded == false || sleepListNumber == null) {
				return;
			}
			if (progress == null) {
				// With no progress, falls back to today and overwrites the day, so a later tap
				// also opens today.
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress (dyOfWeek);
			}
			sleepListNumber.Text = progress.SleepTimeValue;
			sleepListPercentage.Text = progress.SleepTimePercent + "%";
		}
	}
}
