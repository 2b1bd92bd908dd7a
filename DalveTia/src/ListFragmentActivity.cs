/*
 * Fragment card showing an activity value and its percentage for one day, both taken from a
 * FlowerProgress; tapping it opens ChartActivity for the Activity chart of that day. NewInstance
 * or resetValues sets the day and progress fields, and SetValues copies them into the text views
 * once the view exists.
 */
using System;

using Android.OS;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Content;

namespace DalveTia
{
	public class ListFragmentActivity : Fragment
	{
		DateTime dyOfWeek;
		FlowerProgress progress;
		TextView activityListNumber;
		TextView activityListPercentage;

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Keeps this object across configuration changes, so dyOfWeek and progress, which are
			// plain fields, survive rotation.
			RetainInstance = true;
		}

		public static ListFragmentActivity NewInstance(DateTime day, FlowerProgress prog){

			return new ListFragmentActivity {dyOfWeek = day, progress = prog};
		}

		/// <summary>
		/// Only stores the values; SetValues must be called afterwards for the text to change.
		/// </summary>
		public void resetValues(DateTime day, FlowerProgress prog){
			this.dyOfWeek = day;
			this.progress = prog;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.Fragmnet_Activity_List, container, false);

			activityListNumber = (TextView) view.FindViewById (Resource.Id.textViewActivityListNumber);
			activityListPercentage = (TextView) view.FindViewById (Resource.Id.textViewActivityListPercentage);

			view.Click += ListFragmentClick;

			SetValues ();

			return view;
		}

		private void ListFragmentClick(object sender, EventArgs e)
		{
			var intent = new Intent(Activity,  typeof(ChartActivity));
			// The day is sent as DateTime.ToString output, so its format follows the current
			// culture.
			intent.PutExtra("dayOfWeek",""+ dyOfWeek);
			intent.PutExtra("chartName","Activity");

			StartActivity(intent);

			GoogleAnalyticsHelper.SendUXClickEvent(Activity, "ListFragmentActivityClick");
		}

		public void SetValues(){

			// Skips the update while the fragment is not attached; a null progress then falls back
			// to today's figures.
			if (!IsAdded)
				return;

			if(progress == null)
			{
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress(dyOfWeek);
			}

			activityListNumber.Text = ""+ progress.ActivityValue;			
			activityListPercentage.Text = progress.ActivityPercent + "%";
		}
	}
}
