/*
 * Works out a rounded chart maximum from a goal and shows up to five horizontal rows labelled with
 * evenly spaced values. The int constructor, NewInstance and UpdateBackgroundChartFragment run the
 * same steps. They round the goal's leading digits up and pass them to FindClosestDivisible, which
 * stores a divisor of 5, 4 or 3 in DevidedByValue. MaxValue then scales the result back to the
 * goal's size, and the scale is divided into Offset steps. OnActivityCreated and
 * UpdateBackgroundChartFragment read DevidedByValue to pick which rows show, then add Offset row
 * by row to fill the labels. The scale fields must be set before those layout passes run, and view
 * lookups succeed only once the fragment's view exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DalveTia
{
	public class BackgroundChartFragment : Fragment
	{
		/// <summary>
		/// Chart rows 1 to 5; which rows are visible depends on how many divisions the scale uses.
		/// </summary>
		private RelativeLayout relative1;
		private RelativeLayout relative2;
		private RelativeLayout relative3;
		private RelativeLayout relative4;
		private RelativeLayout relative5;
		/// <summary>
		/// Left labels of rows 1 to 5. Each write to one of these also writes the same text to its
		/// R twin, and the row 1 labels are never written here.
		/// </summary>
		private TextView lineText1;
		private TextView lineText2;
		private TextView lineText3;
		private TextView lineText4;
		private TextView lineText5;
		private TextView lineText1R;
		private TextView lineText2R;
		private TextView lineText3R;
		private TextView lineText4R;
		private TextView lineText5R;
		private int MaxChartValue;
		/// <summary>
		/// Number of equal divisions of MaxChartValue. Only FindClosestDivisible sets it, to 3, 4
		/// or 5; it stays 0 when no positive goal was given, and it selects the layout case.
		/// </summary>
		private int DevidedByValue;
		/// <summary>
		/// Running label value, reset to 0 before each layout pass and raised by Offset once per
		/// labelled row, so row 5 ends at (DevidedByValue - 1) * Offset.
		/// </summary>
		private int ChartValue;
		/// <summary>
		/// Spacing between labelled rows. It divides exactly, because MaxChartValue is a multiple
		/// of DevidedByValue times a power of ten.
		/// </summary>
		private int Offset;

		/// <summary>
		/// Leaves every scale field at 0, so the layout switch matches no case until a positive
		/// goal is applied.
		/// </summary>
		public BackgroundChartFragment()
		{
		}

		public BackgroundChartFragment(int MaxGoal)
		{
			// A goal of 0 or less skips the scale, leaving DevidedByValue at 0.
			if (MaxGoal > 0)
			{
				var MaxGoalLength = MaxGoal.ToString().Length;
				// The first digit, or the first two when the goal starts with 1 or has more than
				// two digits, is rounded up to a multiple of 5, 4 or 3 and then scaled back up by the
				// digits that were cut off. For 10000 that gives 10 and 5 lines of 2000; for 7 it gives
				// 8 and 4 lines of 2.
				var GoalDigit = Convert.ToInt32(MaxGoal.ToString().Substring(0, 1));
				if (GoalDigit == 1 && MaxGoalLength > 1) 
					GoalDigit = Convert.ToInt32(MaxGoal.ToString().Substring(0, 2));
				else if (MaxGoalLength > 2) 
					GoalDigit = Convert.ToInt32(MaxGoal.ToString().Substring(0, 2));
				// The length is taken before any increment, so a carry is absorbed below by using
				// the rounded value's own length. For 95: 9 gives 90, which is below 95, so 10 is
				// used; its divisor is 5, MaxValue(10, 2 - 1 + 2) gives 100, and Offset is 20.
				var GoalDigitLength = GoalDigit.ToString().Length;
				// If the leading digits, padded back to the goal's length, fall below the goal,
				// they are raised by one so the scale covers it. For 23: 2 gives 20, below 23, so
				// 3 is used, giving 30 with 3 divisions of 10.
				if (MaxValue(GoalDigit, MaxGoalLength) < MaxGoal)
					GoalDigit++;
				var ClosestDivisibleValue = FindClosestDivisible(GoalDigit);
				MaxChartValue = MaxValue(ClosestDivisibleValue, MaxGoalLength - GoalDigitLength + ClosestDivisibleValue.ToString().Length);
				// Depends on FindClosestDivisible having just set DevidedByValue; while that is
				// still 0, this division cannot run.
				Offset = MaxChartValue / DevidedByValue;
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Keeps this instance and its computed scale across activity recreation, instead of
			// rebuilding it through the empty constructor.
			RetainInstance = true;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		/// <summary>
		/// Same calculation as the int constructor, written onto an instance made with the empty
		/// constructor. The merged condition picks two leading digits in exactly the same cases.
		/// </summary>
		public static BackgroundChartFragment NewInstance(int MaxGoal)
		{
			var obj = new BackgroundChartFragment();
			if (MaxGoal > 0)
			{
				var MaxGoalLength = MaxGoal.ToString ().Length;
				var GoalDigit = Convert.ToInt32 (MaxGoal.ToString ().Substring (0, 1));
				if ((GoalDigit == 1 && MaxGoalLength > 1) || MaxGoalLength > 2)
					GoalDigit = Convert.ToInt32 (MaxGoal.ToString ().Substring (0, 2));
				var GoalDigitLength = GoalDigit.ToString ().Length;
				if (obj.MaxValue (GoalDigit, MaxGoalLength) < MaxGoal)
					GoalDigit++;
				var ClosestDivisibleValue = obj.FindClosestDivisible (GoalDigit);
				obj.MaxChartValue = obj.MaxValue (ClosestDivisibleValue, MaxGoalLength - GoalDigitLength + ClosestDivisibleValue.ToString ().Length);
				obj.Offset = obj.MaxChartValue / obj.DevidedByValue;
			}
			return obj;
		}

		/// <summary>
		/// Looks up views in the fragment's root View, so it only works after OnCreateView has
		/// returned. Any failure is swallowed and the fields keep their previous values.
		/// </summary>
		private void InitComponents()
		{
			try
			{
				relative1 = (RelativeLayout)View.FindViewById(Resource.Id.linear1);
				relative2 = (RelativeLayout)View.FindViewById(Resource.Id.linear2);
				relative3 = (RelativeLayout)View.FindViewById(Resource.Id.linear3);
				relative4 = (RelativeLayout)View.FindViewById(Resource.Id.linear4);
				relative5 = (RelativeLayout)View.FindViewById(Resource.Id.linear5);
				lineText1 = (TextView)View.FindViewById(Resource.Id.linetext1);
				lineText2 = (TextView)View.FindViewById(Resource.Id.linetext2);
				lineText3 = (TextView)View.FindViewById(Resource.Id.linetext3);
				lineText4 = (TextView)View.FindViewById(Resource.Id.linetext4);
				lineText5 = (TextView)View.FindViewById(Resource.Id.linetext5);
				lineText1R = (TextView)View.FindViewById(Resource.Id.linetextR1);
				lineText2R = (TextView)View.FindViewById(Resource.Id.linetextR2);
				lineText3R = (TextView)View.FindViewById(Resource.Id.linetextR3);
				lineText4R = (TextView)View.FindViewById(Resource.Id.linetextR4);
				lineText5R = (TextView)View.FindViewById(Resource.Id.linetextR5);
			}
			catch
			{
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.background_chart_layout, container, false);
		}

		/// <summary>
		/// Runs after OnCreateView, so the view lookup can succeed. It lays out the rows from the
		/// scale computed at construction; with DevidedByValue at 0, no case matches and the layout
		/// stays as inflated.
		/// </summary>
		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			InitComponents();
			ChartValue = 0;

			try
			{
				// check how many lines should be shown
				switch (DevidedByValue)
				{
					// Four divisions: row 4 is hidden, and rows 2, 3 and 5 get one, two and three
					// Offsets. For a goal of 7 (scale 8, Offset 2) that gives 2, 4, 6.
					case 4:
						relative4.Visibility = ViewStates.Gone;
						relative1.Visibility = ViewStates.Visible;
						relative2.Visibility = ViewStates.Visible;
						relative3.Visibility = ViewStates.Visible;
						relative5.Visibility = ViewStates.Visible;
						ChartValue += Offset;
						lineText2.Text = ChartValue.ToString();
						lineText2R.Text = ChartValue.ToString();
						ChartValue += Offset;
						lineText3.Text = ChartValue.ToString();
						lineText3R.Text = ChartValue.ToString();
						ChartValue += Offset;
						lineText5.Text = ChartValue.ToString();
						lineText5R.Text = ChartValue.ToString();
						break;

					// Three divisions: rows 3 and 4 are hidden, and rows 2 and 5 show one and two
					// Offsets, e.g. 10 and 20 for a goal of 23.
					case 3:
						relative4.Visibility = ViewStates.Gone;
						relative3.Visibility = ViewStates.Gone;
						relative1.Visibility = ViewStates.Visible;
						relative2.Visibility = ViewStates.Visible;
						relative5.Visibility = ViewStates.Visible;
						ChartValue += Offset;
						lineText2.Text = ChartValue.ToString();
						lineText2R.Text = ChartValue.ToString();
						ChartValue += Offset;
						lineText5.Text = ChartValue.ToString();
						lineText5R.Text = ChartValue.ToString();
						break;

					// Five divisions: every row is visible, and rows 2 to 5 show 2000, 4000, 6000,
					// 8000 for a goal of 10000.
					case 5:
						relative1.Visibility = ViewStates.Visible;
						relative2.Visibility = ViewStates.Visible;
						relative3.Visibility = ViewStates.Visible;
						relative4.Visibility = ViewStates.Visible;
						relative5.Visibility = ViewStates.Visible;
						ChartValue += Offset;
						lineText2.Text = ChartValue.ToString();
						lineText2R.Text = ChartValue.ToString();
						ChartValue += Offset;
						lineText3.Text = ChartValue.ToString();
						lineText3R.Text = ChartValue.ToString();
						ChartValue += Offset;
						lineText4.Text = ChartValue.ToString();
						lineText4R.Text = ChartValue.ToString();
						ChartValue += Offset;
						lineText5.Text = ChartValue.ToString();
						lineText5R.Text = ChartValue.ToString();
						break;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Chooses a divisor among 5, 4 and 3, stores it in DevidedByValue, and returns the next
		/// multiple of it at or above value. A divisor with remainder 0 is preferred; otherwise the
		/// one with the largest remainder wins, and ties go to the first match in enumeration
		/// order. For 7 the remainders are 2, 3, 1, so 4 is chosen and 8 returned; for 10 they are
		/// 0, 2, 1, so 5 is chosen and 10 returned.
		/// </summary>
		private int FindClosestDivisible(int value)
		{
			var dictionary = new Dictionary<int, int>();
			dictionary.Add(5, value % 5);
			dictionary.Add(4, value % 4);
			dictionary.Add(3, value % 3);
			var maxDivisible = dictionary.Select(div => div.Value).ToList().DefaultIfEmpty().Max();
			var minDivisible = dictionary.Select(div => div.Value).ToList().DefaultIfEmpty().Min();
			if (minDivisible == 0)
				DevidedByValue = dictionary.FirstOrDefault(div => div.Value == minDivisible).Key;
			else
				DevidedByValue = dictionary.FirstOrDefault(div => div.Value == maxDivisible).Key;

			return FindNextDivisibleValue(value, DevidedByValue);
		}

		/// <summary>
		/// Steps value up by one until it divides evenly, taking at most divisibleNum - 1 steps.
		/// </summary>
		private int FindNextDivisibleValue(int value, int divisibleNum)
		{
			while ((value % divisibleNum) != 0)
				value++;
			return value;
		}

		/// <summary>
		/// Multiplies by 10 until the value has length digits, e.g. 8 with length 4
		/// becomes 8000. A value that is already long enough is returned unchanged.
		/// </summary>
		private int MaxValue(int value, int length)
		{
			// value must be non-zero, because multiplying 0 never adds digits. Callers pass the
			// leading digits of a positive goal, which cannot be 0.
			if (value.ToString().Length < length)
			{
				while (value.ToString().Length != length)
					value *= 10;
			}
			return value;
		}

		/// <summary>
		/// Recomputes the scale for a new goal on an existing fragment and redraws the rows. Every
		/// field is zeroed first, so a goal of 0 or less matches no case and leaves the rows as
		/// they are. If this is called before the view exists, the failed lookups are swallowed and
		/// nothing is redrawn.
		/// </summary>
		public void UpdateBackgroundChartFragment(int MaxGoal)
		{
			InitComponents();
			MaxChartValue = 0;
			DevidedByValue = 0;
			ChartValue = 0;
			Offset = 0;
			if(MaxGoal > 0)
			{
				var MaxGoalLength = MaxGoal.ToString().Length;
				var GoalDigit = Convert.ToInt32(MaxGoal.ToString().Substring(0, 1));
				if (GoalDigit == 1 && MaxGoalLength > 1) 
					GoalDigit = Convert.ToInt32(MaxGoal.ToString().Substring(0, 2));
				else if (MaxGoalLength > 2) 
					GoalDigit = Convert.ToInt32(MaxGoal.ToString().Substring(0, 2));
				var GoalDigitLength = GoalDigit.ToString().Length;
				if (MaxValue(GoalDigit, MaxGoalLength) < MaxGoal)
					GoalDigit++;
				var ClosestDivisibleValue = FindClosestDivisible(GoalDigit);
				MaxChartValue = MaxValue(ClosestDivisibleValue, MaxGoalLength - GoalDigitLength + ClosestDivisibleValue.ToString().Length);
				Offset = MaxChartValue / DevidedByValue;
			}
			try
			{
				// check how many lines should be shown
				switch (DevidedByValue)
				{
				// Only rows 3 and 4 change visibility between layouts, so only they are toggled
				// here; rows 1, 2 and 5 keep their current visibility.
				case 4:
					relative4.Visibility = ViewStates.Gone;
					relative3.Visibility = ViewStates.Visible;
					ChartValue += Offset;
					lineText2.Text = ChartValue.ToString();
					lineText2R.Text = ChartValue.ToString();
					ChartValue += Offset;
					lineText3.Text = ChartValue.ToString();
					lineText3R.Text = ChartValue.ToString();
					ChartValue += Offset;
					lineText5.Text = ChartValue.ToString();
					lineText5R.Text = ChartValue.ToString();
					break;

				case 3:
					relative4.Visibility = ViewStates.Gone;
					relative3.Visibility = ViewStates.Gone;
					ChartValue += Offset;
					lineText2.Text = ChartValue.ToString();
					lineText2R.Text = ChartValue.ToString();
					ChartValue += Offset;
					lineText5.Text = ChartValue.ToString();
					lineText5R.Text = ChartValue.ToString();
					break;

				case 5:
					relative3.Visibility = ViewStates.Visible;
					relative4.Visibility = ViewStates.Visible;
					ChartValue += Offset;
					lineText2.Text = ChartValue.ToString();
					lineText2R.Text = ChartValue.ToString();
					ChartValue += Offset;
					lineText3.Text = ChartValue.ToString();
					lineText3R.Text = ChartValue.ToString();
					ChartValue += Offset;
					lineText4.Text = ChartValue.ToString();
					lineText4R.Text = ChartValue.ToString();
					ChartValue += Offset;
					lineText5.Text = ChartValue.ToString();
					lineText5R.Text = ChartValue.ToString();
					break;
				}
			}
			catch
			{
			}
		}
	}
}
