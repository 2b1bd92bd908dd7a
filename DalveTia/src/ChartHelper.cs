/*
 * Holds static helpers shared by the chart screens. SetCharts sizes each bar's goal and value
 * layouts against a rounded chart maximum from GetMaxChartValue. AddDaysToCalendar labels seven
 * day columns with a short month and day. The ShowBarChartFragment variants add a background chart
 * and a chart fragment to the content frame in one transaction. GetMaxChartValue rounds a maximum
 * up to a value whose leading digits divide by 5, 4 or 3.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Util;
using GalriVel;
using Android.Graphics;

namespace DalveTia
{
	public class ChartHelper
	{
		private int maxBarHEight;
		public ChartHelper (int maxBarHEight)
		{
			this.maxBarHEight = maxBarHEight;
		}

		public static void SetCharts(Android.Views.View rootView, BarChart barChart)
		{
			// A scale of 0, returned for a maximum of 0, would divide by zero, so in that case
			// every bar is collapsed to height 0 below.
			int maxChartValue = ChartHelper.GetMaxChartValue(Convert.ToInt32(barChart.MaxGoalAndValue()));
			foreach (OneBarChart oneBarChartMainMenu in barChart.BarCharts)
			{
				var chartMaxbarHeight = barChart.MaxBarHeight;
				if (maxChartValue != 0) {
					// Heights are proportional to the rounded scale. For example, a goal of 2000
					// on a scale of 3000 with a 300-pixel bar gives 200.
					oneBarChartMainMenu.GoalLayout.LayoutParameters.Height = Convert.ToInt32(oneBarChartMainMenu.GoalValue / GetMaxChartValue(Convert.ToInt32(barChart.MaxGoalAndValue())) * chartMaxbarHeight);
					oneBarChartMainMenu.PercentageLayout.LayoutParameters.Height = Convert.ToInt32(oneBarChartMainMenu.MesurementValue / GetMaxChartValue(Convert.ToInt32(barChart.MaxGoalAndValue())) * chartMaxbarHeight);
				}
				else {
					oneBarChartMainMenu.GoalLayout.LayoutParameters.Height = 0;
					oneBarChartMainMenu.PercentageLayout.LayoutParameters.Height = 0;
				}
			}
		}

		/// <summary>
		/// Labels columns from the first seven DisplayData entries; fewer than seven throws an
		/// index exception.
		/// </summary>
		public static void AddDaysToCalendar(Android.Views.View rootView,WeeklyDisplayData weekDispData)
		{
			var dayOfWeek1 = rootView.FindViewById<TextView>(Resource.Id.categories_day1);
			var dayOfWeek2 = rootView.FindViewById<TextView>(Resource.Id.categories_day2);
			var dayOfWeek3 = rootView.FindViewById<TextView>(Resource.Id.categories_day3);
			var dayOfWeek4 = rootView.FindViewById<TextView>(Resource.Id.categories_day4);
			var dayOfWeek5 = rootView.FindViewById<TextView>(Resource.Id.categories_day5);
			var dayOfWeek6 = rootView.FindViewById<TextView>(Resource.Id.categories_day6);
			var dayOfWeek7 = rootView.FindViewById<TextView>(Resource.Id.categories_day7);
			dayOfWeek1.Text = GetDateShortStr (weekDispData.DisplayData [0].dayOfWeek);
			dayOfWeek2.Text = GetDateShortStr (weekDispData.DisplayData [1].dayOfWeek);
			dayOfWeek3.Text = GetDateShortStr (weekDispData.DisplayData [2].dayOfWeek);
			dayOfWeek4.Text = GetDateShortStr (weekDispData.DisplayData [3].dayOfWeek);
			dayOfWeek5.Text = GetDateShortStr (weekDispData.DisplayData [4].dayOfWeek);
			dayOfWeek6.Text = GetDateShortStr (weekDispData.DisplayData [5].dayOfWeek);
			dayOfWeek7.Text = GetDateShortStr (weekDispData.DisplayData [6].dayOfWeek);
		}

		static string GetDateShortStr(DateTime date)
		{
			// Keeps the first three characters of the current culture's full month name, so "March
			// 5" becomes "Mar 5".
			var monthStr = date.ToString ("MMMM").Substring (0, 3);
			var dayStr = date.Day.ToString ();
			return monthStr + " " + dayStr;
		}

		/// <summary>
		/// Adds the background chart before the chart fragment in the same transaction, so the
		/// chart comes after it in the container. The transaction is skipped while the activity is
		/// finishing or destroyed. CommitAllowingStateLoss lets the commit run even after state was
		/// saved, at the risk of the change not being restored.
		/// </summary>
		public static void ShowBarChartFragment(Activity activity, Fragment fragment)
		{
			BackgroundChartFragment chartFrag = new BackgroundChartFragment();
			if (activity != null && !activity.IsFinishing && !activity.IsDestroyed && activity.FragmentManager != null) 
			{
				activity.FragmentManager.BeginTransaction()
					.Add(Resource.Id.contentFrame, chartFrag)
					.Add(Resource.Id.contentFrame, fragment).CommitAllowingStateLoss();
				
			}
		}
		public static void ShowBarChartFragment(Activity activity, Fragment fragment, int maxGoal)
		{
			BackgroundChartFragment chartFrag = BackgroundChartFragment.NewInstance (maxGoal);
			if (activity != null && !activity.IsFinishing && !activity.IsDestroyed && activity.FragmentManager != null) 
			{
				activity.FragmentManager.BeginTransaction()
					.Add(Resource.Id.contentFrame, chartFrag)
					.Add(Resource.Id.contentFrame, fragment).CommitAllowingStateLoss();

			}
		}
		/// <summary>
		/// Same as the overload above that takes maxGoal; both scale the background with
		/// BackgroundChartFragment.NewInstance.
		/// </summary>
		public static void ShowHourlyBarChartFragment(Activity activity, Fragment fragment, int maxGoal)
		{
			BackgroundChartFragment chartFrag = BackgroundChartFragment.NewInstance (maxGoal);
			if (activity != null && !activity.IsFinishing && !activity.IsDestroyed && activity.FragmentManager != null) 
			{
				activity.FragmentManager.BeginTransaction()
					.Add(Resource.Id.contentFrame, chartFrag)
					.Add(Resource.Id.contentFrame, fragment).CommitAllowingStateLoss();

			}
		}
		/// <summary>
		/// Gets the max chart value.
		/// Sets the max value on chart = 5 or value which 
		/// can completely divide on 3 parts.
		/// </summary>
		/// <returns>The max chart value.</returns>
		/// <param name="MaxGoalAndValue">Max goal and value.</param>
		public static int GetMaxChartValue(int MaxGoalAndValue)
		{

			// Counts digits, for example 2650 has 4.
			int lenghtVal = MaxGoalAndValue.ToString().Length;
			int maxChart = Convert.ToInt32(MaxGoalAndValue.ToString().Substring(0, 1));
			// Keeps two leading digits when the first digit is 1 with more digits following, or
			// when the number has three or more digits. So 2650 gives 26, 17 gives 17, 45 gives 4
			// and 8 gives 8.
			if ((maxChart == 1 && lenghtVal > 1) || lenghtVal>2) {
				maxChart = Convert.ToInt32(MaxGoalAndValue.ToString().Substring(0, 2));						
			}
			// Digits cut off by the truncation. If any of them is non-zero, the kept part rounds
			// up. For example, 2650 drops "50", so 26 becomes 27, and 45 drops "5", so 4 becomes
			// 5.
			int droppedDigits = lenghtVal - maxChart.ToString().Length;
			if (droppedDigits > 0 && Convert.ToInt32(MaxGoalAndValue.ToString().Substring(lenghtVal - droppedDigits)) != 0) {
				maxChart += 1;
			}
			// Records the kept value's remainder for each candidate divisor, added in the order 5,
			// 4, 3. For 27 that is {5:2, 4:3, 3:0}.
			var rez = new Dictionary <int, int>();
			rez.Add(5,maxChart % 5);
			rez.Add(4, maxChart % 4);
			rez.Add(3, maxChart % 3);
			// The dictionary always has three entries, so DefaultIfEmpty never applies.
			var minDivisible = rez.Select(div => div.Value).ToList().DefaultIfEmpty(0).Min();
			var maxDivisible = rez.Select(div => div.Value).ToList().DefaultIfEmpty(0).Max();

			int keyOfMinDiv = 0;
			// Prefers the first divisor that already divides evenly (3 for 27). Otherwise it takes
			// the one with the largest remainder: for 7, {5:2, 4:3, 3:1} picks 4.
			if (minDivisible == 0) {
				keyOfMinDiv = rez.FirstOrDefault (div => div.Value == minDivisible).Key;
			} else {
				keyOfMinDiv = rez.FirstOrDefault (div => div.Value == maxDivisible).Key;
			}
			var max = maxChart;
			// Rounds up to a multiple of the chosen divisor. 27 stays 27, 7 becomes 8, and 0 stays
			// 0.
			while (max % keyOfMinDiv != 0) {
				max += 1;
			}
			// Restores the original magnitude by powers of ten, e.g. 25 with two dropped digits becomes 2500.
			for (int i = 0; i < droppedDigits; i++) {
				max *= 10;
			}

			return max;
		}
	}
}
