/*
 * Shows one day's calories burned and its percentage from a FlowerProgress in a list item. Tapping
 * the item opens ChartActivity on the "Calories" chart for that day. NewInstance or resetValues
 * supplies the day and progress, and SetValues writes them into the text views, falling back to
 * today's progress when none was given.
 */
using System;
using Android.App;
using Android.Views;
using Android.OS;                                 
using Android.Widget;
using Android.Content;
using GalriVel;
using DalveTia;

namespace DalveTia
{
    public class ListFragmentCalories :  Fragment
    {
        #region Private fields
        
		DateTime dyOfWeek;

		FlowerProgress progress;

		TextView caloriesListNumber;
		TextView caloriesListPercentage;
        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // RetainInstance keeps this instance, with its day and progress fields, across
            // configuration changes instead of recreating it without them.
            RetainInstance = true;
        }

		public static ListFragmentCalories NewInstance(DateTime day, FlowerProgress prog)
        {

            ListFragmentCalories fragment = new ListFragmentCalories();
			fragment.dyOfWeek = day;
			fragment.progress = prog;
		
            return fragment;
        }

		/// <summary>
		/// Only stores the new day and progress; the text views change the next time SetValues
		/// runs.
		/// </summary>
		public void resetValues(DateTime day, FlowerProgress prog)
        {
			dyOfWeek = day;
			progress = prog;
        }

        #region overides
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

			View v = inflater.Inflate(Resource.Layout.CaloriesListItem, container, false);

			caloriesListNumber = (TextView)v.FindViewById(Resource.Id.caloriesListNumber);
			caloriesListPercentage = (TextView)v.FindViewById(Resource.Id.caloriesListPercentage);

			v.Click += ListFragmentClick;

			SetValues();

            return v;
        }

        #endregion
        private void ListFragmentClick(object sender, EventArgs e)
        {
			Intent intent = new Intent(Activity, typeof(ChartActivity));
			// The day is passed as DateTime.ToString text in the current culture's format.
			intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra("chartName", "Calories");
			StartActivity(intent);
			GoogleAnalyticsHelper.SendUXClickEvent(Activity, "ListFragmentCaloriesClick");
        }

		#region Private Methods
		public void SetValues()
		{
            // Without an attached activity there is nothing to show, so the call is ignored.
            if (!IsAdded)
            {
                return;
            }

			if (progress == null)
			{
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress(dyOfWeek);
			}

				caloriesListNumber.Text = progress.CaloriesBurnedValue + " Cal";
                caloriesListPercentage.Text = progress.CaloriesPercent.ToString() + "%";

			
		}



		#endregion
	}

}
