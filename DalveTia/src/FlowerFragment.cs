/*
 * Shows six progress circles and their figures for one FlowerProgress and opens a chart screen
 * when a circle is tapped. NewInstance stores the progress object. OnCreateView inflates the
 * layout, colours each circle, sets its angle, hooks click handlers if allowed, and then fills the
 * text views through SetupComponents. OnResume repaints the circles from the same progress object,
 * so it depends on the circle fields bound in OnCreateView. Each click handler starts
 * ChartActivity with the chart name and dayOfWeek extras, then logs an analytics click event.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;


namespace DalveTia
{
	public class FlowerFragment : Fragment
	{
		/// <summary>
		/// Must be set before the view is created; without it OnCreateView and OnResume draw
		/// nothing. NewInstance sets it.
		/// </summary>
		public FlowerProgress progress;
		
		View rootView;
		TextView activeHours;
		TextView sleepHours;
		TextView caloriesNumber;
		TextView stepsNumber;
		TextView hydrationNumber;
		TextView weightNumber;
		TextView myResultsNumber;
		TextView weightLabel;
		TextView hydrationLabel;
		ProgressCircleSmall progressBarSleep;
		ProgressCircleSmall progressBarCalories;
		ProgressCircleSmall progressBarHydration;
		ProgressCircleSmall progressBarWeight;
		ProgressCircleSmall progressBarActivity;
		ProgressCircleSmall progressBarSteps;
		/// <summary>
		/// Its ToString is sent as the dayOfWeek extra by every click handler.
		/// </summary>
		private DateTime dyOfWeek;
		/// <summary>
		/// Handlers are attached in OnCreateView only when this is true; as a bool field it starts
		/// false.
		/// </summary>
		bool clickable;
		
		public FlowerFragment()
		{
			
		}
		 /// <summary>
		 /// Sets only progress through an object initializer, so clickable keeps its default of
		 /// false.
		 /// </summary>
		 public static FlowerFragment NewInstance(FlowerProgress inputProgress)
        {
			return new FlowerFragment { progress = inputProgress};
		}
		
		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment manager adds the returned view to the
			// container itself.
			rootView = inflater.Inflate (Resource.Layout.Flower, container, false);
			// A fragment the system recreated with the bare constructor has no progress; its
			// bare layout is returned.
			if (progress == null)
			{
				return rootView;
			}
			
			progressBarSleep = rootView.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarSleep);
			progressBarSleep.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_sleep));
			progressBarSleep.SetProgress(progress.SleepTimeAngle);

			progressBarCalories = rootView.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarCalories);
			progressBarCalories.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_calories));
			progressBarCalories.SetProgress(progress.CaloriesAngle);

			
			progressBarHydration = rootView.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarHydration);
			progressBarHydration.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_hydration));
			progressBarHydration.SetProgress(progress.HydrationAngle);


			progressBarWeight = rootView.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarWeight);
			progressBarWeight.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_weight));
			progressBarWeight.SetProgress(progress.WeightAngle);
			
			progressBarActivity = rootView.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarActivity);
			progressBarActivity.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_activity));
			progressBarActivity.SetProgress(progress.ActivityAngle);

			
			progressBarSteps = rootView.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarSteps);
			progressBarSteps.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_steps));
			progressBarSteps.SetProgress(progress.StepsAngle);
			
			// Handlers go onto the circles of the view just inflated, so a recreated view gets its
			// own single set rather than stacking on the old ones.
			if (clickable)
			{
					progressBarSleep.Click += SleepFlowerClick;
					progressBarCalories.Click += CaloriesFlowerClick;
					progressBarHydration.Click += HydrationFlowerClick;
					progressBarWeight.Click += WeightFlowerClick;
					progressBarActivity.Click += ActivityFlowerClick;
					progressBarSteps.Click += StepsFlowerClick;
			}
			// Must run after rootView is assigned, since InitializeView looks its text views up
			// there.
			SetupComponents();
			return rootView;
		}
		
		/// <summary>
		/// Repaints every circle from progress so that changes made to the shared FlowerProgress
		/// since the view was built show when the screen returns. The null check matches the early
		/// return in OnCreateView, where the circle fields are never bound.
		/// </summary>
		public override void OnResume ()
		{
			base.OnResume ();
			if (progress == null)
			{
				return;
			}
			progressBarSleep.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_sleep));
			progressBarSleep.SetProgress(progress.SleepTimeAngle);
			
			progressBarCalories.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_calories));
			progressBarCalories.SetProgress(progress.CaloriesAngle);
			
			
			progressBarHydration.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_hydration));
			progressBarHydration.SetProgress(progress.HydrationAngle);

			
			progressBarWeight.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_weight));
			progressBarWeight.SetProgress(progress.WeightAngle);
			
			progressBarActivity.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_activity));
			progressBarActivity.SetProgress(progress.ActivityAngle);

			
			progressBarSteps.SetMainColor(Resources.GetColor(Resource.Color.color_progress_circle_progress_steps));
			progressBarSteps.SetProgress(progress.StepsAngle);

		}
		
		/// <summary>
		/// Order matters: SetComponentsText writes through the fields that InitializeView fills,
		/// and running it first would hit null views.
		/// </summary>
		public void SetupComponents()
		{
			InitializeView();
			
			SetComponentsText();
		}
		
		void InitializeView()
		{
			activeHours = rootView.FindViewById<TextView>(Resource.Id.flower_activity);
			sleepHours = rootView.FindViewById<TextView>(Resource.Id.flower_sleep);
			caloriesNumber = rootView.FindViewById<TextView>(Resource.Id.flower_calories);
			stepsNumber= rootView.FindViewById<TextView>(Resource.Id.flower_steps);
			hydrationNumber = rootView.FindViewById<TextView>(Resource.Id.flower_hydration);
			weightNumber = rootView.FindViewById<TextView>(Resource.Id.flower_weight);
			weightLabel = rootView.FindViewById<TextView>(Resource.Id.flower_weight_value);
			hydrationLabel = rootView.FindViewById<TextView>(Resource.Id.flower_hydration_value);
		}

		void SetComponentsText()
		{
			activeHours.Text = progress.ActivityValue;
			sleepHours.Text = progress.SleepTimeValue;
			caloriesNumber.Text = progress.CaloriesBurnedValue;
			stepsNumber.Text = progress.StepsValue;
			// Hydration is shown as a whole number. When the value is a fractional number,
			// Convert.ToInt32 rounds halves to even, for example 2.5 to 2 and 3.5 to 4.
			hydrationNumber.Text = Convert.ToInt32(progress.HydrationValue).ToString();
			weightNumber.Text = progress.WeightValue;
			// Any setting other than exactly "Imperial", including null, gives the metric labels
			// kg and ml.
			weightLabel.Text = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? "lbs" : "kg";
			hydrationLabel.Text = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? "oz" : "ml";
		}
		
				/// <summary>
				/// All six click handlers share one shape and differ only in the chartName extra
				/// and the analytics event name. The chart starts before the event is sent, so a
				/// failure while logging does not stop the chart from opening.
				/// </summary>
				private void ActivityFlowerClick(object sender, EventArgs e)
				{
					 var myIntent = new Intent(Activity, typeof(ChartActivity));
					   // Both extras are strings; ChartActivity receives the day as DateTime text,
					   // not as a day index.
					   myIntent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
						myIntent.PutExtra ("chartName", "Activity");
	           StartActivity(myIntent);
					   GoogleAnalyticsHelper.SendUXClickEvent(Activity, "ActivityFlowerClick");
					
				}
			
				private void CaloriesFlowerClick(object sender, EventArgs e)
				{ 
					 var myIntent = new Intent(Activity, typeof(ChartActivity));
					   myIntent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
					   myIntent.PutExtra ("chartName", "Calories");
	           StartActivity(myIntent);
					   GoogleAnalyticsHelper.SendUXClickEvent(Activity, "CaloriesFlowerClick");
				
				}
				
				public void HydrationFlowerClick(object sender, EventArgs e)
				{
					 var myIntent = new Intent(Activity, typeof(ChartActivity));
					   myIntent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
						myIntent.PutExtra ("chartName", "Hydration");
	           StartActivity(myIntent);
					   GoogleAnalyticsHelper.SendUXClickEvent(Activity, "HydrationFlowerClick");
				
				}
				
				private void SleepFlowerClick(object sender, EventArgs e)
				{
					 var myIntent = new Intent(Activity, typeof(ChartActivity));
					   myIntent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
						myIntent.PutExtra ("chartName", "Sleep");
	           StartActivity(myIntent);
					   GoogleAnalyticsHelper.SendUXClickEvent(Activity, "SleepFlowerClick");
				
				}
				
				private void StepsFlowerClick(object sender, EventArgs e)
				{
					 var myIntent = new Intent(Activity, typeof(ChartActivity));
					   myIntent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
						myIntent.PutExtra ("chartName", "Steps");
	           StartActivity(myIntent);
					   GoogleAnalyticsHelper.SendUXClickEvent(Activity, "StepsFlowerClick");
				
				}
				
				public void WeightFlowerClick(object sender, EventArgs e)
				{
					 var myIntent = new Intent(Activity, typeof(ChartActivity));
					   myIntent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
						myIntent.PutExtra ("chartName", "Weight");
	           StartActivity(myIntent);
					   GoogleAnalyticsHelper.SendUXClickEvent(Activity, "WeightFlowerClick");
				
				}
		
		
	}
}
