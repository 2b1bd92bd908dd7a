/*
 * Shows one day's calories against the rest of its week. NewInstance stores the date and week data
 * and derives the largest daily goal, the average goal and the largest daily value.
 * OnActivityCreated adds a bar chart scaled to the larger of those maxima, labels the seven days
 * and looks up the views. It then fills them through SetProgress and prepares a "buy band" dialog.
 * The dialog appears only when the user has no band device and a stored flag reads "true". A
 * fragment built with the empty constructor has no week data, so it shows only its inflated
 * layout.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Util;
using Android.Runtime;
using GalriVel;
using Android.Text;
using Android.Views.Animations;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Android.Graphics;

namespace DalveTia
{
	public class CaloriesChartFragment : Android.App.Fragment
	{
		#region Data

		DateTime SelectedDate;
		WeeklyDisplayData WeekDisplayData;
		ProgressCircle chart_progressBarMain;
		ProgressCircleSmall progressBarWeekAverage, vsWeekBeforeprogressBar;

		TextView chart_progressBarMainValue;
		TextView chartGoalValue;
		TextView weekAverageValue;
		TextView weekAveragePercentage;
		TextView vsWeekBeforeValue;
		TextView vsWeekBeforePercentage;
		TextView personalAverageValue;
		TextView highestChartBottomValue;
		ImageView caloriesIcon;
		TextView caloriesLabel;

		/// <summary>
		/// Derived once in NewInstance and never recomputed, so they always describe the
		/// WeeklyDisplayData passed there.
		/// </summary>
		int MaxGoal, MaxDaily, AverageGoal;

		#endregion

		#region Construction

		public CaloriesChartFragment ()
		{
		}

		public static CaloriesChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
		{
			var frag = new CaloriesChartFragment{ SelectedDate = date, WeekDisplayData = weekDispData };
			// Takes each day's calories goal, one entry per day in DisplayData.
			List<float> goalList = weekDispData.DisplayData.Select(dd => dd.Calories).Select(st => st.GoalValue).ToList();
			// Max throws on an empty sequence, so an empty week yields a largest goal of 0.
			frag.MaxGoal = goalList.Any() ? (int)goalList.Max() : 0;
			// DefaultIfEmpty supplies a single 0 for an empty week, so the average is 0 instead of
			// throwing. The cast truncates, for example 2000.6 becomes 2000.
			frag.AverageGoal = (int)goalList.DefaultIfEmpty().Average();
			// An empty week again gives a default of 0, and the cast to int drops any fraction.
			frag.MaxDaily = (int)weekDispData.DisplayData.Select(dd => dd.Calories.MeasurementValue).DefaultIfEmpty().Max();

			return frag;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.CaloriesChartFragment, container, false);
		}

		/// <summary>
		/// Kept as a field so both button handlers can dismiss the same dialog instance.
		/// </summary>
		Android.App.Dialog dialog;

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			// Without week data nothing can be charted or measured, so the layout stays unfilled.
			if (WeekDisplayData == null)
			{
				return;
			}

			var chart = CaloriesBarFragment.NewInstance (WeekDisplayData);
			// Scales the chart to whichever is larger, the goal or the value. For example, a
			// largest goal of 2200 and a largest daily value of 2650 pass 2650, so the tallest bar
			// still fits.
			var maxGoal = Math.Max (MaxGoal, MaxDaily);
			ChartHelper.ShowBarChartFragment (Activity, chart, maxGoal);
			// AddDaysToCalendar reads entries 0 to 6, so the week data must hold at least seven
			// days.
			ChartHelper.AddDaysToCalendar (this.View, WeekDisplayData);

			chart_progressBarMain = (ProgressCircle)View.FindViewById (Resource.Id.chart_progressBarMain);
			chart_progressBarMain.SetMainColor (Resources.GetColor (Resource.Color.caloriesChartFragmentLayoutColor));
			caloriesIcon = (ImageView)View.FindViewById (Resource.Id.caloriesIconImg);
			caloriesLabel = (TextView)View.FindViewById (Resource.Id.caloriesIconText);

			progressBarWeekAverage = (ProgressCircleSmall)View.FindViewById (Resource.Id.progressBarWeekAverage);
			progressBarWeekAverage.SetMainColor (Resources.GetColor (Resource.Color.caloriesChartFragmentLayoutColor));
			vsWeekBeforeprogressBar = (ProgressCircleSmall)View.FindViewById (Resource.Id.vsWeekBeforeprogressBar);
			vsWeekBeforeprogressBar.SetMainColor (Resources.GetColor (Resource.Color.accent_material_light));
			chart_progressBarMainValue = (TextView)View.FindViewById (Resource.Id.chart_progressBarMainValue);
			chartGoalValue = (TextView)View.FindViewById (Resource.Id.chartGoalValue);
			weekAverageValue = (TextView)View.FindViewById (Resource.Id.weekAverageValue);
			weekAveragePercentage = (TextView)View.FindViewById (Resource.Id.weekAveragePercentage);
			vsWeekBeforeValue = (TextView)View.FindViewById (Resource.Id.vsWeekBeforeValue);
			vsWeekBeforePercentage = (TextView)View.FindViewById (Resource.Id.vsWeekBeforePercentage);
			personalAverageValue = (TextView)View.FindViewById (Resource.Id.personalAverageValue);
			highestChartBottomValue = (TextView)View.FindViewById (Resource.Id.highestChartBottomValue);

			// Must run after every lookup above, because it writes into these views.
			SetProgress ();

			dialog = new Dialog (Activity);
			dialog.RequestWindowFeature ((int)WindowFeatures.NoTitle);
			dialog.SetContentView (Resource.Layout.BuyBandDialog);
			dialog.SetCanceledOnTouchOutside (false);

			var bandDialogDescription = dialog.FindViewById<TextView> (Resource.Id.dialogBandDescription);
			bandDialogDescription.TextFormatted = Android.Text.Html.FromHtml(UserDefaultsHelper.BUY_BAND_DESCRIPTION);

			var bandDialogButton = dialog.FindViewById<TextView> (Resource.Id.bandDialogButton);
			bandDialogButton.Click += (object sender, EventArgs args) => 
			{
				// Opening the device manager dismisses the dialog but leaves the stored flag
				// unchanged, so the dialog can appear again on a later visit.
				var intent = new Intent(Activity, typeof (Activities.DeviceManagerActivity));
				intent.PutExtra("title", "Calories");
				StartActivity(intent);
				if (dialog != null && dialog.IsShowing) {
					dialog.Dismiss ();
				}
			};

			var bandDialogClose = dialog.FindViewById<TextView> (Resource.Id.bandDialogClose);
			bandDialogClose.Click += (object sender, EventArgs args) => 
			{
				if (dialog != null && dialog.IsShowing) {
					dialog.Dismiss ();
					// Storing "false" keeps the check below from showing the dialog again until
					// the flag is changed back.
					UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog, "false");
				}
			};

			if (Activity != null && !Activity.IsFinishing) {
				// Searches the logged-in user's devices for one whose type is Band.
				var activityBand = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
				if (activityBand == null && UserDefaultsHelper.GetStringForKey (UserDefaultsHelper.NeedToShowActivityDialog).Equals ("true")) {
					dialog.Show ();
				}
			}
		}

		/// <summary>
		/// Returns false when there is no network, after posting an informational alert to the UI
		/// thread; callers are expected to stop.
		/// </summary>
		bool CheckInternetConnection()
		{
			if (!HelperMethods.IsNetworkConnectionOn (Activity)) 
			{
				Activity.RunOnUiThread (() => 
				{
					AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
					alert.SetTitle ("No Internet connection");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please check your connection and try again");
					alert.SetPositiveButton ("OK", (ss, ee) => 
					{
					});
					// show it
					alert.Show ();
				});
				return false;
			}
			return true;
		}

		/// <summary>
		/// Opens Global.LearnMoreLink in whatever app handles a view intent. Any exception from
		/// parsing or starting the activity shows an alert instead of propagating.
		/// </summary>
		void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
		{
			if (!CheckInternetConnection ()) 
			{
				return;
			}
			try {
				Android.Net.Uri presentArticleLink = global::Android.Net.Uri.Parse (Global.LearnMoreLink);
				var intentArticle = new Intent (Intent.ActionView, presentArticleLink);
				StartActivity (intentArticle);
			} catch (Exception) {
				Activity.RunOnUiThread (() => {
					AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
					alert.SetTitle("Can not open url");
					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
					alert.SetPositiveButton("OK", (ss, ee) => {
					});
					// show it
					alert.Show();
				});
			}
		}
			
		#endregion

		#region Methods

		void SetProgress()
		{
			// Returns null when the selected date is not in the week; the main circle and its
			// texts then stay unchanged.
			var dayData = WeekDisplayData.GetDisplayDataForDay (SelectedDate);
			if (dayData != null) 
			{
				var displayProgress = new FlowerProgress (dayData);
				chart_progressBarMain.SetProgress (displayProgress.CaloriesAngle);
				// Once the arc reaches the full-circle degree, the icon, label and value switch to
				// white. Nothing switches them back, which is fine because this runs on a freshly
				// inflated view.
				if (displayProgress.CaloriesAngle >= UserDefaultsHelper.CIRCLE_DEGREE) {
					caloriesIcon.SetImageResource (Resource.Drawable.CaloriesIconWhite);
					caloriesLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
					chart_progressBarMainValue.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
				}
				chart_progressBarMainValue.Text = dayData.Calories.MeasurementValue.ToString ();
				chartGoalValue.Text = dayData.Calories.GoalValue.ToString () + " cal";
			}
			if (WeekDisplayData.UserAverageData != null) 
			{
				// Skips both percentages when there is no average goal, avoiding a division by
				// zero; their texts and arcs keep their layout defaults.
				if (AverageGoal > 0) 
				{
					// Expresses the week average as a percentage of the average goal. For example,
					// 1800 * 100 / 2000 gives 90, shown as "90%" and converted to an arc by
					// GetArcPercentage.
					var weekAvgPercentage = (AverageGoal == 0) ? 0 : (int)Math.Round ((double)(WeekDisplayData.UserAverageData.AvgCalories.WeekAverage * 100 / AverageGoal));
					weekAveragePercentage.Text = weekAvgPercentage + "%";
					progressBarWeekAverage.SetProgress (FlowerProgress.GetArcPercentage (weekAvgPercentage));

					// Last week's value is also measured against the current week's average goal,
					// not last week's.
					var vsWeekBeforePerc = (AverageGoal == 0) ? 0 : (int)Math.Round ((double)(WeekDisplayData.UserAverageData.AvgCalories.VSweekBefore * 100 / AverageGoal));
					vsWeekBeforePercentage.Text = vsWeekBeforePerc + "%";
					vsWeekBeforeprogressBar.SetProgress (FlowerProgress.GetArcPercentage (vsWeekBeforePerc));
				}

				// These raw values are written even when AverageGoal is 0.
				personalAverageValue.Text = WeekDisplayData.UserAverageData.AvgCalories.PersonalAverage.ToString ();
				highestChartBottomValue.Text = WeekDisplayData.UserAverageData.AvgCalories.PersonalBest.ToString ();
				weekAverageValue.Text = WeekDisplayData.UserAverageData.AvgCalories.WeekAverage.ToString ();
				vsWeekBeforeValue.Text = WeekDisplayData.UserAverageData.AvgCalories.VSweekBefore.ToString ();
			}
		}
		#endregion
	}
}
