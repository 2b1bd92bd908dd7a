using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;

namespace DalveTia
{
	/// <summary>
	/// Main fragment of ChartActivity: a pager of week date pickers, one DatePickerChartFragment
	/// per week from the registration date, above the container where the picked day's chart is
	/// shown, and the edit button the hydration chart uses. The pager is set up the way
	/// DashboardFragment sets up its own.
	/// </summary>
	public class ChartMainFragment : Fragment
	{
		public ViewPager _viewPager;
		public DatePickerChartAdapter dpAdapter;
		/// <summary>
		/// Hidden until DatePickerChartFragment shows it for today's hydration chart and wires its
		/// click.
		/// </summary>
		public View editOnChart;

		public View rootView;
		public Context parent;

		public ChartMainFragment()
		{
		}

		public static ChartMainFragment NewInstance(Context context)
		{
			return new ChartMainFragment { parent = context };
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			rootView = inflater.Inflate(Resource.Layout.chart_main_fragment, container, false);
			return rootView;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			// Covers instances created through the empty constructor, where NewInstance never set
			// parent.
			if (parent == null)
			{
				parent = Activity;
			}

			editOnChart = rootView.FindViewById(Resource.Id.editOnChart);
			editOnChart.Visibility = ViewStates.Invisible;

			_viewPager = rootView.FindViewById<ViewPager>(Resource.Id.chartPager);
			dpAdapter = new DatePickerChartAdapter(Activity.FragmentManager, parent);
			_viewPager.Adapter = dpAdapter;

			// Opens on the week that holds the selected day; a day outside the weeks (before the
			// registration or after today) opens the last week.
			var selectedDate = (parent as ChartActivity).selectedDate;
			int position = dpAdapter.datePickerWeeks.FindIndex(week => DatePickerWeek.GetDayPosition(selectedDate, week) >= 0);
			_viewPager.SetCurrentItem(position >= 0 ? position : dpAdapter.numberOfWeeks - 1, false);
		}
	}
}
