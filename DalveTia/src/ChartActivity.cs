using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;

namespace DalveTia
{
	/// <summary>
	/// Weekly chart screen for one measurement. It is started with the extras "dayOfWeek" (the
	/// day as DateTime.ToString() in the current culture) and "chartName" (Activity, Calories,
	/// Hydration, Sleep, Steps or Weight); the week pager in chartMainFragment shows the chart for
	/// chartName of the day the user picks.
	/// </summary>
	[Activity(Label = "ChartActivity", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/NoActionBar")]
	public class ChartActivity : BaseActivity
	{
		/// <summary>
		/// The day whose chart is shown; the date picker pages set it when a day is clicked.
		/// </summary>
		public DateTime selectedDate;

		public string chartNameFromExtra;

		public ChartMainFragment chartMainFragment;

		Button backToDashboard;
		IntentFilter intentFilter;
		MessageReceiver messageReceiver;

		public ChartActivity()
		{
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.chart_activity);

			chartNameFromExtra = Intent.GetStringExtra("chartName");

			// The callers send DateTime.ToString(), so the day is parsed back with the current
			// culture; a missing or unreadable day falls back to today.
			if (!DateTime.TryParse(Intent.GetStringExtra("dayOfWeek"), out selectedDate))
			{
				selectedDate = DateTime.Today;
			}
			MeasurementsHelper.selectingDate = selectedDate;

			backToDashboard = FindViewById<Button>(Resource.Id.chartBackButton);
			backToDashboard.Click += BackToDashboard;

			chartMainFragment = ChartMainFragment.NewInstance(this);
			FragmentManager.BeginTransaction()
				.Replace(Resource.Id.chart_main_container, chartMainFragment)
				.CommitAllowingStateLoss();

			// These are the sync broadcasts that end the spinner a day click starts.
			intentFilter = new IntentFilter();
			intentFilter.AddAction(UserDefaultsHelper.UIFinishSyncingNotification);
			intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncEndedNotification);
			messageReceiver = new MessageReceiver(this);

			GoogleAnalyticsHelper.SendAppView(this);
		}

		protected override void OnStart()
		{
			base.OnStart();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnResume()
		{
			base.OnResume();
			RegisterReceiver(messageReceiver, intentFilter);
		}

		protected override void OnPause()
		{
			base.OnPause();
			try
			{
				UnregisterReceiver(messageReceiver);
			}
			catch
			{
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		void BackToDashboard(object sender, EventArgs e)
		{
			Finish();
		}

		/// <summary>
		/// Hides the syncing spinner when a background sync ends. The chart is not re-rendered
		/// here: a re-render clicks the day again, which would start another sync.
		/// </summary>
		public class MessageReceiver : BroadcastReceiver
		{
			readonly ChartActivity activity;

			public MessageReceiver(ChartActivity activity)
			{
				this.activity = activity;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification ||
					intent.Action == UserDefaultsHelper.UIFinishSyncingNotification)
				{
					HelperMethods.HideIndicatorSyncing(activity.FindViewById<ProgressBar>(Resource.Id.spinnerImgSyncing));
				}
			}
		}
	}
}
