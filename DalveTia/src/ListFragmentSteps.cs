/*
 * Fragment card showing a steps value and percentage for one day, with a small steps chart drawn
 * over a background chart inside it. OnActivityCreated finds the text views, creates or
 * reinitializes the two chart fragments, puts them in chartFrame and fills the text. resetValues
 * passes a new day to the existing charts. Tapping the card opens ChartActivity for the Steps
 * chart of that day.
 */
using System;

using Android.OS;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Content;

namespace DalveTia
{
	public class ListFragmentSteps : Fragment
	{

	    DateTime dyOfWeek;
		FlowerProgress progress;
		TextView stepsListNumber;
		TextView stepsListPercentage;
		SmallStepsChartFragment fragment;
		BackgroundChartFragment backgroundChart; 

		public static ListFragmentSteps NewInstance(DateTime day, FlowerProgress prog){

			return new ListFragmentSteps {dyOfWeek = day, progress = prog};
		}

		public void resetValues(DateTime day, FlowerProgress prog){
			this.dyOfWeek = day;
			this.progress = prog;

			// The steps chart is updated only once it has a view; the background chart then gets
			// MaxStepsPerHour as read after that update.
			if (this.fragment != null && this.fragment.View != null) {
				this.fragment.UpdateSmallStepsChartFragment(dyOfWeek);
			}

			if (this.fragment != null && this.backgroundChart != null) {
				this.backgroundChart.UpdateBackgroundChartFragment(this.fragment.MaxStepsPerHour);
			}
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.Fragmnet_Steps_List, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			stepsListNumber = (TextView) View.FindViewById (Resource.Id.textViewStepsListNumber);
			stepsListPercentage = (TextView) View.FindViewById (Resource.Id.textViewStepsListPercentage);

			// A year of 1 is default(DateTime), meaning no day was set, for example when the
			// fragment was not made by NewInstance, so today is used.
			if (dyOfWeek.Year == 1) {
				dyOfWeek = DateTime.Now;
			}

			// On re-creation the existing steps chart is reinitialized for the day rather than
			// replaced, and the background chart is kept as it is.
			if (fragment == null) {
				fragment = SmallStepsChartFragment.NewInstance (dyOfWeek);
			} else {
				fragment.InitializeComponents (dyOfWeek);
			}

			if (backgroundChart == null) {
				backgroundChart = BackgroundChartFragment.NewInstance (fragment.MaxStepsPerHour);
			}


			// Replace empties chartFrame and adds the background chart, then the steps chart is
			// added after it in the same container so it is drawn on top. CommitAllowingStateLoss
			// lets the commit proceed even after the activity saved its state.
			Activity.FragmentManager.BeginTransaction ().Replace (Resource.Id.chartFrame, backgroundChart).Add (Resource.Id.chartFrame, fragment).CommitAllowingStateLoss ();

			View.Click += ListFragmentClick;

			SetValues ();
		}

		private void ListFragmentClick(object sender, EventArgs e)
		{
			var intent = new Intent(Activity,  typeof(ChartActivity));
			intent.PutExtra("dayOfWeek",""+ dyOfWeek);
			intent.PutExtra("chartName","Steps");

			StartActivity(intent);

			GoogleAnalyticsHelper.SendUXClickEvent(Activity, "ListFragmentStepsClick");
		}
			
		public void SetValues(){

			if (!IsAdded)
				return;

			if(progress == null)
			{
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress(dyOfWeek);
			}

			stepsListNumber.Text = ""+ progress.StepsValue;			
			stepsListPercentage.Text = progress.StepsPercent + "%";
		}
	}
}
