/*
 * Shows one day's step summary: a main progress circle, weekly-average and week-before circles,
 * the personal average, and distances for the day and for the personal best. NewInstance stores
 * the date and week data and runs InitializeComponents, which computes the goal and daily maxima
 * that OnActivityCreated later reads. OnActivityCreated scales the bar chart to the larger of
 * those maxima, binds the views, and stacks the hourly and background chart fragments in one
 * container. It then fills the views through SetProgress and may show a dialog offering a band.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Android.Runtime;

using GalriVel;
using DalveTia.Activities;
using DalveTia.Adapters;
using Newtonsoft.Json;
using Android.Content;
using Android.Text;

namespace DalveTia
{
	public class StepsChartFragment : Fragment
	{
		/// <summary>
		/// Created in OnActivityCreated only when still null, so an instance assigned from outside
		/// is kept and reused.
		/// </summary>
		public SmallStepsChartFragment smallStepsFragment;
		BackgroundChartFragment backgroundChart;
		DateTime SelectedDate;
		WeeklyDisplayData WeekDisplayData;

		ProgressCircle chart_progressBarMain;
		ProgressCircleSmall progressBarWeekAverage;
		ProgressCircleSmall vsWeekBeforeprogressBar;

		TextView chart_progressBarMainValue;
		TextView chartGoalValue;
		TextView weekAverageValue;
		TextView weekAveragePercentage;
		TextView vsWeekBeforeValue;
		TextView vsWeekBeforePercentage;
		TextView personalAverageValue;
		TextView highestChartBottomValue;
		TextView chartImageText;

		Android.App.Dialog dialog;

		/// <summary>
		/// All three are set only by InitializeComponents and are zero when the week has no days.
		/// </summary>
		int MaxGoal;
		int MaxDaily;
		int AverageGoal;

		ImageView stepsIcon;
		TextView stepsLabel;

		/// <summary>
		/// An instance made only through this constructor has no week data, so OnActivityCreated
		/// returns right after the base call.
		/// </summary>
		public StepsChartFragment()
		{
		}

		public static StepsChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
		{
			StepsChartFragment steps = new StepsChartFragment();
			steps.SelectedDate = date;
			steps.WeekDisplayData = weekDispData;
			steps.InitializeComponents();
			return steps;
		}

		/// <summary>
		/// MaxGoal is the week's highest daily step goal and AverageGoal is their truncated mean;
		/// for goals 8000, 10000 and 6000 these are 10000 and 8000.
		/// </summary>
		public void InitializeComponents()
		{
			List<float> values = WeekDisplayData.DisplayData.Select(
				dd => dd.Steps).Select(st => st.GoalValue).ToList();

			MaxGoal = values.Any() ? (int)values.Max() : 0;
			AverageGoal = (int)values.DefaultIfEmpty(0).Average();

			// DefaultIfEmpty supplies the value type's default, so an empty week gives zero
			// instead of Max throwing.
			MaxDaily = (int)WeekDisplayData.DisplayData.Select(
				dd => dd.Steps.MeasurementValue).DefaultIfEmpty().Max();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{		
			return inflater.Inflate(Resource.Layout.Fragment_StepsChartHome, container, false);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{			
			base.OnActivityCreated(savedInstanceState);

			if (WeekDisplayData == null)
			{
				return;
			}

			var barFragment = StepsBarFragment.NewInstance(WeekDisplayData);
			// With a highest goal of 10000 and a best day of 12500, the scale is 12500, so bars
			// above the goal still fit.
			int max = Math.Max(MaxGoal, MaxDaily);

			ChartHelper.ShowBarChartFragment(Activity, barFragment, max);
			ChartHelper.AddDaysToCalendar(View, WeekDisplayData);

			chart_progressBarMain = (ProgressCircle)View.FindViewById(Resource.Id.chart_progressBarMain);
			chart_progressBarMain.SetMainColor(Resources.GetColor(Resource.Color.Green1));
			stepsIcon = View.FindViewById<ImageView>(Resource.Id.chartStepsGoalsIcon);
			stepsLabel = (TextView)View.FindViewById(Resource.Id.chartStepsLabel);


			progressBarWeekAverage = (ProgressCircleSmall)View.FindViewById(Resource.Id.chart_progressBarWeekAverage);
			progressBarWeekAverage.SetMainColor(Resources.GetColor(Resource.Color.Green1));

			vsWeekBeforeprogressBar = (ProgressCircleSmall)View.FindViewById(Resource.Id.chart_progressBarVsweek);
			vsWeekBeforeprogressBar.SetMainColor(Resources.GetColor(Resource.Color.Blue1));

			chart_progressBarMainValue = (TextView)View.FindViewById(Resource.Id.chart_progressBarMainValue);
			chartGoalValue = (TextView)View.FindViewById(Resource.Id.chartStepsGoalValue);
			weekAverageValue = (TextView)View.FindViewById(Resource.Id.chart_progressBarWeekAverageValue);
			weekAveragePercentage = (TextView)View.FindViewById(Resource.Id.chart_progressBarWeekAveragePercentage);
			vsWeekBeforeValue = (TextView)View.FindViewById(Resource.Id.chartProgressBarVsweekValue);
			vsWeekBeforePercentage = (TextView)View.FindViewById(Resource.Id.chartProgressBarVsweekPercentage);

			personalAverageValue = (TextView)View.FindViewById(Resource.Id.chartPersonalAverageValue);
			highestChartBottomValue = (TextView)View.FindViewById(Resource.Id.chartHighestBottomValue);
			chartImageText = (TextView)View.FindViewById(Resource.Id.chartImageText);

			if (smallStepsFragment == null)
			{
				smallStepsFragment = SmallStepsChartFragment.NewInstance(SelectedDate);
			}

			if (backgroundChart == null)
			{
				// The background chart takes its scale from the hourly fragment's MaxStepsPerHour,
				// so the hourly fragment has to exist before this line.
				backgroundChart = BackgroundChartFragment.NewInstance(smallStepsFragment.MaxStepsPerHour);
			}


			if (Activity.IsFinishing == false)
			{
				// Both fragments go into the same container, the small hourly chart on top of the
				// background chart. CommitAllowingStateLoss is used because this runs during
				// activity creation and may happen after state has been saved.
				Activity.FragmentManager.BeginTransaction().Replace(Resource.Id.chartArea, backgroundChart).Add(Resource.Id.chartArea, smallStepsFragment).CommitAllowingStateLoss();
			}else 
			{
				Log.Debug("Finished", "Activity finish");
			}

			SetProgress();

			// The dialog is built every time but is shown only when the check at the end of this
			// method passes.
			dialog = new Dialog(Activity); 
			dialog.RequestWindowFeature((int)WindowFeatures.NoTitle); 
			dialog.SetContentView (Resource.Layout.BuyBandDialog); 
			dialog.SetCanceledOnTouchOutside (false);
			TextView message = (TextView)dialog.FindViewById (Resource.Id.dialog_message);
			message.TextFormatted = Html.FromHtml(UserDefaultsHelper.BUY_BAND_DESCRIPTION);

			TextView yesButton = (TextView)dialog.FindViewById (Resource.Id.yesButton);
			// Opening the device manager dismisses the dialog but leaves the stored flag
			// unchanged, so the offer can appear again on a later visit.
			yesButton.Click += (sender, args) => {
				Intent IntentActvity = new Intent(Activity, typeof(DeviceManagerActivity));
				IntentActvity.PutExtra("title", "Steps");
				StartActivity(IntentActvity);
				if(dialog != null && dialog.IsShowing)
				{
					dialog.Dismiss();
				}
			};

			TextView noButton = (TextView)dialog.FindViewById (Resource.Id.noButton);
			noButton.Click += (sender, args) => {				
				if(dialog != null && dialog.IsShowing)
				{
					dialog.Dismiss();
					// Storing "false" stops later visits from showing the offer, because the show
					// condition compares the flag with "true".
					UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog, "false");
				}
			};

			if (Activity != null && !Activity.IsFinishing) 
			{
				var bandId = GlobalBundle.loginReturn.User.Devices.FirstOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
				// The offer appears only when the user has no band and the
				// stored flag still reads "true". GetStringForKey must not return null here, or
				// Equals throws.
				if (bandId == null && UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog).Equals("true")) 
				{
					dialog.Show ();
				}
			}
		}
	

		/// <summary>
		/// Returns false and queues a "No Internet connection" alert on the UI thread when the
		/// network is off. The alert's OK button only closes it.
		/// </summary>
		private bool CheckInternetConnection()
		{
			if (!HelperMethods.IsNetworkConnectionOn(Activity, false))
			{
				Activity.RunOnUiThread(() =>
				{
					AlertDialog.Builder dlg = new AlertDialog.Builder(Activity);
					dlg.SetTitle("No Internet connection");
					dlg.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					dlg.SetMessage("Please check your connection and try again");
					dlg.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee)
					{
					});
					dlg.Show();
				});
				return false;
			}
			return true;
		}
			
		/// <summary>
		/// Does nothing beyond that alert when offline. Otherwise it opens Global.LearnMoreLink
		/// with an ACTION_VIEW intent.
		/// </summary>
		private void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
		{
			if (!CheckInternetConnection())
			{
				return;
			}

			try
			{
				var uri = Android.Net.Uri.Parse(Global.LearnMoreLink);
				var intent = new Intent(Intent.ActionView, uri);
				StartActivity(intent);
			}
			catch (Exception)
			{
                // Any exception from parsing the link or starting the activity ends up here and is
                // shown as an alert instead of propagating.
                Activity.RunOnUiThread(() =>
                {
                    AlertDialog.Builder dlg = new AlertDialog.Builder(Activity);
                    dlg.SetTitle("Can not open url");
                    dlg.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    dlg.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
                    dlg.SetPositiveButton("OK", delegate (object ss, DialogClickEventArgs ee)
                    {
                    });
                    dlg.Show(); ;
                });
			}
		}
			
		/// <summary>
		/// Fills every progress view and text view from the selected day's data. It does nothing
		/// when the week holds no entry for SelectedDate.
		/// </summary>
		void SetProgress()
		{
			
			DailyDisplayData displayData = WeekDisplayData.GetDisplayDataForDay(SelectedDate);

			if (displayData != null)
			{
				var flower = new FlowerProgress(displayData);
				chart_progressBarMain.SetProgress(flower.StepsAngle);
				// Reaching CIRCLE_DEGREE means the goal is met, so the icon switches to the
				// achieved image and both text views turn white. Nothing resets them, because each
				// view is freshly inflated.
				if (flower.StepsAngle >= UserDefaultsHelper.CIRCLE_DEGREE)
				{
					stepsIcon.SetImageResource(Resource.Drawable.icon_steps_goal_achived);
					stepsLabel.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					chart_progressBarMainValue.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
				}
				chart_progressBarMainValue.Text = displayData.Steps.MeasurementValue.ToString();
				
				chartGoalValue.Text = displayData.Steps.GoalValue.ToString() + " steps"; 
				// Height falls back to zero when there is no current user, and that zero is passed
				// on to the distance calculation.
				decimal userHeight;
				DBUser user = DatabaseHelper.GetCurrentUser();
				if (user != null)
				{
					userHeight = DatabaseHelper.GetCurrentUser().Height;
				}
				else
				{
					userHeight = 0;
				}

				// The day's distance is derived from the step value and the user's height
				// truncated to an int.
				float distance2 = MeasurementsHelper.GetTotalDistance(Convert.ToInt32(flower.StepsValue), (int)userHeight);
				string measurementUnit = UserDefaultsHelper.GetMeasurementUnit();

				// Only the exact string "Imperial" selects imperial output; any other stored unit
				// shows kilometres.
				if(measurementUnit == "Imperial") 
				{
					string imperialDistance2 = MeasurementsHelper.GetImperialDistance(distance2);
					chartImageText.Text = "Crossed " + imperialDistance2 + "\n for the day";
				}else{
					// "0.#" keeps at most one decimal: 3.46 shows as "3.5" and 3.0 shows as "3".
					string metricDistance2 = distance2.ToString("0.#");
					chartImageText.Text = "Crossed " + metricDistance2 + " km\n for the day";
				}

				if(WeekDisplayData.UserAverageData != null)
				{
					// The percentages are skipped when the week has no goals. Otherwise they come
					// from integer division, so a WeekAverage of 7999 against an AverageGoal of
					// 10000 gives 799900 / 10000 = 79, shown as "79%". Values above 100 are
					// possible.
					if (AverageGoal > 0)
					{
						int weekAveragePrecentage = AverageGoal == 0 ? 0 : (WeekDisplayData.UserAverageData.AvgSteps.WeekAverage * 100) / AverageGoal;
						weekAveragePercentage.Text = weekAveragePrecentage.ToString() + "%";
						progressBarWeekAverage.SetProgress(FlowerProgress.GetArcPercentage(weekAveragePrecentage));

						int vsWeekBeforePrecentage = AverageGoal == 0 ? 0 : (WeekDisplayData.UserAverageData.AvgSteps.VSweekBefore * 100) / AverageGoal;
						vsWeekBeforePercentage.Text = vsWeekBeforePrecentage.ToString() + "%";
						vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage(vsWeekBeforePrecentage));
					}

					// The personal average, the best distance and the raw weekly values below are
					// filled even when the percentage block was skipped.
					personalAverageValue.Text = WeekDisplayData.UserAverageData.AvgSteps.PersonalAverage.ToString();


					// The personal best step count goes through the same height-based distance
					// conversion and unit choice as the day's distance.
					float distance = MeasurementsHelper.GetTotalDistance(WeekDisplayData.UserAverageData.AvgSteps.PersonalBest, (int)userHeight);
					if(measurementUnit == "Imperial") 
					{
						string imperialDistance = MeasurementsHelper.GetImperialDistance(distance);
						highestChartBottomValue.Text = imperialDistance;
					}else{
						string metricDistance = distance.ToString("0.#");
						highestChartBottomValue.Text = metricDistance + " km";
					}

					// These show raw step counts next to the percentage circles, e.g. "7999"
					// beside "79%".
					weekAverageValue.Text = WeekDisplayData.UserAverageData.AvgSteps.WeekAverage.ToString();
					vsWeekBeforeValue.Text = WeekDisplayData.UserAverageData.AvgSteps.VSweekBefore.ToString();
				}
			}
		}
	}
}
