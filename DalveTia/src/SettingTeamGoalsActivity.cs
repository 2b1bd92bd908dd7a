/*
 * Lets the user edit a team's goals for sleep, hydration, activity, steps, weight change, calories
 * burned and nutrition, one panel with an on/off switch per goal type. OnCreate copies the goal
 * lists from GlobalBundle into fields, and the Initialize methods find the views, attach handlers
 * and, when editing, fill the panels from those lists. Saving rebuilds the lists from the screen:
 * editTeamsGoalList holds every goal still switched on, teamsGoalList holds only new or changed
 * goals, and targetGoalsToDeleteId holds the IDs of goals switched off. When editing, a background
 * thread registers the changed goals with the service, deletes the switched-off ones, and either
 * closes the screen or restores the list from a backup and shows an error.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Analytics;
using Android.OS;
using Android.Views;
using System.Threading;
using Android.Widget;
using System.Linq;
using AndroidHUD;
using DalveTia.Activities;


namespace DalveTia
{
	/// <summary>
	/// Registered as an activity locked to portrait; every goal panel lives in the
	/// setting_team_goals layout and its IDs are matched by the handlers below.
	/// </summary>
	[Activity (Label = "SettingTeamGoalsActivity", ScreenOrientation=ScreenOrientation.Portrait)]			
	public class SettingTeamGoalsActivity : BaseActivity
	{
		/// <summary>
		/// Comes from the "editTeam" intent extra and stays false without it; it controls
		/// prefilling, whether switched-off goals are queued for deletion, and whether saving calls
		/// the server at all.
		/// </summary>
		bool isEditing = false;
		/// <summary>
		/// Rebuilt on each save to hold only goals that are new or whose seven values differ from
		/// editTeamsGoalList; these are the goals sent to RegisterGoal.
		/// </summary>
		List<GalriVel.GoalSettings> teamsGoalList;
		/// <summary>
		/// Working set of every enabled goal. It is a new list, but its elements are the same
		/// GoalSettings objects as the GlobalBundle list it was copied from, so overwriting
		/// ValMetric on an existing entry also changes the object seen through that global list.
		/// </summary>
		List<GalriVel.GoalSettings> editTeamsGoalList;
		/// <summary>
		/// Deep copies made through the GoalSettings copy constructor before any edit, filled only
		/// when editing; used to restore editTeamsGoalList after a failed server save.
		/// </summary>
		List<GalriVel.GoalSettings> backupEditTeamsGoalList;
		/// <summary>
		/// GoalIDs of goals that existed but whose switch is now off; rebuilt by each
		/// UpdateGoalSettingsBasedOnScreenValue call and sent to DeleteGoal on save.
		/// </summary>
		List<long> targetGoalsToDeleteId;
		GalriVel.Goal hydrationGoal;
		GalriVel.Goal stepsGoal;
		GalriVel.Goal caloriesGoal;
		GalriVel.Goal weightGoal;
		GalriVel.Goal sleepGoal;
		GalriVel.Goal activityGoal;
		/// <summary>
		/// Measurement-unit setting, read during initialization and again on every resume;
		/// InitializeHydrationComponents declares its own local of the same name instead of using
		/// this field.
		/// </summary>
		string unit;

		#region UIComponents
		//sleep
		Switch sleepSwitch;
		LinearLayout sleepSettings;
		Switch sleepDailySwitch;
		LinearLayout sleepEverydayValueLayout;
		TextView sleepEverydayValueEditText;
		LinearLayout sleepDailySettingsLayout;
		TextView sleepSundayValue;
		TextView sleepMondayValue;
		TextView sleepTuesdayValue;
		TextView sleepWednesdayValue;
		TextView sleepThursdayValue;
		TextView sleepFridayValue;
		TextView sleepSaturdayValue;
		//hydration
		Switch hydrationSwitch;
		LinearLayout hydrationSettings;
		Switch hydrationDailySwitch;
		LinearLayout hydrationEverydayValueLayout;
		EditText hydrationEverydayValueEditText;
		LinearLayout hydrationDailySettingsLayout;
		EditText hydrationSundayValue;
		EditText hydrationMondayValue;
		EditText hydrationTuesdayValue;
		EditText hydrationWednesdayValue;
		EditText hydrationThursdayValue;
		EditText hydrationFridayValue;
		EditText hydrationSaturdayValue;
		TextView hydrationMeasurementUnit;
		TextView hydrationMeasurementUnitMonday;
		TextView hydrationMeasurementUnitTuesday;
		TextView hydrationMeasurementUnitWednesday;
		TextView hydrationMeasurementUnitThursday;
		TextView hydrationMeasurementUnitFriday;
		TextView hydrationMeasurementUnitSaturday;
		TextView hydrationMeasurementUnitSunday;
		//activity
		Switch activitySwitch;
		LinearLayout activitySettings;
		Switch activityDailySwitch;
		LinearLayout activityEverydayValueLayout;
		TextView activityEverydayValueEditText;
		LinearLayout activityDailySettingsLayout;
		TextView activitySundayValue;
		TextView activityMondayValue;
		TextView activityTuesdayValue;
		TextView activityWednesdayValue;
		TextView activityFridayValue;
		TextView activityThursdayValue;
		TextView activitySaturdayValue;
		//steps
		Switch stepsSwitch;
		LinearLayout stepsSettings;
		Switch stepsDailySwitch;
		LinearLayout stepsEverydayValueLayout;
		EditText stepsEverydayValueEditText;
		LinearLayout stepsDailySettingsLayout;
		EditText stepsSundayValue;
		EditText stepsMondayValue;
		EditText stepsTuesdayValue;
		EditText stepsWednesdayValue;
		EditText stepsFridayValue;
		EditText stepsThursdayValue;
		EditText stepsSaturdayValue;
		//weight goal change
		Switch weightSwitch;
		LinearLayout weightSettings;
		TextView weightGoalChange;
		TextView weightStartDate;
		TextView weightGoalValue;
		TextView weightCurrentValue;
		/// <summary>
		/// Target weight in kilograms, seeded from the stored weight goal during prefill or
		/// recomputed by UpdateWeightGoalSettings; it stays 0 if neither happens before the weight
		/// goal is built.
		/// </summary>
		float targetMetricWeight;
		//nutrition
		Switch nutritionSwitch;		
		LinearLayout nutritionSettings;
		TextView grainGoal;
		TextView fruitGoal;
		TextView dairyGoal;
		TextView vegetableGoal;
		TextView proteinGoal;
		//calories burned
		Switch caloriesSwitch;
		LinearLayout caloriesSettings;
		Switch caloriesDailySwitch;
		LinearLayout caloriesEverydayValueLayout;
		EditText caloriesEverydayValueEditText;
		LinearLayout caloriesDailySettingsLayout;
		EditText caloriesSundayValue;
		EditText caloriesMondayValue;
		EditText caloriesTuesdayValue;
		EditText caloriesWednesdayValue;
		EditText caloriesThursdayValue;
		EditText caloriesFridayValue;
		EditText caloriesSaturdayValue;
		#endregion UIComponents

		/// <summary>
		/// The list fields must be filled before InitializeEvents runs, because each component
		/// initializer reads editTeamsGoalList to prefill its panel.
		/// </summary>
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.setting_team_goals);

			ActionBar.SetCustomView (Resource.Layout.action_bar);
			ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled (true);

			FindViewById<TextView> (Resource.Id.action_bar_title).Text = "Edit Goals";

			Bundle extras = Intent.Extras;
			if (extras != null) {
				isEditing = extras.GetBoolean ("editTeam");
			}

			if (isEditing) {
				// In edit mode the working list and the changed list both start from the global
				// lists; teamsGoalList is replaced anyway when saving rebuilds it.
				teamsGoalList = new List<GalriVel.GoalSettings> (GlobalBundle.teamGoalSettings);
				editTeamsGoalList = new List<GalriVel.GoalSettings> (GlobalBundle.editTeamGoalSettings);
				backupEditTeamsGoalList = new List<GalriVel.GoalSettings> ();
				// Each entry is cloned rather than referenced, so edits written into the shared
				// objects of editTeamsGoalList never reach the backup.
				foreach(GalriVel.GoalSettings goalSetting in GlobalBundle.editTeamGoalSettings){
					GalriVel.GoalSettings toBeAdded = new GalriVel.GoalSettings (goalSetting);
					backupEditTeamsGoalList.Add (toBeAdded);
				}
			} else {
				// When creating, the working list starts from the team goal settings and no backup
				// is made, because the server is never called in this mode.
				editTeamsGoalList = new List<GalriVel.GoalSettings> (GlobalBundle.teamGoalSettings);
			}

			InitializeEvents ();

			// Records a screen view once per creation, separate from the start and stop reports
			// below.
			GoogleAnalyticsHelper.SendAppView (this);

		}

		protected override void OnStart ()
		{
			base.OnStart ();
			// Paired with ReportActivityStop in OnStop so analytics tracks how long the screen is
			// visible.
			GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Re-reads the unit setting each time the screen returns to the foreground; the panels
			// already shown are not relabelled here.
			unit = UserDefaultsHelper.GetMeasurementUnit ();

		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.setting_done_menu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Only the done button saves; any other menu item, including the home/up arrow, closes
			// the screen and discards the on-screen edits.
			if (item.ItemId == Resource.Id.done_button) {
				SaveTeamSettings ();
			} else {
				Finish ();
			}
			return true;
		}

		#region SetupEvents
		void InitializeEvents ()
		{
			InitializeComponents ();
		}
			
		/// <summary>
		/// Each section subscribes its switch handlers before it prefills, so the Checked = true
		/// assignments during prefill fire those handlers and reveal the matching panels.
		/// </summary>
		void InitializeComponents ()
		{
			InitializeSleepComponents ();
			InitializeHydrationComponents ();
			InitializeActivityComponents ();
			InitializeStepsComponents ();
			InitializeWeightComponents ();
			InitializeCaloriesComponents ();
			InitializeNutritionComponents ();

			// The nutrition switch shares the generic handler, but that handler has no case for
			// its ID and returns without showing or hiding anything.
			nutritionSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;

			// Every nutrition value opens the same picker; the nutrition values are not read by
			// UpdateGoalSettingsBasedOnScreenValue, so they are not part of the lists that saving
			// builds.
			grainGoal.Click += OnNutritionGoalClick;
			fruitGoal.Click += OnNutritionGoalClick;
			dairyGoal.Click += OnNutritionGoalClick;
			vegetableGoal.Click += OnNutritionGoalClick;
			proteinGoal.Click += OnNutritionGoalClick;

			unit = UserDefaultsHelper.GetMeasurementUnit ();
				
		}

		/// <summary>
		/// Casts the sender to the TextView that was tapped and hands it, with false, to a
		/// NutritionPickerDialogFragment shown under the "dialog_fragment" tag.
		/// </summary>
		void OnNutritionGoalClick (object sender, EventArgs e)
		{
			FragmentTransaction transaction = FragmentManager.BeginTransaction ();
			NutritionPickerDialogFragment dialogFragment = new NutritionPickerDialogFragment (this, (TextView)sender, false);
			dialogFragment.Show (transaction, "dialog_fragment");
		}

		void InitializeNutritionComponents ()
		{
			nutritionSwitch = FindViewById<Switch> (Resource.Id.goal_settings_nutrition_switch);
			nutritionSettings = FindViewById<LinearLayout> (Resource.Id.goal_settings_nutrition_layout);

			grainGoal = FindViewById<TextView> (Resource.Id.goal_settings_nutrition_grain_goal);
			fruitGoal = FindViewById<TextView> (Resource.Id.goal_settings_nutrition_fruit);
			dairyGoal = FindViewById<TextView> (Resource.Id.goal_settings_nutrition_dairy);
			vegetableGoal = FindViewById<TextView> (Resource.Id.goal_settings_nutrition_vegetable);
			proteinGoal = FindViewById<TextView> (Resource.Id.goal_settings_nutrition_protein);
		}

		/// <summary>
		/// Sleep values are TextViews rather than EditTexts; tapping any of them, everyday or
		/// per-day, opens the time picker through OnActivitySleepClick.
		/// </summary>
		void InitializeSleepComponents ()
		{
			sleepSwitch = FindViewById<Switch> (Resource.Id.goal_settings_sleep_switch);
			sleepDailySwitch = FindViewById<Switch> (Resource.Id.goal_settings_sleep_daily_switch);
			sleepEverydayValueLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_sleep_choose_everyday_value_layout);
			sleepDailySettingsLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_sleep_daily_value_layout);

			sleepSettings = FindViewById<LinearLayout> (Resource.Id.goal_settings_sleep_layout);

			sleepEverydayValueEditText = FindViewById<TextView> (Resource.Id.goal_settings_sleep_everyday_value);
			sleepEverydayValueEditText.Click += OnActivitySleepClick;

			sleepSundayValue = FindViewById<TextView> (Resource.Id.goal_settings_sleep_sunday_value);
			sleepSundayValue.Click += OnActivitySleepClick;
			sleepMondayValue = FindViewById<TextView> (Resource.Id.goal_settings_sleep_monday_value);
			sleepMondayValue.Click += OnActivitySleepClick;
			sleepTuesdayValue = FindViewById<TextView> (Resource.Id.goal_settings_sleep_tuesday_value);
			sleepTuesdayValue.Click += OnActivitySleepClick;
			sleepWednesdayValue = FindViewById<TextView> (Resource.Id.goal_settings_sleep_wednesday_value);
			sleepWednesdayValue.Click += OnActivitySleepClick;
			sleepThursdayValue = FindViewById<TextView> (Resource.Id.goal_settings_sleep_thursday_value);
			sleepThursdayValue.Click += OnActivitySleepClick;
			sleepFridayValue = FindViewById<TextView> (Resource.Id.goal_settings_sleep_friday_value);
			sleepFridayValue.Click += OnActivitySleepClick;
			sleepSaturdayValue = FindViewById<TextView> (Resource.Id.goal_settings_sleep_saturday_value);
			sleepSaturdayValue.Click += OnActivitySleepClick;
				
			// The main switch shows or hides the whole sleep panel, while the daily switch flips
			// between the single everyday value and the seven per-day values.
			sleepSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
			sleepDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

			if (isEditing) {
				// FirstOrDefault takes the first sleep goal in the list, so if two entries share
				// the type only the first is shown.
				GalriVel.GoalSettings sleepingGoal = editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Sleep);
				if (sleepingGoal != null) {
					sleepSwitch.Checked = true;
					// ValMetric holds minutes with Monday at index 0 through Sunday at index 6; a
					// stored 450 appears as "7h30".
					if (sleepingGoal.IsDaySpecific) {
						sleepDailySwitch.Checked = true;
						sleepMondayValue.Text = GetHoursValueString ((int)sleepingGoal.ValMetric [0]);
						sleepTuesdayValue.Text = GetHoursValueString ((int)sleepingGoal.ValMetric [1]);
						sleepWednesdayValue.Text = GetHoursValueString ((int)sleepingGoal.ValMetric [2]);
						sleepThursdayValue.Text = GetHoursValueString ((int)sleepingGoal.ValMetric [3]);
						sleepFridayValue.Text = GetHoursValueString ((int)sleepingGoal.ValMetric [4]);
						sleepSaturdayValue.Text = GetHoursValueString ((int)sleepingGoal.ValMetric [5]);
						sleepSundayValue.Text = GetHoursValueString ((int)sleepingGoal.ValMetric [6]);
					} else {
						// In everyday mode only the first element is displayed, since saving fills
						// all seven slots with that one value.
						sleepEverydayValueEditText.Text = GetHoursValueString ((int)sleepingGoal.ValMetric [0]);
					}
				}
			}
		}

		void InitializeHydrationComponents ()
		{
			// Any setting other than "Metric" is labelled as ounces.
			string unit = UserDefaultsHelper.GetMeasurementUnit () == "Metric" ? "ml" : "oz";

			hydrationSwitch = FindViewById<Switch> (Resource.Id.goal_settings_hydration_switch);
			hydrationDailySwitch = FindViewById<Switch> (Resource.Id.goal_settings_hydration_daily_switch);
			hydrationEverydayValueLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_hydration_choose_everyday_value_layout);
			hydrationDailySettingsLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_hydration_daily_value_layout);

			hydrationSettings = FindViewById<LinearLayout> (Resource.Id.goal_settings_hydration_layout);

			hydrationEverydayValueEditText = FindViewById<EditText> (Resource.Id.goal_settings_hydration_everyday_value);

			hydrationSundayValue = FindViewById<EditText> (Resource.Id.goal_settings_hydration_sunday_value);
			hydrationMondayValue = FindViewById<EditText> (Resource.Id.goal_settings_hydration_monday_value);
			hydrationTuesdayValue = FindViewById<EditText> (Resource.Id.goal_settings_hydration_tuesday_value);
			hydrationWednesdayValue = FindViewById<EditText> (Resource.Id.goal_settings_hydration_wednesday_value);
			hydrationThursdayValue = FindViewById<EditText> (Resource.Id.goal_settings_hydration_thursday_value);
			hydrationFridayValue = FindViewById<EditText> (Resource.Id.goal_settings_hydration_friday_value);
			hydrationSaturdayValue = FindViewById<EditText> (Resource.Id.goal_settings_hydration_saturday_value);

			hydrationMeasurementUnit = FindViewById<TextView> (Resource.Id.goal_settings_hydration_ounces_measure_unit);
			hydrationMeasurementUnitMonday = FindViewById<TextView> (Resource.Id.goal_settings_hydration_monday_measurement_unit);
			hydrationMeasurementUnitTuesday = FindViewById<TextView> (Resource.Id.goal_settings_hydration_tuesday_measurement_unit);
			hydrationMeasurementUnitWednesday = FindViewById<TextView> (Resource.Id.goal_settings_hydration_wednesday_measurement_unit);
			hydrationMeasurementUnitThursday = FindViewById<TextView> (Resource.Id.goal_settings_hydration_thursday_measurement_unit);
			hydrationMeasurementUnitFriday = FindViewById<TextView> (Resource.Id.goal_settings_hydration_friday_measurement_unit);
			hydrationMeasurementUnitSaturday = FindViewById<TextView> (Resource.Id.goal_settings_hydration_saturday_measurement_unit);
			hydrationMeasurementUnitSunday = FindViewById<TextView> (Resource.Id.goal_settings_hydration_sunday_measurement_unit);

			// The same unit label goes on the everyday field and all seven day fields.
			hydrationMeasurementUnit.Text = unit;
			hydrationMeasurementUnitMonday.Text = unit;
			hydrationMeasurementUnitTuesday.Text = unit;
			hydrationMeasurementUnitWednesday.Text = unit;
			hydrationMeasurementUnitThursday.Text = unit;
			hydrationMeasurementUnitFriday.Text = unit;
			hydrationMeasurementUnitSaturday.Text = unit;
			hydrationMeasurementUnitSunday.Text = unit;

			hydrationSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
			hydrationDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

			if (isEditing) {
				// This local shadows the hydrationGoal field; the prefill reads only the local.
				GalriVel.GoalSettings hydrationGoal = editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Hydration);
				if (hydrationGoal != null) {
					hydrationSwitch.Checked = true;
					if (hydrationGoal.IsDaySpecific) {
						hydrationDailySwitch.Checked = true;
						// Stored values are metric; GetHydrationValue converts each one to the
						// user's unit before display, and SetHydrationValue reverses this when
						// saving.
						hydrationMondayValue.Text = GetHydrationValue ((float)hydrationGoal.ValMetric [0]).ToString ();
						hydrationTuesdayValue.Text = GetHydrationValue ((float)hydrationGoal.ValMetric [1]).ToString ();
						hydrationWednesdayValue.Text = GetHydrationValue ((float)hydrationGoal.ValMetric [2]).ToString ();
						hydrationThursdayValue.Text = GetHydrationValue ((float)hydrationGoal.ValMetric [3]).ToString ();
						hydrationFridayValue.Text = GetHydrationValue ((float)hydrationGoal.ValMetric [4]).ToString ();
						hydrationSaturdayValue.Text = GetHydrationValue ((float)hydrationGoal.ValMetric [5]).ToString ();
						hydrationSundayValue.Text = GetHydrationValue ((float)hydrationGoal.ValMetric [6]).ToString ();
					} else {
						hydrationEverydayValueEditText.Text = GetHydrationValue ((float)hydrationGoal.ValMetric [0]).ToString ();
					}
				}
			}
		}

		/// <summary>
		/// Activity mirrors the sleep section: stored minutes shown as "XhY" text, and taps on any
		/// value open the time picker.
		/// </summary>
		void InitializeActivityComponents ()
		{
			activitySwitch = FindViewById<Switch> (Resource.Id.goal_settings_activity_switch);
			activityDailySwitch = FindViewById<Switch> (Resource.Id.goal_settings_activity_daily_switch);
			activityEverydayValueLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_activity_choose_everyday_value_layout);
			activityDailySettingsLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_activity_daily_value_layout);

			activitySettings = FindViewById<LinearLayout> (Resource.Id.goal_settings_activity_layout);

			activityEverydayValueEditText = FindViewById<TextView> (Resource.Id.goal_settings_activity_everyday_value);
			activityEverydayValueEditText.Click += OnActivitySleepClick;

			activitySundayValue = FindViewById<TextView> (Resource.Id.goal_settings_activity_sunday_value);
			activitySundayValue.Click += OnActivitySleepClick;
			activityMondayValue = FindViewById<TextView> (Resource.Id.goal_settings_activity_monday_value);
			activityMondayValue.Click += OnActivitySleepClick;
			activityTuesdayValue = FindViewById<TextView> (Resource.Id.goal_settings_activity_tuesday_value);
			activityTuesdayValue.Click += OnActivitySleepClick;
			activityWednesdayValue = FindViewById<TextView> (Resource.Id.goal_settings_activity_wednesday_value);
			activityWednesdayValue.Click += OnActivitySleepClick;
			activityThursdayValue = FindViewById<TextView> (Resource.Id.goal_settings_activity_thursday_value);
			activityThursdayValue.Click += OnActivitySleepClick;
			activityFridayValue = FindViewById<TextView> (Resource.Id.goal_settings_activity_friday_value);
			activityFridayValue.Click += OnActivitySleepClick;
			activitySaturdayValue = FindViewById<TextView> (Resource.Id.goal_settings_activity_saturday_value);
			activitySaturdayValue.Click += OnActivitySleepClick;

			activitySwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
			activityDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

			if (isEditing) {
				GalriVel.GoalSettings activityGoal = editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Activity);
				if (activityGoal != null) {
					activitySwitch.Checked = true;
					if (activityGoal.IsDaySpecific) {
						activityDailySwitch.Checked = true;
						activityMondayValue.Text = GetHoursValueString ((int)activityGoal.ValMetric [0]);
						activityTuesdayValue.Text = GetHoursValueString ((int)activityGoal.ValMetric [1]);
						activityWednesdayValue.Text = GetHoursValueString ((int)activityGoal.ValMetric [2]);
						activityThursdayValue.Text = GetHoursValueString ((int)activityGoal.ValMetric [3]);
						activityFridayValue.Text = GetHoursValueString ((int)activityGoal.ValMetric [4]);
						activitySaturdayValue.Text = GetHoursValueString ((int)activityGoal.ValMetric [5]);
						activitySundayValue.Text = GetHoursValueString ((int)activityGoal.ValMetric [6]);
					} else {
						activityEverydayValueEditText.Text = GetHoursValueString ((int)activityGoal.ValMetric [0]);
					}
				}
			}
		}

		/// <summary>
		/// Steps use typed EditTexts with no picker; the values are read back as numbers when
		/// saving.
		/// </summary>
		void InitializeStepsComponents ()
		{
			stepsSwitch = FindViewById<Switch> (Resource.Id.goal_settings_steps_switch);
			stepsDailySwitch = FindViewById<Switch> (Resource.Id.goal_settings_steps_daily_switch);
			stepsEverydayValueLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_steps_choose_everyday_value_layout);
			stepsDailySettingsLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_steps_daily_value_layout);

			stepsSettings = FindViewById<LinearLayout> (Resource.Id.goal_settings_steps_layout);

			stepsEverydayValueEditText = FindViewById<EditText> (Resource.Id.goal_settings_steps_everyday_value);

			stepsSundayValue = FindViewById<EditText> (Resource.Id.goal_settings_steps_sunday_value);
			stepsMondayValue = FindViewById<EditText> (Resource.Id.goal_settings_steps_monday_value);
			stepsTuesdayValue = FindViewById<EditText> (Resource.Id.goal_settings_steps_tuesday_value);
			stepsWednesdayValue = FindViewById<EditText> (Resource.Id.goal_settings_steps_wednesday_value);
			stepsThursdayValue = FindViewById<EditText> (Resource.Id.goal_settings_steps_thursday_value);
			stepsFridayValue = FindViewById<EditText> (Resource.Id.goal_settings_steps_friday_value);
			stepsSaturdayValue = FindViewById<EditText> (Resource.Id.goal_settings_steps_saturday_value);

			stepsSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
			stepsDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

			if (isEditing) {
				GalriVel.GoalSettings stepsGoal = editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Steps);
				if (stepsGoal != null) {
					stepsSwitch.Checked = true;
					if (stepsGoal.IsDaySpecific) {
						stepsDailySwitch.Checked = true;
						// Steps are shown as whole numbers; the cast to int drops any fractional
						// part of the stored decimal.
						stepsMondayValue.Text = ((int)stepsGoal.ValMetric [0]).ToString ();
						stepsTuesdayValue.Text = ((int)stepsGoal.ValMetric [1]).ToString ();
						stepsWednesdayValue.Text = ((int)stepsGoal.ValMetric [2]).ToString ();
						stepsThursdayValue.Text = ((int)stepsGoal.ValMetric [3]).ToString ();
						stepsFridayValue.Text = ((int)stepsGoal.ValMetric [4]).ToString ();
						stepsSaturdayValue.Text = ((int)stepsGoal.ValMetric [5]).ToString ();
						stepsSundayValue.Text = ((int)stepsGoal.ValMetric [6]).ToString ();
					} else {
						stepsEverydayValueEditText.Text = ((int)stepsGoal.ValMetric [0]).ToString ();
					}
				}
			}
		}

		/// <summary>
		/// The weight panel has no daily mode; a tap anywhere on it opens the weight picker, which
		/// reports back through UpdateWeightGoalSettings.
		/// </summary>
		void InitializeWeightComponents ()
		{
			weightSwitch = FindViewById<Switch> (Resource.Id.goal_settings_weight_change_switch);
			weightSettings = FindViewById<LinearLayout> (Resource.Id.goal_settings_weight_change_layout);

			weightStartDate = FindViewById<TextView> (Resource.Id.goal_settings_start_date);
			weightGoalValue = FindViewById<TextView> (Resource.Id.goal_settings_goal_value);
			weightCurrentValue = FindViewById<TextView> (Resource.Id.goal_settings_current_value);
			weightGoalChange = FindViewById<TextView> (Resource.Id.goal_settings_goal_change);

			// Reads the nullable weight through .Value, so the local user must have both metric
			// and imperial weight set before this screen opens.
			if (UserDefaultsHelper.GetMeasurementUnit () == "Metric") {
				weightCurrentValue.Text = GlobalBundle.localUser.WeightMetric.Value.ToString ("#.#") + " kg";
			} else {
				weightCurrentValue.Text = GlobalBundle.localUser.WeightImperial.Value.ToString ("#.#") + " lbs";
			}


			weightSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
			weightSettings.Click += OnWeightGoalChangeClick;

			if (isEditing) {
				GalriVel.GoalSettings weightChangeGoal = editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Weight);
				if (weightChangeGoal != null) {
					weightSwitch.Checked = true;
					// Seeding the field here means saving without touching the picker sends the
					// same target again, and AreTheSame then keeps the goal out of teamsGoalList.
					targetMetricWeight = (float)weightChangeGoal.ValMetric [0];

					// ValMetric is kilograms; the imperial display converts the first value to
					// pounds.
					weightGoalValue.Text = UserDefaultsHelper.GetMeasurementUnit () == "Metric" ? weightChangeGoal.ValMetric [0].ToString ("#.#") + " kg" : 
						MeasurementsHelper.GetImperialWeightNumber (Convert.ToSingle (weightChangeGoal.ValMetric [0])).ToString ("#.#") + " lbs";

					// GoalTrackingStart is a string, parsed with Convert.ToDateTime and shown as
					// year-month-day.
					weightStartDate.Text = Convert.ToDateTime(weightChangeGoal.GoalTrackingStart).ToString ("yyyy-MM-dd");
					weightGoalChange.Text = string.Empty;
					// The sign of current minus target picks the word. With a current 80 kg and a
					// target of 75 kg, 80 − 75 = 5 is not below zero, so the text reads "lose 5
					// kg"; equal weights also take the "lose" branch.
					if (GlobalBundle.localUser.WeightMetric.Value - weightChangeGoal.ValMetric [0] < 0) {
						if (UserDefaultsHelper.GetMeasurementUnit () == "Metric") {
							weightGoalChange.Text += "gain " + (Math.Round ((float)GlobalBundle.localUser.WeightMetric.Value, 1) - Math.Round ((float)weightChangeGoal.ValMetric [0], 1)).ToString ("#.#");
						} else {
							// The imperial text subtracts two values that were each rounded to one
							// decimal in pounds, not a converted kilogram difference.
							weightGoalChange.Text += "gain " + (Math.Round ((float)GlobalBundle.localUser.WeightImperial.Value, 1) - Math.Round (MeasurementsHelper.GetImperialWeightNumber (Convert.ToSingle (weightChangeGoal.ValMetric [0])), 1)).ToString ("#.#");
						}
					} else {
						if (UserDefaultsHelper.GetMeasurementUnit () == "Metric") {
							weightGoalChange.Text += "lose " + (Math.Round ((float)GlobalBundle.localUser.WeightMetric.Value, 1) - Math.Round ((float)weightChangeGoal.ValMetric [0], 1)).ToString ("#.#");
						} else {
							weightGoalChange.Text += "lose " + (Math.Round ((float)GlobalBundle.localUser.WeightImperial.Value, 1) - Math.Round (MeasurementsHelper.GetImperialWeightNumber (Convert.ToSingle (weightChangeGoal.ValMetric [0])), 1)).ToString ("#.#");
						}
					}
					// The unit suffix is appended separately after the verb and number were built.
					if (UserDefaultsHelper.GetMeasurementUnit () == "Metric") {
						weightGoalChange.Text += " kg";
					} else {
						weightGoalChange.Text += " lbs";
					}

				}
			}
		}

		/// <summary>
		/// Calories follow the steps pattern: typed EditTexts, an everyday/per-day switch, and
		/// prefilling only in edit mode.
		/// </summary>
		void InitializeCaloriesComponents ()
		{

			caloriesSwitch = FindViewById<Switch> (Resource.Id.goal_settings_calories_switch);
			caloriesDailySwitch = FindViewById<Switch> (Resource.Id.goal_settings_calories_daily_switch);
			caloriesEverydayValueLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_calories_choose_everyday_value_layout);
			caloriesDailySettingsLayout = FindViewById<LinearLayout> (Resource.Id.goal_settings_calories_daily_value_layout);

			caloriesSettings = FindViewById<LinearLayout> (Resource.Id.goal_settings_calories_layout);

			caloriesEverydayValueEditText = FindViewById<EditText> (Resource.Id.goal_settings_calories_everyday_value);

			caloriesSundayValue = FindViewById<EditText> (Resource.Id.goal_settings_calories_sunday_value);
			caloriesMondayValue = FindViewById<EditText> (Resource.Id.goal_settings_calories_monday_value);
			caloriesTuesdayValue = FindViewById<EditText> (Resource.Id.goal_settings_calories_tuesday_value);
			caloriesWednesdayValue = FindViewById<EditText> (Resource.Id.goal_settings_calories_wednesday_value);
			caloriesThursdayValue = FindViewById<EditText> (Resource.Id.goal_settings_calories_thursday_value);
			caloriesFridayValue = FindViewById<EditText> (Resource.Id.goal_settings_calories_friday_value);
			caloriesSaturdayValue = FindViewById<EditText> (Resource.Id.goal_settings_calories_saturday_value);
			caloriesSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
			caloriesDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

			if (isEditing) {
				GalriVel.GoalSettings calorieGoal = editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn);
				if (calorieGoal != null) {
					caloriesSwitch.Checked = true;
					if (calorieGoal.IsDaySpecific) {
						caloriesDailySwitch.Checked = true;
						// Unlike steps, the decimal is shown through its own ToString with no int
						// cast, so stored fractions stay visible.
						caloriesMondayValue.Text = calorieGoal.ValMetric [0].ToString ();
						caloriesTuesdayValue.Text = calorieGoal.ValMetric [1].ToString ();
						caloriesWednesdayValue.Text = calorieGoal.ValMetric [2].ToString ();
						caloriesThursdayValue.Text = calorieGoal.ValMetric [3].ToString ();
						caloriesFridayValue.Text = calorieGoal.ValMetric [4].ToString ();
						caloriesSaturdayValue.Text = calorieGoal.ValMetric [5].ToString ();
						caloriesSundayValue.Text = calorieGoal.ValMetric [6].ToString ();
					} else {
						caloriesEverydayValueEditText.Text = calorieGoal.ValMetric [0].ToString ();
					}
				}
			}
		}
		#endregion SetupEvents

		#region UpdateSettingForSaving
		/// <summary>
		/// Rebuilds the lists from the screen, one goal type at a time, in the fixed order steps,
		/// calories, hydration, sleep, activity, weight; that order is also the order of the server
		/// calls. It writes the screen values into editTeamsGoalList, so a second call in a row
		/// finds no differences and leaves teamsGoalList without those goals.
		/// </summary>
		void UpdateGoalSettingsBasedOnScreenValue ()
		{
			// Both output lists start empty on every call, so results from an earlier call never
			// carry over.
			teamsGoalList = new List<GalriVel.GoalSettings> ();
			targetGoalsToDeleteId = new List<long> ();

			//Steps
			if (stepsSwitch.Checked) {
				// Every rebuilt goal is stamped with the current time in the server date format,
				// whether or not its values changed.
				GalriVel.GoalSettings newStepGoalSetting = new GalriVel.GoalSettings () {
					GoalTypeID = (byte)DBEnums.GoalType.Steps,
					GoalTrackingStart = DateTime.Now.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
				};
				List<decimal> stepValues = new List<decimal> ();

				// In everyday mode the one typed value is repeated seven times, so every goal has
				// seven entries; "8000" becomes seven 8000s.
				if (!stepsDailySwitch.Checked) {
					newStepGoalSetting.IsDaySpecific = false;
					stepValues.AddRange (Enumerable.Repeat ((decimal)HelperMethods.GetNumberRepresentation (stepsEverydayValueEditText.Text), 7));
				} else {
					// Per-day values are read Monday first to match the index order used when
					// prefilling.
					stepValues.Add ((decimal)HelperMethods.GetNumberRepresentation (stepsMondayValue.Text));
					stepValues.Add ((decimal)HelperMethods.GetNumberRepresentation (stepsTuesdayValue.Text));
					stepValues.Add ((decimal)HelperMethods.GetNumberRepresentation (stepsWednesdayValue.Text));
					stepValues.Add ((decimal)HelperMethods.GetNumberRepresentation (stepsThursdayValue.Text));
					stepValues.Add ((decimal)HelperMethods.GetNumberRepresentation (stepsFridayValue.Text));
					stepValues.Add ((decimal)HelperMethods.GetNumberRepresentation (stepsSaturdayValue.Text));
					stepValues.Add ((decimal)HelperMethods.GetNumberRepresentation (stepsSundayValue.Text));
					newStepGoalSetting.IsDaySpecific = true;
				}
				// Both ValImperial and ValMetric refer to the same list instance.
				newStepGoalSetting.ValImperial = stepValues;
				newStepGoalSetting.ValMetric = stepValues;

				// The goal goes to teamsGoalList only when there is no existing steps goal, or
				// when AreTheSame finds a differing value.
				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Steps) == null || 
					!AreTheSame (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Steps).ValMetric, newStepGoalSetting.ValMetric)) {
					teamsGoalList.Add (newStepGoalSetting);
				}

				// An existing entry is kept, together with its GoalID, and only its values and
				// day-specific flag are overwritten; its GoalTrackingStart is not replaced.
				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Steps) == null) {
					editTeamsGoalList.Add (newStepGoalSetting);
				} else {
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Steps).ValMetric = newStepGoalSetting.ValMetric;
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Steps).IsDaySpecific = newStepGoalSetting.IsDaySpecific;
				}
			} else if (!stepsSwitch.Checked && editTeamsGoalList != null && editTeamsGoalList.Count > 0 && isEditing) {
				if (editTeamsGoalList.FirstOrDefault (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Steps) != null) {
					targetGoalsToDeleteId.Add (editTeamsGoalList.First (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Steps).GoalID);
					editTeamsGoalList.RemoveAll (item => item.GoalTypeID == (byte)DBEnums.GoalType.Steps);
				}
			}

			//Calories
			if (caloriesSwitch.Checked) {
				GalriVel.GoalSettings newCaloriesGoalSetting = new GalriVel.GoalSettings () {
					GoalTypeID = (byte)DBEnums.GoalType.CalorieBurn,
					GoalTrackingStart = DateTime.Now.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
				};

				List<decimal> calorieValues = new List<decimal> ();

				if (!caloriesDailySwitch.Checked) {
					newCaloriesGoalSetting.IsDaySpecific = false;
					calorieValues.AddRange (Enumerable.Repeat ((decimal)HelperMethods.GetNumberRepresentation (caloriesEverydayValueEditText.Text), 7));
				} else {
					calorieValues.Add ((decimal)HelperMethods.GetNumberRepresentation (caloriesMondayValue.Text));
					calorieValues.Add ((decimal)HelperMethods.GetNumberRepresentation (caloriesTuesdayValue.Text));
					calorieValues.Add ((decimal)HelperMethods.GetNumberRepresentation (caloriesWednesdayValue.Text));
					calorieValues.Add ((decimal)HelperMethods.GetNumberRepresentation (caloriesThursdayValue.Text));
					calorieValues.Add ((decimal)HelperMethods.GetNumberRepresentation (caloriesFridayValue.Text));
					calorieValues.Add ((decimal)HelperMethods.GetNumberRepresentation (caloriesSaturdayValue.Text));
					calorieValues.Add ((decimal)HelperMethods.GetNumberRepresentation (caloriesSundayValue.Text));
					newCaloriesGoalSetting.IsDaySpecific = true;
				}
				newCaloriesGoalSetting.ValImperial = calorieValues;
				newCaloriesGoalSetting.ValMetric = calorieValues;

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn) == null || 
					!AreTheSame (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn).ValMetric, newCaloriesGoalSetting.ValMetric)) {
					teamsGoalList.Add (newCaloriesGoalSetting);
				}

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn) == null) {
					editTeamsGoalList.Add (newCaloriesGoalSetting);
				} else {
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn).ValMetric = newCaloriesGoalSetting.ValMetric;
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn).IsDaySpecific = newCaloriesGoalSetting.IsDaySpecific;
				}
			} else if (!caloriesSwitch.Checked && teamsGoalList != null && editTeamsGoalList.Count > 0 && isEditing) {
				if (editTeamsGoalList.FirstOrDefault (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn) != null) {
					targetGoalsToDeleteId.Add (editTeamsGoalList.First (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn).GoalID); 
					editTeamsGoalList.RemoveAll (item => item.GoalTypeID == (byte)DBEnums.GoalType.CalorieBurn);
				}
			}

			//Hydration
			if (hydrationSwitch.Checked) {
				GalriVel.GoalSettings newHydrationGoalSetting = new GalriVel.GoalSettings () {
					GoalTypeID = (byte)DBEnums.GoalType.Hydration,
					GoalTrackingStart = DateTime.Now.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
				};

				List<decimal> hydrationValues = new List<decimal> ();

				if (!hydrationDailySwitch.Checked) {
					newHydrationGoalSetting.IsDaySpecific = false;
					hydrationValues.AddRange (Enumerable.Repeat ((decimal)SetHydrationValue (HelperMethods.GetNumberRepresentation (hydrationEverydayValueEditText.Text)), 7));
				} else {
					hydrationValues.Add ((decimal)SetHydrationValue (HelperMethods.GetNumberRepresentation (hydrationMondayValue.Text)));
					hydrationValues.Add ((decimal)SetHydrationValue (HelperMethods.GetNumberRepresentation (hydrationTuesdayValue.Text)));
					hydrationValues.Add ((decimal)SetHydrationValue (HelperMethods.GetNumberRepresentation (hydrationWednesdayValue.Text)));
					hydrationValues.Add ((decimal)SetHydrationValue (HelperMethods.GetNumberRepresentation (hydrationThursdayValue.Text)));
					hydrationValues.Add ((decimal)SetHydrationValue (HelperMethods.GetNumberRepresentation (hydrationFridayValue.Text)));
					hydrationValues.Add ((decimal)SetHydrationValue (HelperMethods.GetNumberRepresentation (hydrationSaturdayValue.Text)));
					hydrationValues.Add ((decimal)SetHydrationValue (HelperMethods.GetNumberRepresentation (hydrationSundayValue.Text)));
					newHydrationGoalSetting.IsDaySpecific = true;
				}
				newHydrationGoalSetting.ValImperial = hydrationValues;
				newHydrationGoalSetting.ValMetric = hydrationValues;

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Hydration) == null || 
					!AreTheSame (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Hydration).ValMetric, newHydrationGoalSetting.ValMetric)) {
					teamsGoalList.Add (newHydrationGoalSetting);
				}

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Hydration) == null) {
					editTeamsGoalList.Add (newHydrationGoalSetting);
				} else {
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Hydration).ValMetric = newHydrationGoalSetting.ValMetric;
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Hydration).IsDaySpecific = newHydrationGoalSetting.IsDaySpecific;
				}
			} else if (!hydrationSwitch.Checked && editTeamsGoalList != null && editTeamsGoalList.Count > 0 && isEditing) {
				if (editTeamsGoalList.FirstOrDefault (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Hydration) != null) {
					targetGoalsToDeleteId.Add (editTeamsGoalList.First (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Hydration).GoalID);
					editTeamsGoalList.RemoveAll (item => item.GoalTypeID == (byte)DBEnums.GoalType.Hydration);
				}
			}

			//Sleep
			if (sleepSwitch.Checked) {
				GalriVel.GoalSettings newSleepGoalSetting = new GalriVel.GoalSettings () {
					GoalTypeID = (byte)DBEnums.GoalType.Sleep,
					GoalTrackingStart = DateTime.Now.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
				};

				List<decimal> sleepMinutesValues = new List<decimal> ();

				if (!sleepDailySwitch.Checked) {
					newSleepGoalSetting.IsDaySpecific = false;
					sleepMinutesValues.AddRange (
						Enumerable.Repeat ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (sleepEverydayValueEditText.Text)), 7));
				} else {
					sleepMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (sleepMondayValue.Text)));
					sleepMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (sleepTuesdayValue.Text)));
					sleepMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (sleepWednesdayValue.Text)));
					sleepMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (sleepThursdayValue.Text)));
					sleepMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (sleepFridayValue.Text)));
					sleepMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (sleepSaturdayValue.Text)));
					sleepMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (sleepSundayValue.Text)));
					newSleepGoalSetting.IsDaySpecific = true;
				}
				newSleepGoalSetting.ValImperial = sleepMinutesValues;
				newSleepGoalSetting.ValMetric = sleepMinutesValues;

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Sleep) == null || 
					!AreTheSame(editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Sleep).ValMetric, newSleepGoalSetting.ValMetric)) {
					teamsGoalList.Add (newSleepGoalSetting);
				}

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Sleep) == null) {
					editTeamsGoalList.Add (newSleepGoalSetting);
				} else {
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Sleep).ValMetric = newSleepGoalSetting.ValMetric;
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Sleep).IsDaySpecific = newSleepGoalSetting.IsDaySpecific;
				}
			} else if (!sleepSwitch.Checked && editTeamsGoalList != null && editTeamsGoalList.Count > 0 && isEditing) {
				if (editTeamsGoalList.FirstOrDefault (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Sleep) != null) {
					targetGoalsToDeleteId.Add (editTeamsGoalList.First (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Sleep).GoalID); 
					editTeamsGoalList.RemoveAll (item => item.GoalTypeID == (byte)DBEnums.GoalType.Sleep);
				}
			}

			//Activity
			if (activitySwitch.Checked) {
				GalriVel.GoalSettings newActivityGoalSetting = new GalriVel.GoalSettings () {
					GoalTypeID = (byte)DBEnums.GoalType.Activity,
					GoalTrackingStart = DateTime.Now.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
				};

				List<decimal> activityMinutesValues = new List<decimal> ();

				if (!activityDailySwitch.Checked) {
					newActivityGoalSetting.IsDaySpecific = false;
					activityMinutesValues.AddRange (
						Enumerable.Repeat ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (activityEverydayValueEditText.Text)), 7));
				} else {
					activityMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (activityMondayValue.Text)));
					activityMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (activityTuesdayValue.Text)));
					activityMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (activityWednesdayValue.Text)));
					activityMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (activityThursdayValue.Text)));
					activityMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (activityFridayValue.Text)));
					activityMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (activitySaturdayValue.Text)));
					activityMinutesValues.Add ((decimal)(MeasurementsHelper.GetMinutesFromTimeString (activitySundayValue.Text)));
					newActivityGoalSetting.IsDaySpecific = true;
				}
				newActivityGoalSetting.ValImperial = activityMinutesValues;
				newActivityGoalSetting.ValMetric = activityMinutesValues;

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Activity) == null || 
					!AreTheSame (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Activity).ValMetric, newActivityGoalSetting.ValMetric)) {
					teamsGoalList.Add (newActivityGoalSetting);
				}

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Activity) == null) {
					editTeamsGoalList.Add (newActivityGoalSetting);
				} else {
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Activity).ValMetric = newActivityGoalSetting.ValMetric;
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Activity).IsDaySpecific = newActivityGoalSetting.IsDaySpecific;
				}
			} else if (!activitySwitch.Checked && editTeamsGoalList != null && editTeamsGoalList.Count > 0 && isEditing) {
				if (editTeamsGoalList.FirstOrDefault (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Activity) != null) {
					targetGoalsToDeleteId.Add (editTeamsGoalList.First (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Activity).GoalID);
					editTeamsGoalList.RemoveAll (item => item.GoalTypeID == (byte)DBEnums.GoalType.Activity);
				}
			}

			//Weight
			if (weightSwitch.Checked) {
				// The weight goal has no per-day form. The single target from the picker is
				// repeated seven times so that it fits the seven-value layout AreTheSame compares.
				// If the picker was never used, targetMetricWeight holds the stored target, or 0
				// when there was no weight goal before.
				List<decimal> weightValues = new List<decimal> {
					(decimal)targetMetricWeight,
					(decimal)targetMetricWeight,
					(decimal)targetMetricWeight,
					(decimal)targetMetricWeight,
					(decimal)targetMetricWeight,
					(decimal)targetMetricWeight,
					(decimal)targetMetricWeight
				};

				// Only ValMetric is filled for weight; IsDaySpecific and ValImperial stay at their
				// defaults.
				GalriVel.GoalSettings newWeightGoalSetting = new GalriVel.GoalSettings () {
					GoalTypeID = (byte)DBEnums.GoalType.Weight,
					GoalTrackingStart = DateTime.Now.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
					ValMetric = weightValues
				};

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Weight) == null || 
					!AreTheSame (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Weight).ValMetric, newWeightGoalSetting.ValMetric)) {
					teamsGoalList.Add (newWeightGoalSetting);
				}

				if (editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Weight) == null) {
					editTeamsGoalList.Add (newWeightGoalSetting);
				} else {
					// An existing weight entry only has its values replaced, because the weight
					// goal has no day-specific flag to carry over.
					editTeamsGoalList.FirstOrDefault (item => item.GoalTypeID == (byte)DBEnums.GoalType.Weight).ValMetric = newWeightGoalSetting.ValMetric;
				}
			} else if (!weightSwitch.Checked && editTeamsGoalList != null && editTeamsGoalList.Count > 0 && isEditing) {
				if (editTeamsGoalList.FirstOrDefault (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Weight) != null) {
					targetGoalsToDeleteId.Add (editTeamsGoalList.First (item1 => item1.GoalTypeID == (byte)DBEnums.GoalType.Weight).GoalID);
					editTeamsGoalList.RemoveAll (item => item.GoalTypeID == (byte)DBEnums.GoalType.Weight);
				}
			}
		}

		/// <summary>
		/// Maps a goal's main switch to its panel and shows or hides that panel; it also runs when
		/// prefilling sets Checked from code.
		/// </summary>
		void GoalSettingSwitchOnClickEvent (object sender, EventArgs e)
		{
			Switch toggle = (Switch)sender;
			LinearLayout outputLayout = null;
			switch (toggle.Id) {
			case Resource.Id.goal_settings_sleep_switch:
				outputLayout = sleepSettings;
				break;
			case Resource.Id.goal_settings_hydration_switch:
				outputLayout = hydrationSettings;
				break;
			case Resource.Id.goal_settings_activity_switch:
				outputLayout = activitySettings;
				break;
			case Resource.Id.goal_settings_steps_switch:
				outputLayout = stepsSettings;
				break;
			case Resource.Id.goal_settings_weight_change_switch:
				outputLayout = weightSettings;
				break;
			case Resource.Id.goal_settings_calories_switch:
				outputLayout = caloriesSettings;
				break;
			// Any other switch, including the nutrition switch, leaves the screen unchanged.
			default:
				return;
			}

			if (toggle.Checked == true)
				outputLayout.Visibility = ViewStates.Visible;
			else
				outputLayout.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Checked shows the seven-day layout and hides the everyday layout, and unchecked does the
		/// reverse. Hidden values are not cleared, but saving reads only the fields of the mode
		/// that is selected.
		/// </summary>
		void GoalSettingDailySwitchOnClickEvent (object sender, EventArgs e)
		{
			Switch dailyToggle = (Switch)sender;
			LinearLayout widgetToHide = null;
			LinearLayout widgetToShow = null;

			switch (dailyToggle.Id) {
			case Resource.Id.goal_settings_sleep_daily_switch:
				widgetToHide = sleepEverydayValueLayout;
				widgetToShow = sleepDailySettingsLayout;
				break;
			case Resource.Id.goal_settings_hydration_daily_switch:
				widgetToHide = hydrationEverydayValueLayout;
				widgetToShow = hydrationDailySettingsLayout;
				break;
			case Resource.Id.goal_settings_activity_daily_switch:
				widgetToHide = activityEverydayValueLayout;
				widgetToShow = activityDailySettingsLayout;
				break;
			case Resource.Id.goal_settings_steps_daily_switch:
				widgetToHide = stepsEverydayValueLayout;
				widgetToShow = stepsDailySettingsLayout;
				break;
			case Resource.Id.goal_settings_calories_daily_switch:
				widgetToHide = caloriesEverydayValueLayout;
				widgetToShow = caloriesDailySettingsLayout;
				break;
			default:
				return;
			}

			// Guards against a layout lookup that returned null, so a missing view is skipped
			// rather than dereferenced.
			if (widgetToHide == null)
				return;

			if (widgetToShow == null)
				return;
			
			if (dailyToggle.Checked) {
				widgetToHide.Visibility = ViewStates.Gone;
				widgetToShow.Visibility = ViewStates.Visible;
			} else {
				widgetToShow.Visibility = ViewStates.Gone;
				widgetToHide.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Rebuilds the lists from the screen and publishes them to GlobalBundle before any server
		/// work. When creating, that is all it does before closing.
		/// </summary>
		void SaveTeamSettings ()
		{
			UpdateGoalSettingsBasedOnScreenValue ();

			GlobalBundle.teamGoalSettings = teamsGoalList;
			GlobalBundle.editTeamGoalSettings = editTeamsGoalList;

			if (isEditing) {
				// The HUD covers the screen while the background thread talks to the service and
				// is dismissed on every exit path.
				AndHUD.Shared.Show (this, "Loading...", -1, MaskType.Clear);
				Thread refreshListThread;
				// The service calls return their results directly, so they run on a separate
				// thread, and all UI work is sent back through RunOnUiThread.
				refreshListThread = new Thread (new ThreadStart (() => {
					try {
						//call server
						foreach (GalriVel.GoalSettings goal in GlobalBundle.teamGoalSettings) {
							GalriVel.Goal newGoal = new GalriVel.Goal {
								GoalTypeId = (int)goal.GoalTypeID,
								GoalTrackingStart = goal.GoalTrackingStart,
								IsDaySpecific = goal.IsDaySpecific,
								PopulationId = GlobalBundle.teamToEditPopulation.PopulationId.Value
							};
							// Weight always sends its single value; other types send their first
							// value here only when DatabaseHelper.enable_daily_specific_goal is
							// off.
							if (newGoal.GoalTypeId == (int)DBEnums.GoalType.Weight) {
								newGoal.ValueMetric = goal.ValMetric [0];
							} else if (!DatabaseHelper.enable_daily_specific_goal)
								newGoal.ValueMetric = goal.ValMetric [0];
							
							GalriVel.GoalSettings returnObject = GalriVel.ServiceHandler.Instance.RegisterGoal (GlobalBundle.session.SessionId, newGoal);

							// For non-weight goals the values are then pushed against the
							// GoalsDefaultID that RegisterGoal returned, or 0 when it returned
							// none.
							if (newGoal.GoalTypeId != (int)DBEnums.GoalType.Weight) {
								if (goal.IsDaySpecific) {
									// Seven strings in Monday-first order, matching the ValMetric
									// layout.
									List<string> tempValues = new List<string> {
										goal.ValMetric [0].ToString (),
										goal.ValMetric [1].ToString (),
										goal.ValMetric [2].ToString (),
										goal.ValMetric [3].ToString (),
										goal.ValMetric [4].ToString (),
										goal.ValMetric [5].ToString (),
										goal.ValMetric [6].ToString ()
									};
									GalriVel.ServiceHandler.Instance.UpdateGoalValuePerDay (GlobalBundle.session.SessionId, returnObject.GoalsDefaultID ?? 0, null, tempValues, goal.GoalTrackingStart);
								} else {
									// Everyday goals send only the first value, which equals all
									// seven.
									GalriVel.ServiceHandler.Instance.UpdateGoalValueAllDays (GlobalBundle.session.SessionId, returnObject.GoalsDefaultID ?? 0, "0", goal.ValMetric [0].ToString (), goal.GoalTrackingStart);
								}
							}
						}

						// Deletions run after all registrations; each one also removes entries
						// with that ID from the published list.
						foreach (long targetId in targetGoalsToDeleteId) {
							GalriVel.ServiceHandler.Instance.DeleteGoal (GlobalBundle.session.SessionId, targetId);
							// The long ID is cast to int before comparing it with GoalID.
							GlobalBundle.editTeamGoalSettings.RemoveAll (item => item.GoalID == (int)targetId);
						}

						RunOnUiThread (() => {
							AndHUD.Shared.Dismiss ();
						});

					} catch (Exception) {
						RunOnUiThread (() => {
							AndHUD.Shared.Dismiss ();
							// Fresh copies are taken so the backup stays untouched for another
							// attempt. Only the field is restored;
							// GlobalBundle.editTeamGoalSettings still refers to the list published
							// before the thread started.
							editTeamsGoalList = backupEditTeamsGoalList.Select (item => new GalriVel.GoalSettings (item)).ToList ();
							AlertDialog.Builder builder = new AlertDialog.Builder (this);
							builder.SetCancelable (false);
							builder.SetTitle ("Save goal failed");
							builder.SetIcon (global::Android.Resource.Drawable.IcDialogAlert);
							builder.SetMessage ("Couldn't save team goals.");
							builder.SetPositiveButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
								return;
							});
							builder.Show ();
						});

						// Returning here skips the success path, so the screen stays open after
						// the error dialog.
						return;
					}
					// Reached only when every call succeeded; the screen closes after the HUD is
					// dismissed.
					RunOnUiThread (() => {
						AndHUD.Shared.Dismiss ();
						Finish ();
					});
				}));
				refreshListThread.Start ();



			} else {
				Finish ();
			}       
		}

		/// <summary>
		/// Converts a value typed in the user's unit to metric for storage. Metric values pass
		/// through unchanged; otherwise the string from GetMetricHydration has its last two
		/// characters removed and the rest is parsed as a float.
		/// </summary>
		float SetHydrationValue (float value)
		{
			if (UserDefaultsHelper.GetMeasurementUnit () != "Metric") {
				string measuringValue = MeasurementsHelper.GetMetricHydration (value);
				value = float.Parse (measuringValue.Substring (0, measuringValue.Length - 2));
			}
			return value;
		}

		/// <summary>
		/// Inverse of SetHydrationValue for display: the stored metric value goes through
		/// GetImperialHydration with the same last-two-characters trim.
		/// </summary>
		float GetHydrationValue (float value)
		{
			if (UserDefaultsHelper.GetMeasurementUnit () != "Metric") { 
				string measuringValue = MeasurementsHelper.GetImperialHydration (value);
				value = float.Parse (measuringValue.Substring (0, measuringValue.Length - 2));
			}

			return value;
		}

		/// <summary>
		/// Shared by every sleep and activity value: the tapped TextView, cast from the sender, is
		/// passed to the time picker together with false.
		/// </summary>
		void OnActivitySleepClick (object sender, EventArgs e)
		{
			FragmentTransaction transaction = FragmentManager.BeginTransaction ();
			TimePickerDialogFragment dialogFragment = new TimePickerDialogFragment (this, (TextView)sender, false);
			dialogFragment.Show (transaction, "dialog_fragment");
		}

		/// <summary>
		/// Opens the weight picker without a target view; the new target comes back through
		/// UpdateWeightGoalSettings.
		/// </summary>
		void OnWeightGoalChangeClick (object sender, EventArgs e)
		{
			FragmentTransaction transaction = FragmentManager.BeginTransaction ();
			WeightPickerDialogFragment dialogFragment = new WeightPickerDialogFragment (this, false);
			dialogFragment.Show (transaction, "dialog_fragment");
		}

		/// <summary>
		/// Writes the same "XhY" format that GetHoursValueString produces; hours "7" and minutes
		/// "30" give "7h30".
		/// </summary>
		public void SetTeamTimeSettings (string hours, string minutes, TextView toUpdate)
		{
			toUpdate.Text = hours + "h" + minutes;
		}

		/// <summary>
		/// Splits a minute count into whole hours and the remainder, with no zero padding: 450
		/// gives "7h30", 65 gives "1h5", and 0 gives "0h0".
		/// </summary>
		public static string GetHoursValueString (int value)
		{
			int hours = value / 60;
			int minutes = value % 60;

			return hours.ToString () + "h" + minutes.ToString ();
		}

		/// <summary>
		/// Computes a kilogram target from a lose/gain choice and an amount, then updates the
		/// weight panel. With loseGainWeightProperty 0, weightProperty 4 and a current 80 kg in
		/// metric, the amount becomes 5, the target 75 kg, and the text "lose 5 kg".
		/// </summary>
		public void UpdateWeightGoalSettings (int loseGainWeightProperty, float weightProperty)
		{
			// The incoming amount is raised by one before any use, so 0 means a change of 1.
			weightProperty += 1;
			float realWeightProperty = weightProperty;
			decimal? realCurrentWeightInKg = GlobalBundle.localUser.WeightMetric;
			// Only the exact value "Imperial" converts the amount to kilograms, while the display
			// lines below test for "Metric".
			if (UserDefaultsHelper.GetMeasurementUnit () == "Imperial") {
				realWeightProperty = MeasurementsHelper.GetMetricWeightNumber (realWeightProperty);
			}

			// A choice of 0 subtracts the amount from the user's current metric weight and any
			// other value adds it; WeightMetric must have a value.
			targetMetricWeight = (loseGainWeightProperty == 0 ? (float)realCurrentWeightInKg.Value - realWeightProperty : (float)realCurrentWeightInKg.Value + realWeightProperty);
			weightStartDate.Text = DateTime.Now.ToString ("yyyy-MM-dd");
			weightGoalValue.Text = (UserDefaultsHelper.GetMeasurementUnit () == "Metric") ? (targetMetricWeight.ToString ("#.#") + " kg") : (MeasurementsHelper.GetImperialWeightNumber (targetMetricWeight).ToString ("#.#") + " lbs");
			string changeText = (loseGainWeightProperty == 0) ? "lose " : "gain ";
			// The change text uses the amount in the user's unit, rounded to a whole number, not
			// the converted kilogram value.
			changeText += weightProperty.ToString ("0");
			changeText += (UserDefaultsHelper.GetMeasurementUnit () == "Imperial") ? " lbs" : " kg";
			weightGoalChange.Text = changeText;
		}


		/// <summary>
		/// Compares element by element over the length of the first list and returns false at the
		/// first difference; an empty first list counts as the same. The lists [480, 480] and [480,
		/// 450] differ at index 1, so the result is false.
		/// </summary>
		bool AreTheSame (List<decimal> first, List<decimal> second)
		{
			bool isSame = true;
			for (int i = 0; i < first.Count; i++) {
				if (first [i] != second [i]) {
					isSame = false;
					break;
				}
			}

			return isSame;
		}

		/// <summary>
		/// Reports whether the screen differs from the lists it was opened with. It calls
		/// UpdateGoalSettingsBasedOnScreenValue, so it changes editTeamsGoalList, teamsGoalList and
		/// targetGoalsToDeleteId as a side effect.
		/// </summary>
		bool IsSettingsChanged ()
		{
			UpdateGoalSettingsBasedOnScreenValue ();

			// Except uses the default equality for GoalSettings; entries present in only one of
			// the two lists count as a change in either direction.
			List<GalriVel.GoalSettings> result = editTeamsGoalList.Except (GlobalBundle.editTeamGoalSettings).ToList ();
			List<GalriVel.GoalSettings> result2 = GlobalBundle.editTeamGoalSettings.Except (editTeamsGoalList).ToList ();
			if (result.Count > 0 || result2.Count > 0 || teamsGoalList.Count > 0) {
				return true;
			}
			return false;
		}
		#endregion UpdateSettingForSaving
	}
}
