/*
 * Shows one day's progress as a flower of rings for sleep, calories, hydration, weight, activity,
 * steps and nutrition, set around an overall-result ring over the user's picture, and opens a
 * chart or detail screen when a ring is tapped. The host supplies the day, a FlowerProgress and
 * the picture in one of two ways: NewInstance before the view exists, or resetValues afterward.
 * OnCreateView builds the rings from that state, and resetValues redraws them in place. Each
 * ring's angle drives SetStateForProgressCircle, which switches the ring between a filled and an
 * unfilled drawable and set of label colors. On both paths the overall result is recomputed from
 * DatabaseHelper goal data for the day, and a shared clickProcessing flag lets one tap through
 * until OnResume clears it.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using DalveTia.Activities;
using DalveTia.Activities;
using Android.Graphics.Drawables;

namespace DalveTia
{
	/// <summary>
	/// The fragment instance is retained, so its fields, including the inflated rootView and the
	/// ring views, outlive configuration changes.
	/// </summary>
	public class DashboardFlower : Fragment
	{
		/// <summary>
		/// Holds the angles and display strings for every ring. OnCreateView loads today's values
		/// if nothing was supplied, and MyResultPercent and MyResultAngle are overwritten here from
		/// the database.
		/// </summary>
		public FlowerProgress progress;
		private View rootView;
		private TextView activeHours;
		private TextView sleepHours;
		private TextView caloriesNumber;
		private TextView stepsNumber;
		private TextView hydrationNumber;		
		private TextView weightNumber;		
		private TextView myResultsNumber;
		private TextView nutritionNumber;
		private TextView weightLabel;
		private TextView hydrationLabel;
		private ImageView helpButton;
		private ProgressCircle progressBarSleep;
		private ProgressCircle progressBarCalories;
		private ProgressCircle progressBarHydration;
		private ProgressCircleSmall progressBarWeight;
		private ProgressCircle progressBarActivity;
		private ProgressCircle progressBarSteps;
		private ProgressCircle progressBarMyProgress;
		private ProgressCircle progressBarNutrition;
		/// <summary>
		/// The day being shown. default(DateTime) means it is unset, and OnCreateView then replaces
		/// it with the current time. Its ToString() is passed to ChartActivity as the "dayOfWeek"
		/// extra.
		/// </summary>
		private DateTime dyOfWeek;
		/// <summary>
		/// OnCreateView attaches the ring click handlers only when this is true. NewInstance and
		/// resetValues set it, and nothing here clears it.
		/// </summary>
		private bool clickable;
		/// <summary>
		/// Set when RenderProgressBar runs while the fragment is not added, so that OnAttach
		/// repeats the coloring.
		/// </summary>
		private bool isDeferRender;	
		private bool clickProcessing;	// flag to avoid click on the sensors for while
		/// <summary>
		/// The picture source handed to HelperMethods.DisplayImage for flowerPicture.
		/// </summary>
		private string userPicture;
		private ImageView flowerPicture;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);					
			// Retaining the instance keeps rootView and the ring fields alive. That is why
			// OnCreateView inflates only when rootView is null and unhooks each handler before
			// hooking it.
			RetainInstance = true;			
		}

		/// <summary>
		/// Only stores state and touches no view, so call it before the fragment's view is created
		/// if OnCreateView is to use these values.
		/// </summary>
		public void NewInstance(DateTime day, FlowerProgress inputProgress, string userPicture)
        {
			this.userPicture = userPicture;
			dyOfWeek = day;
            progress = inputProgress;
            clickable = true;
        }	
		
		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);

			// Only a resetValues call that has already found the ring views can set isDeferRender,
			// so the ring fields are not null here.
			if(isDeferRender) {
				RenderProgressBar();
			}
		}

        public override void OnResume()
        {
            base.OnResume();
            // Lets ring taps through again once a screen opened by an earlier tap has returned.
            clickProcessing = false;
		}

		/// <summary>
		/// Sets each ring's main color from resources, or marks the work as deferred when the
		/// fragment is detached.
		/// </summary>
		private void RenderProgressBar() {
			// Reading Resources needs an attached fragment, so the coloring is postponed instead
			// of being done while detached.
			if (IsAdded) {
				progressBarSleep.SetMainColor(Resources.GetColor(Resource.Color.appColorSleep));
				progressBarCalories.SetMainColor(Resources.GetColor(Resource.Color.appColorCalories));
				progressBarHydration.SetMainColor(Resources.GetColor(Resource.Color.appColorHydration));
				progressBarWeight.SetMainColor(Resources.GetColor(Resource.Color.appColorWeight));
				progressBarActivity.SetMainColor(Resources.GetColor(Resource.Color.appColorActivity));
				progressBarNutrition.SetMainColor(Resources.GetColor(Resource.Color.appColorNutrition));
				progressBarSteps.SetMainColor(Resources.GetColor(Resource.Color.appColorSteps));
				// The overall-result ring reuses the activity color.
				progressBarMyProgress.SetMainColor(Resources.GetColor(Resource.Color.appColorActivity));
				isDeferRender = false;
			} else {
				isDeferRender = true;
			}
		}

		/// <summary>
		/// Redraws an existing flower for another day or new progress without recreating the view.
		/// Before the view exists it only updates the fields and the overall percent, because the
		/// ring block below is skipped.
		/// </summary>
		public void resetValues(DateTime day, FlowerProgress inputProgress, string userPicture)
		{
			this.userPicture = userPicture;
			dyOfWeek = day;
			progress = inputProgress;
			clickable = true;

			HelperMethods.DisplayImage(userPicture, flowerPicture, false);

			// The ring fields are only assigned in OnCreateView, so this block is skipped until
			// the view has been built once. The result ring is checked separately further down.
			if (progressBarSleep != null && progressBarCalories != null && progressBarHydration != null
				&& progressBarWeight != null && progressBarActivity != null && progressBarSteps != null
				&& progressBarNutrition != null)
			{
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Sleep, progress.SleepTimeAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Calories, progress.CaloriesAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Hydration, progress.HydrationAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Weight, progress.WeightAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Activity, progress.ActivityAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Steps, progress.StepsAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Nutrition, progress.NutritionAngle);

    			// Colors are applied after the states. If the fragment is detached, they are left
    			// to OnAttach.
    			RenderProgressBar();

				progressBarSleep.SetProgress(progress.SleepTimeAngle);
				progressBarSleep.SetCircleAnimation(progress.SleepTimeAngle, true);
				progressBarCalories.SetProgress(progress.CaloriesAngle);
				progressBarCalories.SetCircleAnimation(progress.CaloriesAngle, true);
				progressBarHydration.SetProgress(progress.HydrationAngle);
				progressBarHydration.SetCircleAnimation(progress.HydrationAngle, true);
				// The small weight ring gets no animation; Invalidate redraws it with the new
				// progress.
				progressBarWeight.SetProgress(progress.WeightAngle);
				progressBarWeight.Invalidate();
				progressBarActivity.SetProgress(progress.ActivityAngle);
				progressBarActivity.SetCircleAnimation(progress.ActivityAngle, true);
				progressBarNutrition.SetProgress(progress.NutritionAngle);
				progressBarNutrition.SetCircleAnimation(progress.NutritionAngle, true);
				progressBarSteps.SetProgress(progress.StepsAngle);
				progressBarSteps.SetCircleAnimation(progress.StepsAngle, true);
			}

			// The goal values for the date and the goal settings feed GetDailyProgress. The
			// average score of that daily progress becomes MyResultPercent, and
			// FlowerProgress.GetArcPercentage turns it into the ring angle.
			DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
			DbGoalSettings goalSettings = DatabaseHelper.GetGoalSettings();
			DbDailyProgress dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goalValues, null);

			if (progress != null) {
				progress.MyResultPercent = DatabaseHelper.GetAverageScoreFromDailyProgress(dailyProgress, goalSettings);
			}

			// The result ring's state is set after its progress, so its filled look matches the
			// recomputed angle.
			if (progressBarMyProgress != null) {
				progress.MyResultAngle = FlowerProgress.GetArcPercentage(progress.MyResultPercent);
				progressBarMyProgress.SetProgress(progress.MyResultAngle);
				progressBarMyProgress.SetCircleAnimation(progress.MyResultAngle, true);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.MyResult, progress.MyResultAngle);
			}
				
			// Refreshes the number labels; it does nothing while the fragment is not added.
			SetComponentsText();
		}

		/// <summary>
		/// Inflation happens once per retained instance, but everything else runs on every call so
		/// that the ring fields, progress and handlers match the current state. Order matters here:
		/// SetStateForProgressCircle reads rootView, and SetupComponents runs last because
		/// SetComponentsText uses text fields that InitializeView assigns.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{			
			if (rootView == null) {
				// attachToRoot is false because the framework adds the returned view to the
				// container itself.
				rootView = inflater.Inflate(Resource.Layout.FlowerContent, container, false);	
			}						
			if (progress == null) {
				// With no progress supplied, the flower shows the current day's values.
				progress = HelperMethods.getProgress(DateTime.Now);				
			}
	
			progressBarSleep = rootView.FindViewById<ProgressCircle>(Resource.Id.progressBarSleep);
			progressBarSleep.SetMainColor(Resources.GetColor(Resource.Color.appColorSleep));
			progressBarSleep.SetProgress(progress.SleepTimeAngle);
			// Each ring gets its color, then its angle, then its filled or unfilled look, in the
			// same order for every ring.
			SetStateForProgressCircle(UserDefaultsHelper.CircleType.Sleep, progress.SleepTimeAngle);

			progressBarCalories = rootView.FindViewById<ProgressCircle>(Resource.Id.progressBarCalories);
			progressBarCalories.SetMainColor(Resources.GetColor(Resource.Color.appColorCalories));
			progressBarCalories.SetProgress(progress.CaloriesAngle);
			SetStateForProgressCircle(UserDefaultsHelper.CircleType.Calories, progress.CaloriesAngle);

			progressBarHydration = rootView.FindViewById<ProgressCircle>(Resource.Id.progressBarNutrition);
			progressBarHydration.SetMainColor(Resources.GetColor(Resource.Color.appColorHydration));
			progressBarHydration.SetProgress(progress.HydrationAngle);
			SetStateForProgressCircle(UserDefaultsHelper.CircleType.Hydration, progress.HydrationAngle);

			progressBarWeight = rootView.FindViewById<ProgressCircleSmall>(Resource.Id.progressBarWeight);
			progressBarWeight.SetMainColor(Resources.GetColor(Resource.Color.appColorWeight));
			progressBarWeight.SetProgress(progress.WeightAngle);
			SetStateForProgressCircle(UserDefaultsHelper.CircleType.Weight, progress.WeightAngle);

			progressBarActivity = rootView.FindViewById<ProgressCircle>(Resource.Id.progressBarExcercise);
			progressBarActivity.SetMainColor(Resources.GetColor(Resource.Color.appColorActivity));
			progressBarActivity.SetProgress(progress.ActivityAngle);
			SetStateForProgressCircle(UserDefaultsHelper.CircleType.Activity, progress.ActivityAngle);

			progressBarNutrition = rootView.FindViewById<ProgressCircle>(Resource.Id.progressBarHydration);
			progressBarNutrition.SetMainColor(Resources.GetColor(Resource.Color.appColorNutrition));
			progressBarNutrition.SetProgress(progress.NutritionAngle);
			SetStateForProgressCircle(UserDefaultsHelper.CircleType.Nutrition, progress.NutritionAngle);

			progressBarSteps = rootView.FindViewById<ProgressCircle>(Resource.Id.progressBarSteps);
			progressBarSteps.SetMainColor(Resources.GetColor(Resource.Color.appColorSteps));
			progressBarSteps.SetProgress(progress.StepsAngle);
			SetStateForProgressCircle(UserDefaultsHelper.CircleType.Steps, progress.StepsAngle);

			// dyOfWeek falls back to the current day unless NewInstance or resetValues set it.
			if (dyOfWeek == default(DateTime)) {
				dyOfWeek = DateTime.Now;
			}
			// Uses the same database path as resetValues, so both entry points produce the same
			// overall percent for a given day.
			DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
			DbGoalSettings goalSettings = DatabaseHelper.GetGoalSettings();
			DbDailyProgress dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goalValues, null);

			progressBarMyProgress = rootView.FindViewById<ProgressCircle>(Resource.Id.progressBarMyProgress);
			progressBarMyProgress.SetMainColor(Resources.GetColor(Resource.Color.appColorActivity));
			// Unlike in resetValues, progress is used here without a null check; it was filled
			// above if it was missing.
			progress.MyResultPercent = DatabaseHelper.GetAverageScoreFromDailyProgress(dailyProgress, goalSettings);
			progress.MyResultAngle = FlowerProgress.GetArcPercentage(progress.MyResultPercent);
			progressBarMyProgress.SetProgress(progress.MyResultAngle);
			flowerPicture = rootView.FindViewById<ImageView>(Resource.Id.flowerPicture);
			// DisplayImage runs before the MyResult state is applied. That state changes this same
			// ImageView's drawable only when GlobalBundle.localUser.UserPic is null.
			HelperMethods.DisplayImage(userPicture, flowerPicture, false);
			SetStateForProgressCircle(UserDefaultsHelper.CircleType.MyResult, progress.MyResultAngle);

            if (clickable)
            {
                // Removing each handler before adding it keeps a single subscription when the
                // retained view passes through OnCreateView again. Without the removal, one tap
                // would fire the handler once for every earlier pass.
                progressBarSleep.Click -= SleepFlowerClick;
                progressBarSleep.Click += SleepFlowerClick;
                progressBarCalories.Click -= CaloriesFlowerClick;
                progressBarCalories.Click += CaloriesFlowerClick;
                progressBarHydration.Click -= HydrationFlowerClick;
                progressBarHydration.Click += HydrationFlowerClick;
                progressBarWeight.Click -= WeightFlowerClick;
                progressBarWeight.Click += WeightFlowerClick;
                progressBarActivity.Click -= ActivityFlowerClick;
                progressBarActivity.Click += ActivityFlowerClick;
                progressBarNutrition.Click -= NutritionFlowerClick;
                progressBarNutrition.Click += NutritionFlowerClick;
                progressBarSteps.Click -= StepsFlowerClick;
                progressBarSteps.Click += StepsFlowerClick;
            }
			
			SetupComponents();
			return rootView;
		}

		/// <summary>
		/// Rebinds the label fields and fills them. It needs rootView, so it can only run after
		/// OnCreateView has inflated it.
		/// </summary>
		public void SetupComponents()
		{
			InitializeView();
			SetComponentsText();
		}

		private void InitializeView()
		{
			activeHours = rootView.FindViewById<TextView>(Resource.Id.activeHours);
			sleepHours = rootView.FindViewById<TextView>(Resource.Id.sleepHours);
			caloriesNumber = rootView.FindViewById<TextView>(Resource.Id.caloriesNumber);
			stepsNumber = rootView.FindViewById<TextView>(Resource.Id.stepsNumber);
			hydrationNumber = rootView.FindViewById<TextView>(Resource.Id.hydrationNumber);			
			weightNumber = rootView.FindViewById<TextView>(Resource.Id.weightNumber);			
			myResultsNumber = rootView.FindViewById<TextView>(Resource.Id.myResultsNumber);
			nutritionNumber = rootView.FindViewById<TextView>(Resource.Id.nutritionNumber);
			helpButton = rootView.FindViewById<ImageView>(Resource.Id.helpButton);
			// Uses the same unhook-then-hook pattern as the rings, so repeated calls leave one
			// handler.
			helpButton.Click -= OnHelpButtonClick;
			helpButton.Click += OnHelpButtonClick;
			weightLabel = rootView.FindViewById<TextView>(Resource.Id.weightLabel);
			hydrationLabel = rootView.FindViewById<TextView>(Resource.Id.hydrationLabel);
		}

		/// <summary>
		/// Opens OverlayMainScreenActivity; this handler is not guarded by clickProcessing.
		/// </summary>
		private void OnHelpButtonClick(object sender, EventArgs e)
		{
			var intent = new Intent(this.Activity, typeof(OverlayMainScreenActivity));
			this.StartActivity(intent);			
		}

		/// <summary>
		/// Set elements text 
		/// </summary>
		private void SetComponentsText()
		{	
			// While the fragment is detached, the labels are left untouched.
			if (IsAdded)
			{
				activeHours.Text = progress.ActivityValue;
				sleepHours.Text = progress.SleepTimeValue;
				caloriesNumber.Text = progress.CaloriesBurnedValue;
				stepsNumber.Text = progress.StepsValue;
				try
				{
					// Rounds hydration to a whole number: for example, 250.6 becomes 251.
					// Math.Round rounds halves to even, so 250.5 gives 250. Any conversion failure
					// is swallowed and leaves the previous text in place.
					hydrationNumber.Text = ((int)Math.Round(Convert.ToDouble(progress.HydrationValue))).ToString();
				} 
				catch
				{
				}
				// A weight of exactly 0 is treated as no entry and shown as "N/A".
				weightNumber.Text =  progress.WeightValueNumber != 0 ? progress.WeightValue : "N/A";
				myResultsNumber.Text = progress.MyResultPercent + "%";
				// Nutrition is shown as a percentage, like the overall result on the line above.
				nutritionNumber.Text = progress.NutritionValue + "%";
				// Any unit setting other than "Imperial" falls back to the metric labels.
				weightLabel.Text =  UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? "lbs" : "kg";
				hydrationLabel.Text = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? "oz" : "ml"; 
			}
		}
		
		/// <summary>
		/// Listens user actions on the Activity Flower 
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void ActivityFlowerClick (object sender, EventArgs e)
		{
				// This handler does not consult clickProcessing, so every tap starts
				// ChartActivity. The day, formatted with the current culture, and the chart name
				// go along as extras.
				var intent = new Intent(this.Activity, typeof(ChartActivity));
				intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
				intent.PutExtra("chartName", "Activity");
				this.StartActivity(intent);
				GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "ActivityFlowerClick");
		}


		private void NutritionFlowerClick (object sender, EventArgs e)
		{
			// The first tap sets the flag and proceeds, and later taps return until OnResume
			// clears it. All guarded handlers share this one flag, so a tap on one ring also
			// blocks the others.
			if(clickProcessing)		return;	else clickProcessing = true;

			// Unlike the chart handlers, this one passes no day to NutritionActivity.
			var intent = new Intent(this.Activity, typeof(Activities.NutritionActivity));			
			this.StartActivity(intent);
			GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "NutritionFlowerClick");
		}
		
		/// <summary>
		/// Listens user actions on the Calories Flower 
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void CaloriesFlowerClick (object sender, EventArgs e)
		{
			// Uses the same shared guard; the day and "Calories" are passed as extras.
			if(clickProcessing)		return;	else clickProcessing = true;

				var intent = new Intent(this.Activity, typeof(ChartActivity));
				intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
				intent.PutExtra("chartName", "Calories");
				this.StartActivity(intent);
				GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "CaloriesFlowerClick");
		}
		
		/// <summary>
		/// Listens user actions on the Hydration Flower 
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		public void HydrationFlowerClick (object sender, EventArgs e)
		{
			// Uses the same shared guard; the day and "Hydration" are passed as extras.
			if(clickProcessing)		return;	else clickProcessing = true;			

				var intent = new Intent(this.Activity, typeof(ChartActivity));
				intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
				intent.PutExtra("chartName", "Hydration");
				this.StartActivity(intent);
				GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "HydrationFlowerClick");
		}
		
		/// <summary>
		/// Listens user actions on the Sleep Flower 
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void SleepFlowerClick (object sender, EventArgs e)
		{
			// Uses the same shared guard; the day and "Sleep" are passed as extras.
			if(clickProcessing)		return;	else clickProcessing = true;
			
				var intent = new Intent(this.Activity, typeof(ChartActivity));
				intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
				intent.PutExtra("chartName", "Sleep");
				this.StartActivity(intent);
				GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "SleepFlowerClick");
		}
		
		/// <summary>
		/// Listens user actions on the Steps Flower 
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		private void StepsFlowerClick (object sender, EventArgs e)
		{
			// Uses the same shared guard; the day and "Steps" are passed as extras.
			if(clickProcessing)		return;	else clickProcessing = true;
			
				var intent = new Intent(this.Activity, typeof(ChartActivity));
				intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
				intent.PutExtra("chartName", "Steps");
				this.StartActivity(intent);
				GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "StepsFlowerClick");
		}
		
		/// <summary>
		/// Listens user actions on the Weight Flower 
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Arguments</param>
		public void WeightFlowerClick (object sender, EventArgs e)
		{
			// When the last weight recorded for the day is zero or less, the tap is ignored and
			// nothing is logged. The flag is left unset, so other rings stay tappable.
			if (DatabaseHelper.GetLastWeightForDate(dyOfWeek).Value <= 0)
			{
				return ;
			}
			else
			{
				if(clickProcessing)		return;	else clickProcessing = true;
				
				var intent = new Intent(this.Activity, typeof(ChartActivity));
				intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
				intent.PutExtra("chartName", "Weight");
				this.StartActivity(intent);
			}
			// Analytics is only reached when the chart was started, because both early returns
			// skip it.
			GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "WeightFlowerClick");
		}

        /// <summary>
        /// Applies the filled or unfilled look to the ring named by type. Every call looks its
        /// views up again from rootView instead of using the fields, because OnCreateView calls it
        /// before InitializeView has assigned the text fields. The locals shadow those fields.
        /// </summary>
        public void SetStateForProgressCircle(UserDefaultsHelper.CircleType type, int value)
        {
			ImageView caloriesFlowerButton = (ImageView)rootView.FindViewById(Resource.Id.caloriesFlowerButton);
			TextView caloriesNumber = (TextView)rootView.FindViewById(Resource.Id.caloriesNumber);
			TextView caloriesText = (TextView)rootView.FindViewById(Resource.Id.caloriesTextView);
			RelativeLayout caloriesElementsLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.caloriesElementLayout);
			// Every element layout is brought to front on each call, whatever the type, which
			// keeps the labels drawn above the rings.
			caloriesElementsLayout.BringToFront();

			ImageView hydrationFlowerButton = (ImageView)rootView.FindViewById(Resource.Id.hydrationFlowerButton);
			TextView hydrationText = (TextView)rootView.FindViewById(Resource.Id.hydrationLabel);
			TextView hydrationNumber = (TextView)rootView.FindViewById(Resource.Id.hydrationNumber);
			RelativeLayout hydrationElementsLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.hydrationElementLayout);
			hydrationElementsLayout.BringToFront();

			ImageView sleepFlowerButton = (ImageView)rootView.FindViewById(Resource.Id.sleepFlowerButton);
			TextView sleepText = (TextView)rootView.FindViewById(Resource.Id.sleepTextView);
			TextView sleepHours = (TextView)rootView.FindViewById(Resource.Id.sleepHours);
			RelativeLayout sleepElementsLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.sleepElementLayout);
			sleepElementsLayout.BringToFront();

			ImageView stepsFlowerButton = (ImageView)rootView.FindViewById(Resource.Id.stepsFlowerButton);
			TextView stepsText = (TextView)rootView.FindViewById(Resource.Id.stepsTextView);
			TextView stepsNumber = (TextView)rootView.FindViewById(Resource.Id.stepsNumber);
			RelativeLayout stepsElementsLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.stepsElementLayout);
			stepsElementsLayout.BringToFront();

			ImageView weightFlowerButton = (ImageView)rootView.FindViewById(Resource.Id.weightFlowerButton);
			TextView weightText = (TextView)rootView.FindViewById(Resource.Id.weightLabel);
			TextView weightNumber = (TextView)rootView.FindViewById(Resource.Id.weightNumber);
			LinearLayout weightElementsLayout = (LinearLayout)rootView.FindViewById(Resource.Id.weightElementLayout);
			weightElementsLayout.BringToFront();

			ImageView activityFlowerButton = (ImageView)rootView.FindViewById(Resource.Id.activityFlowerButton);
			TextView activityText = (TextView)rootView.FindViewById(Resource.Id.activityText);
			TextView activeHours = (TextView)rootView.FindViewById(Resource.Id.activeHours);
			RelativeLayout activityElementsLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.activityContentLayout);
			activityElementsLayout.BringToFront();
			
			ImageView nutritionFlowerButton = (ImageView)rootView.FindViewById(Resource.Id.nutritionFlowerButton);
			TextView nutritionText = (TextView)rootView.FindViewById(Resource.Id.nutritionText);
			TextView nutritionNumber = (TextView)rootView.FindViewById(Resource.Id.nutritionNumber);
			RelativeLayout nutritionElementsLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.nutritionElementLayout);
			nutritionElementsLayout.BringToFront();
			
			ImageView myResultFlowerButton = (ImageView)rootView.FindViewById(Resource.Id.flowerPicture);
			TextView myResultText = (TextView)rootView.FindViewById(Resource.Id.myResultText);
			TextView myResultsNumber = (TextView)rootView.FindViewById(Resource.Id.myResultsNumber);
			RelativeLayout myResultElementsLayout = (RelativeLayout)rootView.FindViewById(Resource.Id.myResultElementLayout);
			myResultElementsLayout.BringToFront();

			// A value above 359, meaning 360 or more, gets the plain "_circle" drawable and white
			// text. Anything lower, including 0 or a negative value, gets the "_circle_bg"
			// drawable, a gray label and a number in the ring's own color. For example, 360 is
			// filled and 359 is not.
			if (value > 359)
			{
				switch (type)
				{
				case UserDefaultsHelper.CircleType.Calories:
					caloriesFlowerButton.SetImageResource(Resource.Drawable.flower_caloeies_circle);
					caloriesText.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					caloriesNumber.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					break;
					
				case UserDefaultsHelper.CircleType.Hydration:
					hydrationFlowerButton.SetImageResource(Resource.Drawable.flower_nutrition_circle);
					hydrationText.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					hydrationNumber.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					break;
					
				case UserDefaultsHelper.CircleType.Sleep:
					sleepFlowerButton.SetImageResource(Resource.Drawable.flower_sleep_circle);
					sleepText.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					sleepHours.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					break;
					
				case UserDefaultsHelper.CircleType.Steps:
					stepsFlowerButton.SetImageResource(Resource.Drawable.flower_steps_circle);
					stepsText.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					stepsNumber.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					break;
					
				case UserDefaultsHelper.CircleType.Weight:
					weightFlowerButton.SetImageResource(Resource.Drawable.flower_weight_circle);
					weightText.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					weightNumber.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					break;
					
				case UserDefaultsHelper.CircleType.Activity:
					activityFlowerButton.SetImageResource(Resource.Drawable.flower_activity_circle);
					activityText.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					activeHours.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					break;
					
				case UserDefaultsHelper.CircleType.Nutrition:
					nutritionFlowerButton.SetImageResource(Resource.Drawable.flower_meals_circle);
					nutritionText.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					nutritionNumber.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					break;
				// MyResult, and any type not listed above, lands here.
				default:
					// The flower picture is swapped only when the user has no picture of their
					// own, so a user photo already shown stays in place.
					if (GlobalBundle.localUser.UserPic == null) {
						myResultFlowerButton.SetImageResource(Resource.Drawable.flower_my_result_circle);
					}
					myResultText.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					myResultsNumber.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
					break;
				}
			}
			else
			{
				switch (type)
				{
				case UserDefaultsHelper.CircleType.Calories:
					caloriesFlowerButton.SetImageResource(Resource.Drawable.flower_caloeies_circle_bg);
					caloriesText.SetTextColor(Resources.GetColor(Resource.Color.appcolorGray3));
					caloriesNumber.SetTextColor(Resources.GetColor(Resource.Color.appColorCalories));
					break;
					
				case UserDefaultsHelper.CircleType.Hydration:
					hydrationFlowerButton.SetImageResource(Resource.Drawable.flower_nutrition_circle_bg);
					hydrationText.SetTextColor(Resources.GetColor(Resource.Color.appcolorGray3));
					hydrationNumber.SetTextColor(Resources.GetColor(Resource.Color.appColorHydration));
					break;
					
				case UserDefaultsHelper.CircleType.Sleep:
					sleepFlowerButton.SetImageResource(Resource.Drawable.flower_sleep_circle_bg);
					sleepText.SetTextColor(Resources.GetColor(Resource.Color.appcolorGray3));
					sleepHours.SetTextColor(Resources.GetColor(Resource.Color.appColorSleep));
					break;
					
				case UserDefaultsHelper.CircleType.Steps:
					stepsFlowerButton.SetImageResource(Resource.Drawable.flower_steps_circle_bg);
					stepsText.SetTextColor(Resources.GetColor(Resource.Color.appcolorGray3));
					stepsNumber.SetTextColor(Resources.GetColor(Resource.Color.appColorSteps));
					break;
					
				case UserDefaultsHelper.CircleType.Weight:
					weightFlowerButton.SetImageResource(Resource.Drawable.flower_weight_circle_bg);
					weightText.SetTextColor(Resources.GetColor(Resource.Color.appcolorGray3));
					weightNumber.SetTextColor(Resources.GetColor(Resource.Color.appColorWeight));
					break;
					
				case UserDefaultsHelper.CircleType.Activity:
					activityFlowerButton.SetImageResource(Resource.Drawable.flower_activity_circle_bg);
					activityText.SetTextColor(Resources.GetColor(Resource.Color.appcolorGray3));
					activeHours.SetTextColor(Resources.GetColor(Resource.Color.appColorActivity));
					break;
					
				case UserDefaultsHelper.CircleType.Nutrition:
					nutritionFlowerButton.SetImageResource(Resource.Drawable.flower_meals_circle_bg);
					nutritionText.SetTextColor(Resources.GetColor(Resource.Color.appcolorGray3));
					nutritionNumber.SetTextColor(Resources.GetColor(Resource.Color.appColorNutrition));
					break;
				default:
					// The same picture rule applies in the unfilled case.
					if (GlobalBundle.localUser.UserPic == null) {
						myResultFlowerButton.SetImageResource(Resource.Drawable.flower_my_result_circle_bg);
					}
					myResultText.SetTextColor(Resources.GetColor(Resource.Color.appcolorGray3));
					myResultsNumber.SetTextColor(Resources.GetColor(Resource.Color.appColorActivity));
					break;
				}
			}
        }
	}
}
