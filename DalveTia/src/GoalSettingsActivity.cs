using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Gms.Analytics;
using Android.OS;
using Android.Widget;
using DalveTia.Activities;
using GalriVel;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using Android.Text;

namespace DalveTia
{
	/// <summary>
	/// Portrait only; MainScreenActivity is the declared parent for Up navigation, although
	/// OnOptionsItemSelected closes this activity itself for any item other than save.
	/// </summary>
	[Activity(Label = "GoalSettingsActivity", ParentActivity = typeof(MainScreenActivity), ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class GoalSettingsActivity : BaseActivity
	{
        /// <summary>
        /// The goal flags being edited. It starts as GlobalBundle.dbAllGoalSettings, the switch
        /// handlers change it as switches flip, and UpdateGoalSettingsBasedOnScreenValue replaces
        /// it with a new object built from the switches before saving.
        /// </summary>
        private DbGoalSettings goalSettings;
        /// <summary>
        /// Goal records loaded per type; each holds one value per weekday (MondayValue to
        /// SundayValue) plus GoalTrackingStart, and the screen treats Monday as the value shown in
        /// every "everyday" field.
        /// </summary>
        private DbGoal hydrationGoal, stepsGoal, caloriesGoal, weightGoal, sleepGoal, activityGoal;
        /// <summary>
        /// Goal records for the five nutrition groups, saved with one value copied to all seven
        /// days; they are not part of the snapshot held in the old* fields.
        /// </summary>
        private DbGoal grainGoalDB, fruitGoalDB, dairyGoalDB, vegatableGoalDB, proteinGoalDB;

        /// <summary>
        /// Snapshot taken by UpdateOldGoalSettings after loading and again after a successful save;
        /// IsSettingsChanged compares the live goals against it.
        /// </summary>
        private DbGoalSettings oldGoalSettings;
        private DbGoal oldHydrationGoal, oldStepsGoal, oldCaloriesGoal, oldWeightGoal, oldSleepGoal, oldActivityGoal;

        const int WEIGHT_PICKER_DIALOG_ID = 0;

        /// <summary>
        /// Measurement unit read once in OnCreate; GetHydrationValueString and GetHydrationValue
        /// treat any value other than "Metric", null included, as imperial.
        /// </summary>
        string unit;
        #region Widgets
        //Sleep
        Android.Widget.Switch sleepSwitch;
        LinearLayout sleepSettings;
        Android.Widget.Switch sleepDailySwitch;
        LinearLayout sleepEverydayValueLayout;
        /// <summary>
        /// Sleep and activity values are TextViews, whatever their names say, filled by the time
        /// picker opened in OnSleepEverydayClick rather than typed.
        /// </summary>
        TextView sleepEverydayValueEditText;
        LinearLayout sleepDailySettingsLayout;
        TextView sleepSundayValue, sleepMondayValue, sleepTuesdayValue, sleepWednesdayValue, sleepThursdayValue, sleepFridayValue, sleepSaturdayValue;

        //Hydration
        Android.Widget.Switch hydrationSwitch;
        LinearLayout hydrationSettings;
        Android.Widget.Switch hydrationDailySwitch;
        LinearLayout hydrationEverydayValueLayout;
        /// <summary>
        /// Hydration fields show the goal in the display unit (ml or oz) and are typed by the user;
        /// on save the text is converted back to millilitres.
        /// </summary>
        EditText hydrationEverydayValueEditText;
        LinearLayout hydrationDailySettingsLayout;
        EditText hydrationSundayValue, hydrationMondayValue, hydrationTuesdayValue, hydrationWednesdayValue, hydrationThursdayValue, hydrationFridayValue, hydrationSaturdayValue;
        /// <summary>
        /// Unit labels beside each hydration field, set once in InitializeHydrationComponents.
        /// </summary>
        private TextView hydrationMsrUnit, hydrationMsrUnitSunday, hydrationMsrUnitMonday, hydrationMsrUnitTuesday, hydrationMsrUnitWednesday, hydrationMsrUnitThursday, hydrationMsrUnitFriday, hydrationMsrUnitSaturday;

        //Activity
        Android.Widget.Switch activitySwitch;
        LinearLayout activitySettings;
        Android.Widget.Switch activityDailySwitch;
        LinearLayout activityEverydayValueLayout;
        TextView activityEverydayValueEditText;
        LinearLayout activityDailySettingsLayout;
        TextView activitySundayValue, activityMondayValue, activityTuesdayValue, activityWednesdayValue, activityFridayValue, activityThursdayValue, activitySaturdayValue;

        //Steps
        Android.Widget.Switch stepsSwitch;
        LinearLayout stepsSettings;
        Android.Widget.Switch stepsDailySwitch;
        LinearLayout stepsEverydayValueLayout;
        /// <summary>
        /// Steps are plain whole numbers with no unit conversion.
        /// </summary>
        EditText stepsEverydayValueEditText;
        LinearLayout stepsDailySettingsLayout;
        EditText stepsSundayValue, stepsMondayValue, stepsTuesdayValue, stepsWednesdayValue, stepsFridayValue, stepsThursdayValue, stepsSaturdayValue;

        //Weight
        Android.Widget.Switch weightSwitch;
        LinearLayout weightSettings;
        /// <summary>
        /// weightGoalChange shows the "lose/gain N unit" text and opens the weight picker on tap;
        /// the other three show the start date, the goal weight and the latest recorded weight.
        /// </summary>
        TextView weightGoalChange, weightStartDate, weightGoalValue, weightCurrentValue;

        //Nutrition
        Android.Widget.Switch nutritionSwitch;
        LinearLayout nutritionSettings;
        /// <summary>
        /// Servings per food group; text comes from the nutrition picker or from the targets
        /// computed when the nutrition switch is turned on, and is parsed on save.
        /// </summary>
        TextView grainGoal, fruitGoal, dairyGoal, vegetableGoal, proteinGoal;

        //Calories
        Android.Widget.Switch caloriesSwitch;
        LinearLayout caloriesSettings;
        Android.Widget.Switch caloriesDailySwitch;
        LinearLayout caloriesEverydayValueLayout;
        /// <summary>
        /// Calories are plain whole numbers, handled like steps.
        /// </summary>
        EditText caloriesEverydayValueEditText;
        LinearLayout caloriesDailySettingsLayout;
        EditText caloriesSundayValue, caloriesMondayValue, caloriesTuesdayValue, caloriesWednesdayValue, caloriesThursdayValue, caloriesFridayValue, caloriesSaturdayValue;
        #endregion

        /// <summary>
        /// Set by CommunicationServiceConnection once the bind started in InitServiceConnection
        /// completes, and cleared on disconnect.
        /// </summary>
        private bool isBound = false;
        private CommunicationServiceBinder commSvcBinder;
        private CommunicationServiceConnection commServiceConnection;

		/// <summary>
		/// SetContentView must run before any lookup of layout widgets, and the whole component
		/// setup happens inside InitializeEvents.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// The title TextView belongs to this custom action-bar view, which is why it can be
			// found before SetContentView.
			ActionBar.SetCustomView(Resource.Layout.actionBar);
			ActionBar.SetDisplayOptions (
				ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom
			);
			ActionBar.SetDisplayHomeAsUpEnabled (true);

			var title = FindViewById<TextView> (Resource.Id.mytext);
			title.Text = "Goal Settings";


            // Read before InitializeEvents because the hydration fields are formatted with it
            // during component setup.
            unit = UserDefaultsHelper.GetMeasurementUnit();

            SetContentView(Resource.Layout.GoalSettings);

            // Starts and binds the communication service; the binder arrives later through the
            // connection callback.
            InitServiceConnection();  

            InitializeEvents();
            // Keeps the keyboard closed on entry even though the layout holds EditTexts.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

			GoogleAnalyticsHelper.SendAppView(this);
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Add this activity to the stop list.
			GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Drops cached culture data so number and date formatting on return follows any
			// culture change made while the activity was in the background.
			System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
		}

		protected override void OnStop()
		{
			base.OnStop();
			// Remove this activity from the stop list.
			GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		/// <summary>
		/// Returning true displays the save item in the action bar.
		/// </summary>
		public override bool OnCreateOptionsMenu (Android.Views.IMenu menu)
		{
			// Inflate the menu items for use in the action bar
			MenuInflater.Inflate (Resource.Menu.saveGoalsMenu, menu);

			return true;
		}

		/// <summary>
		/// Only the save item saves. Any other item, including the Up arrow enabled in OnCreate,
		/// closes the screen without saving, though goals zeroed by switching them off were already
		/// written when the switch changed.
		/// </summary>
		public override bool OnOptionsItemSelected (Android.Views.IMenuItem item)
		{
			if (item.ItemId == Resource.Id.save_goals_button) {
				OnSaveGoalsClick ();
				return true;
			} else {
				Finish ();
				return true;

			}
		}

        /// <summary>
        /// Widgets must exist before handlers attach, so InitializeComponents runs first. The
        /// weight switch is not set below; InitializeWeightComponents sets it and its panel
        /// directly, before its handler is attached.
        /// </summary>
        private void InitializeEvents()
        {
            InitializeComponents();

            //sleep/hydration/activity/steps click events
            sleepSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            hydrationSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            activitySwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            stepsSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            weightSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            nutritionSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            caloriesSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;

            //sleep/hydration/activity/steps everyday click events
            sleepDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;
            hydrationDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;
            activityDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;
            stepsDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;
            caloriesDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

            //weight goal click event
            weightGoalChange.Click += OnWeightGoalChangeClick;

            //Nutrition click event
            grainGoal.Click += OnNutritionGoalClick;
            fruitGoal.Click += OnNutritionGoalClick;
            dairyGoal.Click += OnNutritionGoalClick;
            vegetableGoal.Click += OnNutritionGoalClick;
            proteinGoal.Click += OnNutritionGoalClick;

            // The switches show the stored goals. They are set once the handlers are wired, so the
            // panels follow them, and the per-day switches first, so the goal switches read them.
            sleepDailySwitch.Checked = goalSettings.IsSleepDaySpecific;
            hydrationDailySwitch.Checked = goalSettings.IsHydrationDaySpecific;
            activityDailySwitch.Checked = goalSettings.IsActivityDaySpecific;
            stepsDailySwitch.Checked = goalSettings.IsStepsDaySpecific;
            caloriesDailySwitch.Checked = goalSettings.IsCaloriesDaySpecific;
            sleepSwitch.Checked = goalSettings.IsSleepGoalOn;
            hydrationSwitch.Checked = goalSettings.IsHydrationGoalOn;
            activitySwitch.Checked = goalSettings.IsActivityGoalOn;
            stepsSwitch.Checked = goalSettings.IsStepsGoalOn;
            caloriesSwitch.Checked = goalSettings.IsCaloriesGoalOn;
            // CheckedChange fires only when the value actually changes, so a switch whose stored
            // state equals its layout default leaves its panels at their layout visibility.
            // Turning nutrition on here fills the five group fields with computed targets through
            // the switch handler.
            nutritionSwitch.Checked = GlobalBundle.IsNutritionGoalsSet;
        }

        private void InitializeComponents()
        {
            // Every Initialize*Components method below first loads its goal record and then finds
            // and fills its widgets.
            goalSettings = GlobalBundle.dbAllGoalSettings;
            InitializeSleepComponents();
            InitializeHydrationComponents();
            InitializeActivityComponents();
            InitializeStepsComponents();
            InitializeWeightComponents();
            InitializeCaloriesComponents();
            InitializeNutritionComponents();

            // Taken after every goal is loaded, so IsSettingsChanged has a baseline.
            UpdateOldGoalSettings();
        }

        private void InitializeNutritionComponents()
        {
            // The five nutrition records are loaded here, but their values are not written into
            // the TextViews; those get their text from the switch handler or the picker.
            grainGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionGrain);
            fruitGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionFruit);
            dairyGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionDairy);
            vegatableGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionVegetable);
            proteinGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionProtein);

            nutritionSwitch = FindViewById<Android.Widget.Switch>(Resource.Id.nutrition_summary_switch);
            nutritionSettings = FindViewById<LinearLayout>(Resource.Id.nutritionSettings);
            grainGoal = FindViewById<TextView>(Resource.Id.grainGoal);
            fruitGoal = FindViewById<TextView>(Resource.Id.fruitGoal);
            dairyGoal = FindViewById<TextView>(Resource.Id.dairyGoal);
            vegetableGoal = FindViewById<TextView>(Resource.Id.vegetableGoal);
            proteinGoal = FindViewById<TextView>(Resource.Id.proteinGoal);
        }

        private void InitializeSleepComponents()
        {
            sleepGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Sleep);

            sleepSwitch = FindViewById<Android.Widget.Switch>(Resource.Id.sleepSwitch);
            sleepDailySwitch = FindViewById<Android.Widget.Switch>(Resource.Id.sleepEverydaySwitch);
            sleepEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.sleepEveryday);
            sleepDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.sleepDailySettings);
            sleepSettings = FindViewById<LinearLayout>(Resource.Id.sleepSettings);

            sleepEverydayValueEditText = FindViewById<TextView>(Resource.Id.sleepEverydayValue);
            // The everyday field shows Monday's value as the one representing all days.
            sleepEverydayValueEditText.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.MondayValue);
            // Every sleep field opens the same time picker; the tapped TextView tells the dialog
            // which field to fill.
            sleepEverydayValueEditText.Click += OnSleepEverydayClick;

            sleepSundayValue = FindViewById<TextView>(Resource.Id.sundaySleepSetting);
            sleepSundayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.SundayValue);
            sleepSundayValue.Click += OnSleepEverydayClick;

            sleepMondayValue = FindViewById<TextView>(Resource.Id.mondaySleepSetting);
            sleepMondayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.MondayValue);
            sleepMondayValue.Click += OnSleepEverydayClick;

            sleepTuesdayValue = FindViewById<TextView>(Resource.Id.tuesdaySleepSetting);
            sleepTuesdayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.TuesdayValue);
            sleepTuesdayValue.Click += OnSleepEverydayClick;

            sleepWednesdayValue = FindViewById<TextView>(Resource.Id.wednesdaySleepSetting);
            sleepWednesdayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.WednesdayValue);
            sleepWednesdayValue.Click += OnSleepEverydayClick;

            sleepThursdayValue = FindViewById<TextView>(Resource.Id.thursdaySleepSetting);
            sleepThursdayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.ThursdayValue);
            sleepThursdayValue.Click += OnSleepEverydayClick;

            sleepFridayValue = FindViewById<TextView>(Resource.Id.fridaySleepSetting);
            sleepFridayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.FridayValue);
            sleepFridayValue.Click += OnSleepEverydayClick;

            sleepSaturdayValue = FindViewById<TextView>(Resource.Id.saturdaySleepSetting);
            sleepSaturdayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.SaturdayValue);
            sleepSaturdayValue.Click += OnSleepEverydayClick;
        }

        private void InitializeHydrationComponents()
        {
            hydrationGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Hydration);

            hydrationSwitch = FindViewById<Android.Widget.Switch>(Resource.Id.hydrationSwitch);
            hydrationDailySwitch = FindViewById<Android.Widget.Switch>(Resource.Id.hydrationEverydaySwitch);
            hydrationEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.hydrationEveryday);
            hydrationDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.hydrationDailySettings);
            hydrationSettings = FindViewById<LinearLayout>(Resource.Id.hydrationSettings);

            hydrationEverydayValueEditText = FindViewById<EditText>(Resource.Id.hydrationEverydayValue);
            // Shows Monday's stored millilitres, converted by GetHydrationValueString when the
            // unit is not "Metric".
            hydrationEverydayValueEditText.Text = GetHydrationValueString((int)hydrationGoal.MondayValue);

            hydrationSundayValue = FindViewById<EditText>(Resource.Id.sundayHydrationSetting);
            hydrationSundayValue.Text = GetHydrationValueString((int)hydrationGoal.SundayValue);
            hydrationMondayValue = FindViewById<EditText>(Resource.Id.mondayHydrationSetting);
            hydrationMondayValue.Text = GetHydrationValueString((int)hydrationGoal.MondayValue);
            hydrationTuesdayValue = FindViewById<EditText>(Resource.Id.tuesdayHydrationSetting);
            hydrationTuesdayValue.Text = GetHydrationValueString((int)hydrationGoal.TuesdayValue);
            hydrationWednesdayValue = FindViewById<EditText>(Resource.Id.wednesdayHydrationSetting);
            hydrationWednesdayValue.Text = GetHydrationValueString((int)hydrationGoal.WednesdayValue);
            hydrationThursdayValue = FindViewById<EditText>(Resource.Id.thursdayHydrationSetting);
            hydrationThursdayValue.Text = GetHydrationValueString((int)hydrationGoal.ThursdayValue);
            hydrationFridayValue = FindViewById<EditText>(Resource.Id.fridayHydrationSetting);
            hydrationFridayValue.Text = GetHydrationValueString((int)hydrationGoal.FridayValue);
            hydrationSaturdayValue = FindViewById<EditText>(Resource.Id.saturdayHydrationSetting);
            hydrationSaturdayValue.Text = GetHydrationValueString((int)hydrationGoal.SaturdayValue);

            hydrationMsrUnit = FindViewById<TextView>(Resource.Id.hydrationMsrUnit);
            hydrationMsrUnitSunday = FindViewById<TextView>(Resource.Id.sundayHydrationMsrUnit);
            hydrationMsrUnitMonday = FindViewById<TextView>(Resource.Id.mondayHydrationMsrUnit);
            hydrationMsrUnitTuesday = FindViewById<TextView>(Resource.Id.tuesdayHydrationMsrUnit);
            hydrationMsrUnitWednesday = FindViewById<TextView>(Resource.Id.wednesdayHydrationMsrUnit);
            hydrationMsrUnitThursday = FindViewById<TextView>(Resource.Id.thursdayHydrationMsrUnit);
            hydrationMsrUnitFriday = FindViewById<TextView>(Resource.Id.fridayHydrationMsrUnit);
            hydrationMsrUnitSaturday = FindViewById<TextView>(Resource.Id.saturdayHydrationMsrUnit);

            // This check looks for "Imperial" exactly, so any other unit string shows ml.
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
            {
                hydrationMsrUnit.Text ="oz";
                hydrationMsrUnitSunday.Text = "oz";
                hydrationMsrUnitMonday.Text = "oz";
                hydrationMsrUnitTuesday.Text = "oz";
                hydrationMsrUnitWednesday.Text = "oz";
                hydrationMsrUnitThursday.Text = "oz";
                hydrationMsrUnitFriday.Text = "oz";
                hydrationMsrUnitSaturday.Text = "oz";
            }
            else
            {
                hydrationMsrUnit.Text ="ml";
                hydrationMsrUnitSunday.Text = "ml";
                hydrationMsrUnitMonday.Text = "ml";
                hydrationMsrUnitTuesday.Text = "ml";
                hydrationMsrUnitWednesday.Text = "ml";
                hydrationMsrUnitThursday.Text = "ml";
                hydrationMsrUnitFriday.Text = "ml";
                hydrationMsrUnitSaturday.Text = "ml";
            }
        }

        private void InitializeActivityComponents()
        {
            activityGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Activity);

            activitySwitch = FindViewById<Android.Widget.Switch>(Resource.Id.activitySwitch);
            activityDailySwitch = FindViewById<Android.Widget.Switch>(Resource.Id.activityEverydaySwitch);
            activityEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.activityEveryday);
            activityDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.activityDailySettings);
            activitySettings = FindViewById<LinearLayout>(Resource.Id.activitySettings);

            activityEverydayValueEditText = FindViewById<TextView>(Resource.Id.activityEverydayValue);
            activityEverydayValueEditText.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.MondayValue);
            // Activity fields reuse the sleep handler; since the tapped TextView is passed on, one
            // handler serves both goals.
            activityEverydayValueEditText.Click += OnSleepEverydayClick;

            activitySundayValue = FindViewById<TextView>(Resource.Id.sundayActivitySetting);
            activitySundayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.SundayValue);
            activitySundayValue.Click += OnSleepEverydayClick;
            activityMondayValue = FindViewById<TextView>(Resource.Id.mondayActivitySetting);
            activityMondayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.MondayValue);
            activityMondayValue.Click += OnSleepEverydayClick;
            activityTuesdayValue = FindViewById<TextView>(Resource.Id.tuesdayActivitySetting);
            activityTuesdayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.TuesdayValue);
            activityTuesdayValue.Click += OnSleepEverydayClick;
            activityWednesdayValue = FindViewById<TextView>(Resource.Id.wednesdayActivitySetting);
            activityWednesdayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.WednesdayValue);
            activityWednesdayValue.Click += OnSleepEverydayClick;
            activityThursdayValue = FindViewById<TextView>(Resource.Id.thursdayActivitySetting);
            activityThursdayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.ThursdayValue);
            activityThursdayValue.Click += OnSleepEverydayClick;
            activityFridayValue = FindViewById<TextView>(Resource.Id.fridayActivitySetting);
            activityFridayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.FridayValue);
            activityFridayValue.Click += OnSleepEverydayClick;
            activitySaturdayValue = FindViewById<TextView>(Resource.Id.saturdayActivitySetting);
            activitySaturdayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.SaturdayValue);
            activitySaturdayValue.Click += OnSleepEverydayClick;
        }

        private void InitializeStepsComponents()
        {
            stepsGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Steps);

            stepsSwitch = FindViewById<Android.Widget.Switch>(Resource.Id.stepsSwitch);
            stepsDailySwitch = FindViewById<Android.Widget.Switch>(Resource.Id.stepsEverydaySwitch);
            stepsEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.stepsEveryday);
            stepsDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.stepsDailySettings);
            stepsSettings = FindViewById<LinearLayout>(Resource.Id.stepsSettings);

            stepsEverydayValueEditText = FindViewById<EditText>(Resource.Id.stepsEverydayValue);
            // The (int) cast truncates toward zero, so a stored 9999.9 shows as "9999".
            stepsEverydayValueEditText.Text = ((int)stepsGoal.MondayValue).ToString();

            stepsSundayValue = FindViewById<EditText>(Resource.Id.sundayStepsSetting);
            stepsSundayValue.Text = ((int)stepsGoal.SundayValue).ToString();
            stepsMondayValue = FindViewById<EditText>(Resource.Id.mondayStepsSetting);
            stepsMondayValue.Text = ((int)stepsGoal.MondayValue).ToString();
            stepsTuesdayValue = FindViewById<EditText>(Resource.Id.tuesdayStepsSetting);
            stepsTuesdayValue.Text = ((int)stepsGoal.TuesdayValue).ToString();
            stepsWednesdayValue = FindViewById<EditText>(Resource.Id.wednesdayStepsSetting);
            stepsWednesdayValue.Text = ((int)stepsGoal.WednesdayValue).ToString();
            stepsThursdayValue = FindViewById<EditText>(Resource.Id.thursdayStepsSetting);
            stepsThursdayValue.Text = ((int)stepsGoal.ThursdayValue).ToString();
            stepsFridayValue = FindViewById<EditText>(Resource.Id.fridayStepsSetting);
            stepsFridayValue.Text = ((int)stepsGoal.FridayValue).ToString();
            stepsSaturdayValue = FindViewById<EditText>(Resource.Id.saturdayStepsSetting);
            stepsSaturdayValue.Text = ((int)stepsGoal.SaturdayValue).ToString();
        }

        private void InitializeWeightComponents()
        {
            // The stored target is read from Monday; UpdateWeightGoalSettings writes the same
            // target to all seven days.
            weightGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Weight);

            string measurementUnit = "kg";
            
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial") measurementUnit = "lbs";
            // Latest weight for today, in kilograms, used both for the current-weight text and as
            // the baseline for the lose/gain label.
            decimal lastWeight = DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value;
            float goalWeight = weightGoal.MondayValue;

            // A goal equal to the current weight counts as gain, not lose.
            bool isLoseWeight = goalWeight < (float)lastWeight;

            weightSwitch = FindViewById<Android.Widget.Switch>(Resource.Id.weightSwitch);
            weightSettings = FindViewById<LinearLayout>(Resource.Id.weightSettings);

            weightGoalChange = FindViewById<TextView>(Resource.Id.weightSetting);
            weightStartDate = FindViewById<TextView>(Resource.Id.weightStartDate);
            weightGoalValue = FindViewById<TextView>(Resource.Id.goalWeight);
            weightCurrentValue = FindViewById<TextView>(Resource.Id.currentWeight);

            // Format "#.#" keeps at most one decimal and drops a trailing zero: 72.46 shows
            // "72.5kg" and 72.0 shows "72kg".
            string weightValue = lastWeight.ToString("#.#") + "kg";

            if (measurementUnit != "kg")
            {
                weightValue = MeasurementsHelper.GetImperialWeightNumber((float)lastWeight).ToString("#.#") + "lbs";
            }

            weightCurrentValue.Text = weightValue.Trim();

            // This runs before InitializeEvents attaches the switch handler, so setting Checked
            // does not trigger it, and the panel visibility is therefore set here in both
            // branches.
            if (goalSettings.IsWeightGoalOn)
            {
                weightSwitch.Checked = true;
                weightSettings.Visibility = ViewStates.Visible;
            }
            else
            {
                weightStartDate.Text = GetString(Resource.String.UnsetLabel);
                weightGoalValue.Text = GetString(Resource.String.UnsetLabel);
                weightSettings.Visibility = ViewStates.Gone;
            }

            // The label and values are filled only when a target exists; a zero target leaves the
            // texts as they are.
            if (goalSettings.IsWeightGoalOn && goalWeight != 0)
            {
                string weightLabel = isLoseWeight ? "lose " : "gain ";

                // Metric rounds each weight to one decimal before subtracting, e.g. current 80.04
                // and goal 75 give |80.0 - 75.0| = 5, shown as "lose 5 kg". Imperial converts the
                // raw kilogram difference to pounds and then formats it.
                weightLabel += measurementUnit == "kg" ? Math.Abs((float)Math.Round(lastWeight, 1) - Math.Round(goalWeight, 1)).ToString("#.#") : MeasurementsHelper.GetImperialWeightNumber(Math.Abs((float)lastWeight - goalWeight)).ToString("#.#");
                weightLabel += " " + measurementUnit;
                weightGoalChange.Text = weightLabel;
                weightStartDate.Text = weightGoal.GoalTrackingStart.ToString("yyyy-MM-dd");
                // The target is kept in kilograms and converted to pounds only for display when
                // the unit is not "kg".
                weightGoalValue.Text = (measurementUnit == "kg" ? ((decimal)goalWeight).ToString("#.#") : ((decimal)MeasurementsHelper.GetImperialWeightNumber(goalWeight)).ToString("#.#")) + " " + measurementUnit;
            }
        }

        private void InitializeCaloriesComponents()
        {
            caloriesGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.CalorieBurn);

            caloriesSwitch = FindViewById<Android.Widget.Switch>(Resource.Id.caloriesSwitch);
            caloriesDailySwitch = FindViewById<Android.Widget.Switch>(Resource.Id.caloriesEverydaySwitch);
            caloriesEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.caloriesEveryday);
            caloriesDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.caloriesDailySettings);
            caloriesSettings = FindViewById<LinearLayout>(Resource.Id.caloriesSettings);

            caloriesEverydayValueEditText = FindViewById<EditText>(Resource.Id.caloriesEverydayValue);
            // Truncated to a whole number for display, as with steps.
            caloriesEverydayValueEditText.Text = ((int)caloriesGoal.MondayValue).ToString();

            caloriesSundayValue = FindViewById<EditText>(Resource.Id.sundayCaloriesSetting);
            caloriesSundayValue.Text = ((int)caloriesGoal.SundayValue).ToString();
            caloriesMondayValue = FindViewById<EditText>(Resource.Id.mondayCaloriesSetting);
            caloriesMondayValue.Text = ((int)caloriesGoal.MondayValue).ToString();
            caloriesTuesdayValue = FindViewById<EditText>(Resource.Id.tuesdayCaloriesSetting);
            caloriesTuesdayValue.Text = ((int)caloriesGoal.TuesdayValue).ToString();
            caloriesWednesdayValue = FindViewById<EditText>(Resource.Id.wednesdayCaloriesSetting);
            caloriesWednesdayValue.Text = ((int)caloriesGoal.WednesdayValue).ToString();
            caloriesThursdayValue = FindViewById<EditText>(Resource.Id.thursdayCaloriesSetting);
            caloriesThursdayValue.Text = ((int)caloriesGoal.ThursdayValue).ToString();
            caloriesFridayValue = FindViewById<EditText>(Resource.Id.fridayCaloriesSetting);
            caloriesFridayValue.Text = ((int)caloriesGoal.FridayValue).ToString();
            caloriesSaturdayValue = FindViewById<EditText>(Resource.Id.saturdayCaloriesSetting);
            caloriesSaturdayValue.Text = ((int)caloriesGoal.SaturdayValue).ToString();
        }

        private void UpdateOldGoalSettings()
        {
            // Builds the snapshot through the DbGoalSettings and DbGoal constructors that take an
            // existing instance, so IsSettingsChanged can compare later edits against it; the
            // nutrition goals are left out.
            oldGoalSettings = new DbGoalSettings(goalSettings);

            oldHydrationGoal = new DbGoal(hydrationGoal);
            oldStepsGoal = new DbGoal(stepsGoal);
            oldCaloriesGoal = new DbGoal(caloriesGoal);
            oldWeightGoal = new DbGoal(weightGoal);
            oldSleepGoal = new DbGoal(sleepGoal);
            oldActivityGoal = new DbGoal(activityGoal);

        }

        /// <summary>
        /// Copies the screen into the goal objects. The flags come from GetGoalSettings, so the
        /// per-day checks below use the current switch states. For each goal whose per-day switch
        /// is off, the everyday text is first copied into all seven day fields, so the day fields
        /// are the only texts parsed. The screen texts change in the process, and IsSettingsChanged
        /// calls this too.
        /// </summary>
        private void UpdateGoalSettingsBasedOnScreenValue()
        {
            goalSettings = GetGoalSettings();
            if (!goalSettings.IsStepsDaySpecific)
            {
                stepsMondayValue.Text = stepsEverydayValueEditText.Text;
                stepsTuesdayValue.Text = stepsEverydayValueEditText.Text;
                stepsWednesdayValue.Text = stepsEverydayValueEditText.Text;
                stepsThursdayValue.Text = stepsEverydayValueEditText.Text;
                stepsFridayValue.Text = stepsEverydayValueEditText.Text;
                stepsSaturdayValue.Text = stepsEverydayValueEditText.Text;
                stepsSundayValue.Text = stepsEverydayValueEditText.Text;
            }

            // Each day is parsed with HelperMethods.GetNumberRepresentation; steps need no unit
            // conversion.
            stepsGoal.MondayValue = HelperMethods.GetNumberRepresentation(stepsMondayValue.Text);
            stepsGoal.TuesdayValue = HelperMethods.GetNumberRepresentation(stepsTuesdayValue.Text);
            stepsGoal.WednesdayValue = HelperMethods.GetNumberRepresentation(stepsWednesdayValue.Text);
            stepsGoal.ThursdayValue = HelperMethods.GetNumberRepresentation(stepsThursdayValue.Text);
            stepsGoal.FridayValue = HelperMethods.GetNumberRepresentation(stepsFridayValue.Text);
            stepsGoal.SaturdayValue = HelperMethods.GetNumberRepresentation(stepsSaturdayValue.Text);
            stepsGoal.SundayValue = HelperMethods.GetNumberRepresentation(stepsSundayValue.Text);

            // Unlike the other goals, hydration copies the everyday text only when it differs from
            // the stored Monday value shown in the current unit, so an unchanged everyday field
            // leaves the per-day texts as they are.
            if (!goalSettings.IsHydrationDaySpecific && GetHydrationValueString((int)hydrationGoal.MondayValue) != hydrationEverydayValueEditText.Text)
            {
                hydrationMondayValue.Text = hydrationEverydayValueEditText.Text;
                hydrationTuesdayValue.Text = hydrationEverydayValueEditText.Text;
                hydrationWednesdayValue.Text = hydrationEverydayValueEditText.Text;
                hydrationThursdayValue.Text = hydrationEverydayValueEditText.Text;
                hydrationFridayValue.Text = hydrationEverydayValueEditText.Text;
                hydrationSaturdayValue.Text = hydrationEverydayValueEditText.Text;
                hydrationSundayValue.Text = hydrationEverydayValueEditText.Text;
            }

            // Each day is converted back only when its text differs from its stored value
            // formatted the same way, so an untouched day keeps its stored millilitres instead of
            // a value reconverted from its display text.
            if (GetHydrationValueString((int)hydrationGoal.MondayValue) != hydrationMondayValue.Text)
                hydrationGoal.MondayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationMondayValue.Text));

            if (GetHydrationValueString((int)hydrationGoal.TuesdayValue) != hydrationTuesdayValue.Text)
                hydrationGoal.TuesdayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationTuesdayValue.Text));

            if (GetHydrationValueString((int)hydrationGoal.WednesdayValue) != hydrationWednesdayValue.Text)
                hydrationGoal.WednesdayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationWednesdayValue.Text));

            if (GetHydrationValueString((int)hydrationGoal.ThursdayValue) != hydrationThursdayValue.Text)
                hydrationGoal.ThursdayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationThursdayValue.Text));

            if (GetHydrationValueString((int)hydrationGoal.FridayValue) != hydrationFridayValue.Text)
                hydrationGoal.FridayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationFridayValue.Text));

            if (GetHydrationValueString((int)hydrationGoal.SaturdayValue) != hydrationSaturdayValue.Text)
                hydrationGoal.SaturdayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationSaturdayValue.Text));

            if (GetHydrationValueString((int)hydrationGoal.SundayValue) != hydrationSundayValue.Text)
                hydrationGoal.SundayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationSundayValue.Text));

            if (!goalSettings.IsCaloriesDaySpecific)
            {
                caloriesMondayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesTuesdayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesWednesdayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesThursdayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesFridayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesSaturdayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesSundayValue.Text = caloriesEverydayValueEditText.Text;
            }

            // Calories are parsed the same way as steps, without conversion.
            caloriesGoal.MondayValue = HelperMethods.GetNumberRepresentation(caloriesMondayValue.Text);
            caloriesGoal.TuesdayValue = HelperMethods.GetNumberRepresentation(caloriesTuesdayValue.Text);
            caloriesGoal.WednesdayValue = HelperMethods.GetNumberRepresentation(caloriesWednesdayValue.Text);
            caloriesGoal.ThursdayValue = HelperMethods.GetNumberRepresentation(caloriesThursdayValue.Text);
            caloriesGoal.FridayValue = HelperMethods.GetNumberRepresentation(caloriesFridayValue.Text);
            caloriesGoal.SaturdayValue = HelperMethods.GetNumberRepresentation(caloriesSaturdayValue.Text);
            caloriesGoal.SundayValue = HelperMethods.GetNumberRepresentation(caloriesSundayValue.Text);

            if (!goalSettings.IsSleepDaySpecific)
            {
                sleepMondayValue.Text = sleepEverydayValueEditText.Text;
                sleepTuesdayValue.Text = sleepEverydayValueEditText.Text;
                sleepWednesdayValue.Text = sleepEverydayValueEditText.Text;
                sleepThursdayValue.Text = sleepEverydayValueEditText.Text;
                sleepFridayValue.Text = sleepEverydayValueEditText.Text;
                sleepSaturdayValue.Text = sleepEverydayValueEditText.Text;
                sleepSundayValue.Text = sleepEverydayValueEditText.Text;
            }

            // A time picked through UpdateTimeGoalSettings reads like "7h30";
            // MeasurementsHelper.GetMinutesFromTimeString turns each day's text into the stored
            // value.
            sleepGoal.MondayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepMondayValue.Text);
            sleepGoal.TuesdayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepTuesdayValue.Text);
            sleepGoal.WednesdayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepWednesdayValue.Text);
            sleepGoal.ThursdayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepThursdayValue.Text);
            sleepGoal.FridayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepFridayValue.Text);
            sleepGoal.SaturdayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepSaturdayValue.Text);
            sleepGoal.SundayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepSundayValue.Text);

            if (!goalSettings.IsActivityDaySpecific)
            {
                activityMondayValue.Text = activityEverydayValueEditText.Text;
                activityTuesdayValue.Text = activityEverydayValueEditText.Text;
                activityWednesdayValue.Text = activityEverydayValueEditText.Text;
                activityThursdayValue.Text = activityEverydayValueEditText.Text;
                activityFridayValue.Text = activityEverydayValueEditText.Text;
                activitySaturdayValue.Text = activityEverydayValueEditText.Text;
                activitySundayValue.Text = activityEverydayValueEditText.Text;
            }

            // Activity uses the same time-text parsing as sleep.
            activityGoal.MondayValue = MeasurementsHelper.GetMinutesFromTimeString(activityMondayValue.Text);
            activityGoal.TuesdayValue = MeasurementsHelper.GetMinutesFromTimeString(activityTuesdayValue.Text);
            activityGoal.WednesdayValue = MeasurementsHelper.GetMinutesFromTimeString(activityWednesdayValue.Text);
            activityGoal.ThursdayValue = MeasurementsHelper.GetMinutesFromTimeString(activityThursdayValue.Text);
            activityGoal.FridayValue = MeasurementsHelper.GetMinutesFromTimeString(activityFridayValue.Text);
            activityGoal.SaturdayValue = MeasurementsHelper.GetMinutesFromTimeString(activitySaturdayValue.Text);
            activityGoal.SundayValue = MeasurementsHelper.GetMinutesFromTimeString(activitySundayValue.Text);

            // Each nutrition group holds one value for every day, parsed from that group's
            // TextView.
            grainGoalDB.MondayValue = grainGoalDB.TuesdayValue = grainGoalDB.WednesdayValue = grainGoalDB.ThursdayValue =
                                      grainGoalDB.FridayValue = grainGoalDB.SaturdayValue = grainGoalDB.SundayValue =
                                      HelperMethods.GetNumberRepresentation(grainGoal.Text);

            fruitGoalDB.MondayValue = fruitGoalDB.TuesdayValue = fruitGoalDB.WednesdayValue = fruitGoalDB.ThursdayValue =
                                      fruitGoalDB.FridayValue = fruitGoalDB.SaturdayValue = fruitGoalDB.SundayValue =
                                      HelperMethods.GetNumberRepresentation(fruitGoal.Text);
            
            dairyGoalDB.MondayValue = dairyGoalDB.TuesdayValue = dairyGoalDB.WednesdayValue = dairyGoalDB.ThursdayValue =
                                      dairyGoalDB.FridayValue = dairyGoalDB.SaturdayValue = dairyGoalDB.SundayValue =
                                      HelperMethods.GetNumberRepresentation(dairyGoal.Text);
            
            vegatableGoalDB.MondayValue = vegatableGoalDB.TuesdayValue = vegatableGoalDB.WednesdayValue = vegatableGoalDB.ThursdayValue =
                                          vegatableGoalDB.FridayValue = vegatableGoalDB.SaturdayValue = vegatableGoalDB.SundayValue =
                                          HelperMethods.GetNumberRepresentation(vegetableGoal.Text);
            
            proteinGoalDB.MondayValue = proteinGoalDB.TuesdayValue = proteinGoalDB.WednesdayValue = proteinGoalDB.ThursdayValue =
                                        proteinGoalDB.FridayValue = proteinGoalDB.SaturdayValue = proteinGoalDB.SundayValue =
                                        HelperMethods.GetNumberRepresentation(proteinGoal.Text);

            //update last date of goal tracking
            stepsGoal.GoalTrackingStart = activityGoal.GoalTrackingStart = sleepGoal.GoalTrackingStart = caloriesGoal.GoalTrackingStart = hydrationGoal.GoalTrackingStart = DateTime.Now;
            // Every goal but weight gets a new tracking start on each pass, whether its values
            // changed or not; weight's start is reset only in UpdateWeightGoalSettings.
            grainGoalDB.GoalTrackingStart = proteinGoalDB.GoalTrackingStart = vegatableGoalDB.GoalTrackingStart = dairyGoalDB.GoalTrackingStart = fruitGoalDB.GoalTrackingStart = DateTime.Now;
        }

        /// <summary>
        /// Runs on the UI thread. The screen is read into the goal objects here, since Android
        /// widgets may only be touched on the UI thread, and the database and cloud writes then
        /// move to a worker thread while the HUD shows.
        /// </summary>
        void OnSaveGoalsClick()
        {
            UpdateGoalSettingsBasedOnScreenValue();

            // Set before saving because SaveGoalSettings passes GlobalBundle.IsNutritionGoalsSet
            // to the cloud call.
            if (nutritionSwitch.Checked)
                GlobalBundle.IsNutritionGoalsSet = true;
            else
                GlobalBundle.IsNutritionGoalsSet = false;

            AndroidHUD.AndHUD.Shared.Show(this, "Loading...", maskType: AndroidHUD.MaskType.Clear);
            // A plain thread keeps the network call off the UI thread; all UI work it does goes
            // back through RunOnUiThread.
            Thread thread = new Thread(() =>
            {
                SaveGoalSettings(goalSettings, stepsGoal, hydrationGoal, caloriesGoal, activityGoal, sleepGoal, weightGoal, grainGoalDB, fruitGoalDB, dairyGoalDB, vegatableGoalDB, proteinGoalDB);
            });
            // The HUD stays up until the worker dismisses it on one of its three outcomes.
            thread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. The local writes come first, so the database holds the new
        /// goals whatever the cloud call returns; the parameters shadow the fields of the same
        /// names.
        /// </summary>
        public void SaveGoalSettings(DbGoalSettings goalSettings, DbGoal stepsGoal, DbGoal hydrationGoal, DbGoal caloriesGoal, DbGoal activityGoal, DbGoal sleepGoal, DbGoal weightGoal, DbGoal grainGoal, DbGoal fruitGoal, DbGoal dairyGoal, DbGoal vegetableGoal, DbGoal proteinGoal)
        {
            DatabaseHelper.InsertOrUpdateGoalSettings(goalSettings);
            DatabaseHelper.InsertOrUpdateGoal(stepsGoal);
            DatabaseHelper.InsertOrUpdateGoal(hydrationGoal);
            DatabaseHelper.InsertOrUpdateGoal(caloriesGoal);
            DatabaseHelper.InsertOrUpdateGoal(sleepGoal);
            DatabaseHelper.InsertOrUpdateGoal(activityGoal);
            DatabaseHelper.InsertOrUpdateGoal(weightGoal);
            DatabaseHelper.InsertOrUpdateGoal(grainGoal);
            DatabaseHelper.InsertOrUpdateGoal(fruitGoal);
            DatabaseHelper.InsertOrUpdateGoal(dairyGoal);
            DatabaseHelper.InsertOrUpdateGoal(vegetableGoal);
            DatabaseHelper.InsertOrUpdateGoal(proteinGoal);

			try
			{
                // The cloud result decides the outcome: true refreshes the caches and closes,
                // false reports and closes, and an exception reports in a dialog and keeps the
                // screen open.
                bool success = MeasurementsHelper.SaveGoalsOnCloud(goalSettings, stepsGoal, hydrationGoal, caloriesGoal, activityGoal, sleepGoal, weightGoal, grainGoal, fruitGoal, dairyGoal, vegetableGoal, proteinGoal, GlobalBundle.IsNutritionGoalsSet, this);

                if (success)
                {
                    // The shared caches are reloaded from the database so other screens read the
                    // saved goals.
                    GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                    GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();

                    // The current weight is stored with the decimal's default ToString, so its
                    // decimal separator follows the current culture.
                    UserDefaultsHelper.SetStringForKey("weightWhenSetGoal", DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value.ToString());
                
                    // UI work goes back to the main thread because this code runs on the worker.
                    RunOnUiThread(() =>
                    {
                        AndroidHUD.AndHUD.Shared.Dismiss();
                        Toast.MakeText(this, "Goals successfully saved", ToastLength.Long).Show();

                        // The snapshot is moved to the saved state before closing.
                        UpdateOldGoalSettings();
                        Finish();
                    });
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        AndroidHUD.AndHUD.Shared.Dismiss();
                        Toast.MakeText(this, "Couldn't save goals.", ToastLength.Long).Show();
                        // The nutrition flag is cleared even though the local database already
                        // holds the new nutrition goals.
                        GlobalBundle.IsNutritionGoalsSet = false;
                        Finish();
                    });
                }
			}
			catch (Exception e)
			{
				// Only the message is logged; the flag reset and the dialog below follow.
				Console.WriteLine("Goal settings not saved, reason " + e.Message);
                GlobalBundle.IsNutritionGoalsSet = false;
			    RunOnUiThread(() =>
			            {
                            AndroidHUD.AndHUD.Shared.Dismiss();

                            var builder = new AlertDialog.Builder(this);
                            // Not cancelable, so only OK closes it, and the activity stays open so
                            // the user can press save again.
                            builder.SetCancelable(false);
                            builder.SetTitle("Save goal failed");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage("Couldn't save goals.");

                            // The empty delegate means OK only closes the dialog.
                            builder.SetPositiveButton("OK", delegate(object ss, DialogClickEventArgs ee){
							});

                            builder.Show();
                        }

			            );
			}

        }

        /// <summary>
        /// Formats stored millilitres for display: metric returns the integer as is (2000 gives
        /// "2000"), and any other unit passes it through
        /// MeasurementsHelper.GetImperialHydrationRound with 1 as its second argument.
        /// </summary>
        string GetHydrationValueString(int value)
        {
            string result = value.ToString();
            if (unit != "Metric")
                result = MeasurementsHelper.GetImperialHydrationRound(value, 1).ToString();

            return result;
        }

        /// <summary>
        /// The saving direction: imperial input is converted with GetMetricHydrationNumber and
        /// rounded to a whole number, where Math.Round's default banker's rounding sends 591.5 to
        /// 592 and 590.5 to 590. Metric input comes back unchanged.
        /// </summary>
        float GetHydrationValue(float value)
        {
            if (unit != "Metric")
            {
                return (float)Math.Round(MeasurementsHelper.GetMetricHydrationNumber(value));
            }

            return value;
        }

        /// <summary>
        /// One handler for all seven goal switches; the sender's Id picks the branch and the panel
        /// to show or hide. Turning a goal on records it and its per-day mode in goalSettings;
        /// turning it off zeroes all seven day values and writes that goal to the database at once.
        /// The on-flag is not cleared here, since GetGoalSettings rebuilds it from the switch on
        /// save.
        /// </summary>
        void GoalSettingSwitchOnClickEvent(object sender, EventArgs e)
        {
            Android.Widget.Switch switchView = (Android.Widget.Switch)sender;
            LinearLayout settingsLayout = null;

            //sleep
            if (switchView.Id == Resource.Id.sleepSwitch)
            {
                if (switchView.Checked)
                {
                    goalSettings.IsSleepGoalOn = true;
                    if (sleepDailySwitch.Checked)
                        goalSettings.IsSleepDaySpecific = true;
                    else
                        goalSettings.IsSleepDaySpecific = false;
                }
                else
                {
                    if (sleepGoal != null)
                    {
                        sleepGoal.MondayValue = 0;
                        sleepGoal.TuesdayValue = 0;
                        sleepGoal.WednesdayValue = 0;
                        sleepGoal.ThursdayValue = 0;
                        sleepGoal.FridayValue = 0;
                        sleepGoal.SaturdayValue = 0;
                        sleepGoal.SundayValue = 0;
                        // Written immediately, so leaving without saving still keeps the zeroed
                        // goal.
                        DatabaseHelper.InsertOrUpdateGoal(sleepGoal);
                    }
                }

                settingsLayout = sleepSettings;
            }

            //hydration
            if (switchView.Id == Resource.Id.hydrationSwitch)
            {
                if (switchView.Checked)
                {
                    goalSettings.IsHydrationGoalOn = true;
                    if (hydrationDailySwitch.Checked)
                        goalSettings.IsHydrationDaySpecific = true;
                    else
                        goalSettings.IsHydrationDaySpecific = false;
                }
                else
                {
                    if (hydrationGoal != null)
                    {
                        hydrationGoal.MondayValue = 0;
                        hydrationGoal.TuesdayValue = 0;
                        hydrationGoal.WednesdayValue = 0;
                        hydrationGoal.ThursdayValue = 0;
                        hydrationGoal.FridayValue = 0;
                        hydrationGoal.SaturdayValue = 0;
                        hydrationGoal.SundayValue = 0;
                        DatabaseHelper.InsertOrUpdateGoal(hydrationGoal);
                    }
                }

                settingsLayout = hydrationSettings;
            }

            //activity
            if (switchView.Id == Resource.Id.activitySwitch)
            {
                if (switchView.Checked)
                {
                    goalSettings.IsActivityGoalOn = true;
                    if (activityDailySwitch.Checked)
                        goalSettings.IsActivityDaySpecific = true;
                    else
                        goalSettings.IsActivityDaySpecific = false;
                }
                else
                {
                    if (activityGoal != null)
                    {
                        activityGoal.MondayValue = 0;
                        activityGoal.TuesdayValue = 0;
                        activityGoal.WednesdayValue = 0;
                        activityGoal.ThursdayValue = 0;
                        activityGoal.FridayValue = 0;
                        activityGoal.SaturdayValue = 0;
                        activityGoal.SundayValue = 0;
                        DatabaseHelper.InsertOrUpdateGoal(activityGoal);
                    }
                }

                settingsLayout = activitySettings;
            }

            //steps
            if (switchView.Id == Resource.Id.stepsSwitch)
            {
                if (switchView.Checked)
                {
                    goalSettings.IsStepsGoalOn = true;
					goalSettings.IsStepsDaySpecific = stepsDailySwitch.Checked;
                }
                else
                {
                    if (stepsGoal != null)
                    {
                        stepsGoal.MondayValue = 0;
                        stepsGoal.TuesdayValue = 0;
                        stepsGoal.WednesdayValue = 0;
                        stepsGoal.ThursdayValue = 0;
                        stepsGoal.FridayValue = 0;
                        stepsGoal.SaturdayValue = 0;
                        stepsGoal.SundayValue = 0;
                        DatabaseHelper.InsertOrUpdateGoal(stepsGoal);
                    }
                }

                settingsLayout = stepsSettings;
            }

            //weight
            if (switchView.Id == Resource.Id.weightSwitch)
            {
                // Weight only shows or hides its panel; its flag is read from the switch on save.
                settingsLayout = weightSettings;
            }

            //nutrition
            if (switchView.Id == Resource.Id.nutrition_summary_switch)
            {
                settingsLayout = nutritionSettings;

                // Each time nutrition is switched on, the fields are reset to targets from the
                // user's age and gender, replacing any value picked earlier.
                if (switchView.Checked)
                {
                    DBUser user = DatabaseHelper.GetCurrentUser();
                    int userAge = user.Age;
                    // Only Gender.Male is treated as male; any other value uses the female targets.
                    bool isMaleUser = user.Gender == (int)DBEnums.Gender.Male ? true : false;
                    float grainTarget = GalriVel.CommonBusiness.GrainsTarget(isMaleUser, userAge);
                    float vegetableTarget = GalriVel.CommonBusiness.VegetablesTarget(isMaleUser, userAge);
                    // The dairy target depends on age only.
                    float dairyTarget = GalriVel.CommonBusiness.DairyTarget(userAge);
                    float proteinTarget = GalriVel.CommonBusiness.ProteinsTarget(isMaleUser, userAge);
                    float fruitsTarget = GalriVel.CommonBusiness.FruitsTarget(isMaleUser, userAge);

                    // Format "0.0#" keeps one or two decimals: 6 gives "6.0", 2.5 gives "2.5" and
                    // 1.333 gives "1.33".
                    grainGoal.Text = grainTarget.ToString("0.0#");
                    fruitGoal.Text = fruitsTarget.ToString("0.0#");
                    dairyGoal.Text = dairyTarget.ToString("0.0#");
                    vegetableGoal.Text = vegetableTarget.ToString("0.0#");
                    proteinGoal.Text = proteinTarget.ToString("0.0#");
                }
            }

            //calories
            if (switchView.Id == Resource.Id.caloriesSwitch)
            {
                if (switchView.Checked)
                {
                    goalSettings.IsCaloriesGoalOn = true;
                    goalSettings.IsCaloriesDaySpecific = caloriesDailySwitch.Checked;
                }
                else
                {
                    if (caloriesGoal != null)
                    {
                        caloriesGoal.MondayValue = 0;
                        caloriesGoal.TuesdayValue = 0;
                        caloriesGoal.WednesdayValue = 0;
                        caloriesGoal.ThursdayValue = 0;
                        caloriesGoal.FridayValue = 0;
                        caloriesGoal.SaturdayValue = 0;
                        caloriesGoal.SundayValue = 0;
                        DatabaseHelper.InsertOrUpdateGoal(caloriesGoal);
                        DatabaseHelper.InsertOrUpdateGoal(caloriesGoal);
                    }
                }

                settingsLayout = caloriesSettings;
            }


            // An unrecognised switch Id changes nothing.
            if (settingsLayout == null)
                return;
            
            // Gone removes the panel from the layout entirely, so it takes no space while hidden.
            settingsLayout.Visibility = switchView.Checked ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Per-day switch handler: the sender's Id picks the everyday and per-day panels of one
        /// goal. It leaves goalSettings alone, because the goal handler and GetGoalSettings read
        /// the per-day flag from the switch itself.
        /// </summary>
        void GoalSettingDailySwitchOnClickEvent(object sender, EventArgs e)
        {
            Android.Widget.Switch switchView = (Android.Widget.Switch)sender;
            LinearLayout settingsLayout = null;
            LinearLayout dialySettingsLayout = null;

            //sleep
            if (switchView.Id == Resource.Id.sleepEverydaySwitch)
            {
                settingsLayout = sleepEverydayValueLayout;
                dialySettingsLayout = sleepDailySettingsLayout;
            }

            //hydration
            if (switchView.Id == Resource.Id.hydrationEverydaySwitch)
            {
                settingsLayout = hydrationEverydayValueLayout;
                dialySettingsLayout = hydrationDailySettingsLayout;
            }

            //activity
            if (switchView.Id == Resource.Id.activityEverydaySwitch)
            {
                settingsLayout = activityEverydayValueLayout;
                dialySettingsLayout = activityDailySettingsLayout;
            }

            //steps
            if (switchView.Id == Resource.Id.stepsEverydaySwitch)
            {
                settingsLayout = stepsEverydayValueLayout;
                dialySettingsLayout = stepsDailySettingsLayout;
            }

            //calories
            if (switchView.Id == Resource.Id.caloriesEverydaySwitch)
            {
                settingsLayout = caloriesEverydayValueLayout;
                dialySettingsLayout = caloriesDailySettingsLayout;
            }


            if (settingsLayout == null)
                return;

            if (dialySettingsLayout == null)
                return;

            // On shows both panels; off hides only the per-day panel, so the everyday panel is
            // visible in both states.
            if (switchView.Checked)
            {
                dialySettingsLayout.Visibility = ViewStates.Visible;
                settingsLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                dialySettingsLayout.Visibility = ViewStates.Gone;
                settingsLayout.Visibility = ViewStates.Visible;
            }

        }

        /// <summary>
        /// Builds a new settings object from the eleven switch states, ignoring what the handlers
        /// set in goalSettings. Nutrition is not part of it; that flag lives in
        /// GlobalBundle.IsNutritionGoalsSet.
        /// </summary>
        private DbGoalSettings GetGoalSettings()
        {
            return new DbGoalSettings
            {
                IsActivityDaySpecific = activityDailySwitch.Checked,
                IsActivityGoalOn = activitySwitch.Checked,
                IsCaloriesDaySpecific = caloriesDailySwitch.Checked,
                IsCaloriesGoalOn = caloriesSwitch.Checked,
                IsHydrationDaySpecific = hydrationDailySwitch.Checked,
                IsHydrationGoalOn = hydrationSwitch.Checked,
                IsSleepDaySpecific = sleepDailySwitch.Checked,
                IsSleepGoalOn = sleepSwitch.Checked,
                IsStepsDaySpecific = stepsDailySwitch.Checked,
                IsStepsGoalOn = stepsSwitch.Checked,
                IsWeightGoalOn = weightSwitch.Checked

            };
        }

        void OnWeightGoalChangeClick(object sender, EventArgs e)
        {

            // All three pickers are shown as fragment dialogs under the same "dialog_fragment"
            // tag.
            var trans = FragmentManager.BeginTransaction();
            WeightPickerDialogFragment dialog = new WeightPickerDialogFragment(this, true);
            dialog.Show(trans, "dialog_fragment");

        }

        /// <summary>
        /// The tapped group's TextView is passed as sender as TextView, which is null for a sender
        /// of any other type.
        /// </summary>
        void OnNutritionGoalClick(object sender, EventArgs e)
        {
            var trans = FragmentManager.BeginTransaction();
            NutritionPickerDialogFragment dialog = new NutritionPickerDialogFragment(this, sender as TextView, true);
            dialog.Show(trans, "dialog_fragment");
        }

        /// <summary>
        /// Turns a lose/gain choice into a kilogram target. loseGainWeightProperty 0 means lose and
        /// any other value gain, and one is added to weightProperty before use. Example, metric:
        /// current 80, lose, picker value 4 gives a change of 5, goal 75, label "lose 5 kg" and
        /// goal text "75 kg".
        /// </summary>
        public void UpdateWeightGoalSettings(int loseGainWeightProperty, float weightProperty)
        {
            weightProperty = weightProperty + 1;

            float weightToChange;
            decimal lastWeight = DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value;
            weightToChange = weightProperty;

            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
            {
                weightToChange = MeasurementsHelper.GetMetricWeightNumber(weightToChange);
            }

            // The latest weight is in kilograms, so the change is converted first when imperial
            // and goalWeight ends up in kilograms.
            float goalWeight = loseGainWeightProperty == 0 ? (float)lastWeight - weightToChange : (float)lastWeight + weightToChange;

            // The same target goes to all seven days; InitializeWeightComponents reads it back
            // from Monday.
            weightGoal.MondayValue = weightGoal.TuesdayValue = weightGoal.WednesdayValue = weightGoal.ThursdayValue =
                                     weightGoal.FridayValue = weightGoal.SaturdayValue = weightGoal.SundayValue = goalWeight;

            // Only weight's tracking start is reset here; the other goals get theirs in
            // UpdateGoalSettingsBasedOnScreenValue.
            weightGoal.GoalTrackingStart = DateTime.Now;
            weightStartDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
            // The goal text uses kg only when the unit is exactly "Metric", while the label below
            // uses lbs only when it is exactly "Imperial".
            weightGoalValue.Text = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? goalWeight.ToString("#.#") + " kg" : MeasurementsHelper.GetImperialWeightNumber(goalWeight).ToString("#.#") + " lbs";

            string weightLabel = loseGainWeightProperty == 0 ? "lose " : "gain ";

            // The label shows the picked amount in the user's unit, rounded to a whole number, not
            // the converted kilogram figure.
            weightLabel += weightProperty.ToString("0");
            weightLabel += UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " lbs" : " kg";

            weightGoalChange.Text = weightLabel;
        }

        /// <summary>
        /// Writes a picked time as hours, "h" and minutes, e.g. "7" and "30" give "7h30", the text
        /// GetMinutesFromTimeString reads on save.
        /// </summary>
        public void UpdateTimeGoalSettings(string hours, string minutes, TextView toUpdate)
        {
            toUpdate.Text = hours + "h" + minutes;
        }

        /// <summary>
        /// Joins the two parts with no separator added, so any decimal point must already be in one
        /// of them. A result of exactly "0.0" is raised to "0.5", so that choice never stays at
        /// zero.
        /// </summary>
        public void UpdateNutritionGoalSettings(string wholePart, string fractionPart, TextView toUpdate)
        {
            toUpdate.Text = wholePart + fractionPart;

            if (toUpdate.Text.Equals("0.0"))
            {
                toUpdate.Text = "0.5";
            }
        }

        /// <summary>
        /// Shared by every sleep and activity field; the tapped TextView goes to the time picker.
        /// </summary>
        void OnSleepEverydayClick(object sender, EventArgs e)
        {
            var trans = FragmentManager.BeginTransaction();
            TimePickerDialogFragment dialog = new TimePickerDialogFragment(this, sender as TextView, true);
            dialog.Show(trans, "dialog_fragment");
        }

        /// <summary>
        /// Starts the service and then binds to it; a started service keeps running apart from this
        /// binding, and Bind.AutoCreate creates it if needed. The binder arrives later in
        /// CommunicationServiceConnection.OnServiceConnected.
        /// </summary>
        private void InitServiceConnection()
        {
            Intent commSvcIntent = new Intent(this, typeof(CommunicationService));

            this.commServiceConnection =
                new CommunicationServiceConnection(this);
            StartService(commSvcIntent);

            this.BindService(commSvcIntent,
                            this.commServiceConnection,
                            Bind.AutoCreate);
        }

        //to check whether goal has changed or not.
        bool IsSettingsChanged()
        {
            // Rebuilds the goal objects from the screen first, so calling this rewrites the day
            // fields and tracking starts just as a save would. The nutrition goals and the
            // nutrition flag are not compared.
            UpdateGoalSettingsBasedOnScreenValue();

            if (!goalSettings.IsEqualTo(oldGoalSettings) ||
                !hydrationGoal.IsEqualTo(oldHydrationGoal) ||
                !stepsGoal.IsEqualTo(oldStepsGoal) || 
                !caloriesGoal.IsEqualTo(oldCaloriesGoal) || 
                !weightGoal.IsEqualTo(oldWeightGoal) || 
                !sleepGoal.IsEqualTo(oldSleepGoal) ||
                !activityGoal.IsEqualTo(oldActivityGoal))
                return true;

            return false;
        }


        /// <summary>
        /// Receives the bind callbacks for InitServiceConnection and writes the binder and the
        /// bound flag straight into the owning activity.
        /// </summary>
        private class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private readonly GoalSettingsActivity activity;

            public CommunicationServiceConnection(GoalSettingsActivity activity)
            {
                this.activity = activity;
            }

            public void OnServiceConnected(ComponentName name, Android.OS.IBinder binder)
            {
                var serviceBinder = binder as CommunicationServiceBinder;

                // A binder of any other type is ignored, and isBound stays false.
                if (serviceBinder == null)
                    return;

                this.activity.commSvcBinder = serviceBinder;
                this.activity.isBound = true;
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Only the flag is cleared; commSvcBinder keeps its last reference.
                this.activity.isBound = false;
            }
        }
	}
}
