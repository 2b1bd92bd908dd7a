/*
 * Six Android fragments each show one weekly bar chart, and they differ only in the layout they
 * inflate and the chart type they build. A caller creates one through its static NewInstance with
 * a WeeklyDisplayData, which is kept in a public field. OnCreateView inflates the layout.
 * OnActivityCreated then builds the chart over that view, hands view and chart to
 * ChartHelper.SetCharts, and starts the bar animation through AnimationHelper. The built chart
 * stays in the public BChart field.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace DalveTia
{
	/// <summary>
	/// Sleep variant: inflates FragmentBarSleep and draws a SleepBarChart.
	/// </summary>
	public class SleepBarFragment: Android.App.Fragment
	{
		/// <summary>
		/// Set only by NewInstance or by a caller. The parameterless constructor leaves it null,
		/// and OnActivityCreated passes it to the chart as it stands.
		/// </summary>
		public WeeklyDisplayData WeekDisplayData;
		public BarChart BChart;

		public SleepBarFragment ()
		{
		}

		/// <summary>
		/// The object initializer assigns the data before any lifecycle callback runs, so
		/// OnActivityCreated sees it.
		/// </summary>
		public static SleepBarFragment NewInstance (WeeklyDisplayData weekDispData) {
			return new SleepBarFragment { WeekDisplayData = weekDispData };
		}

		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			// Passing false leaves attaching to the fragment manager, which adds the returned view
			// to container itself.
			return inflater.Inflate (Resource.Layout.FragmentBarSleep, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			// View is the layout returned by OnCreateView, so the chart can only be built after
			// that has run. It is built before SetCharts and the animation, because both take it.
			BChart = new SleepBarChart (View, WeekDisplayData);
			ChartHelper.SetCharts (View, BChart);
			AnimationHelper.AnimateBarCharts (this.Activity, BChart);
		}
	}

	/// <summary>
	/// Steps variant: FragmentBarSteps layout with a StepsBarChart, on the same lifecycle as the
	/// sleep fragment.
	/// </summary>
	public class StepsBarFragment: Android.App.Fragment
	{
		public WeeklyDisplayData WeekDisplayData;
		public BarChart BChart;

		public StepsBarFragment ()
		{
		}

		public static StepsBarFragment NewInstance (WeeklyDisplayData weekDispData) {
			return new StepsBarFragment { WeekDisplayData = weekDispData };
		}

		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.FragmentBarSteps, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			BChart = new StepsBarChart (View, WeekDisplayData);
			ChartHelper.SetCharts (View, BChart);
			AnimationHelper.AnimateBarCharts (this.Activity, BChart);
		}
	}

	/// <summary>
	/// Weight variant: FragmentBarWeight layout with a WeightBarChart.
	/// </summary>
	public class WeightBarFragment: Android.App.Fragment
	{
		public WeeklyDisplayData WeekDisplayData;
		public BarChart BChart;

		public WeightBarFragment ()
		{
		}

		public static WeightBarFragment NewInstance (WeeklyDisplayData weekDispData) {
			return new WeightBarFragment { WeekDisplayData = weekDispData };
		}

		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.FragmentBarWeight, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			BChart = new WeightBarChart (View, WeekDisplayData);
			ChartHelper.SetCharts (View, BChart);
			AnimationHelper.AnimateBarCharts (this.Activity, BChart);
		}
	}

	/// <summary>
	/// Calories variant: FragmentBarCalories layout with a CaloriesBarChart.
	/// </summary>
	public class CaloriesBarFragment: Android.App.Fragment
	{
		public WeeklyDisplayData WeekDisplayData;
		public BarChart BChart;

		public CaloriesBarFragment ()
		{
		}

		public static CaloriesBarFragment NewInstance (WeeklyDisplayData weekDispData) {
			return new CaloriesBarFragment { WeekDisplayData = weekDispData };
		}

		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.FragmentBarCalories, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			BChart = new CaloriesBarChart (View, WeekDisplayData);
			ChartHelper.SetCharts (View, BChart);
			AnimationHelper.AnimateBarCharts (this.Activity, BChart);
		}
	}

	/// <summary>
	/// Hydration variant: FragmentBarHydration layout with a HydrationBarChart.
	/// </summary>
	public class HydrationBarFragment: Android.App.Fragment
	{
		public WeeklyDisplayData WeekDisplayData;
		public BarChart BChart;

		public HydrationBarFragment ()
		{
		}

		public static HydrationBarFragment NewInstance (WeeklyDisplayData weekDispData) {
			return new HydrationBarFragment { WeekDisplayData = weekDispData };
		}

		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.FragmentBarHydration, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			BChart = new HydrationBarChart (View, WeekDisplayData);
			ChartHelper.SetCharts (View, BChart);
			AnimationHelper.AnimateBarCharts (this.Activity, BChart);
		}
	}

	/// <summary>
	/// Activity variant: FragmentBarActivity layout with an ActivityBarChart.
	/// </summary>
	public class ActivityBarFragment: Android.App.Fragment
	{
		public WeeklyDisplayData WeekDisplayData;
		public BarChart BChart;

		public ActivityBarFragment ()
		{
		}

		public static ActivityBarFragment NewInstance (WeeklyDisplayData weekDispData) {
			return new ActivityBarFragment { WeekDisplayData = weekDispData };
		}

		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.FragmentBarActivity, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			BChart = new ActivityBarChart (View, WeekDisplayData);
			ChartHelper.SetCharts (View, BChart);
			AnimationHelper.AnimateBarCharts (this.Activity, BChart);
		}
	}
}
