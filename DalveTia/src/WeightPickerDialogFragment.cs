/*
 * Shows a dialog where the user picks "lose" or "gain" and an amount from 1 to 100 in their unit,
 * then hands both picker indexes to the hosting activity. OnCreateDialog inflates the layout
 * through the context passed to the constructor, wires the pickers and buttons, and wraps the view
 * in an alert dialog. Done casts that context to one of two activity types chosen by
 * isGoalSettings, calls its update method, and closes the dialog.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Views;

namespace DalveTia
{
	public class WeightPickerDialogFragment : DialogFragment
    {
        /// <summary>
        /// Must be a GoalSettingsActivity when isGoalSettings is true and a
        /// SettingTeamGoalsActivity otherwise; any other type makes the cast in OnDoneButtonClick
        /// throw InvalidCastException.
        /// </summary>
        private Context context;
        private View rootView;
		private NumberPicker loseGainPicker;
		private NumberPicker weightPicker;
		private Button cancelButton;
		private Button doneButton;
		private bool isGoalSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="DalveTia.WeightPickerDialogFragment"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="isGoalSettings">Whether the picker is used for personal goal settings.</param>
		public WeightPickerDialogFragment(Context context, bool isGoalSettings)
        {
            this.context = context;
			this.isGoalSettings = isGoalSettings;
        }

        /// <summary>
        /// OnCreateDialog of Fragment's life cycle method.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			rootView = inflater.Inflate(Resource.Layout.WeightPickerLayout, null);

            InitializeVariablesAndEvents();

			AlertDialog.Builder dialogWindow = new AlertDialog.Builder(context);
			dialogWindow.SetTitle(string.Empty);
			dialogWindow.SetView(rootView);
            return dialogWindow.Create();
        }

        /// <summary>
        /// Initializes the variables and events.
        /// </summary>
        private void InitializeVariablesAndEvents()
        {
			loseGainPicker = rootView.FindViewById<NumberPicker>(Resource.Id.picker_lose_gain);
			weightPicker = rootView.FindViewById<NumberPicker>(Resource.Id.picker_weight);
			cancelButton = rootView.FindViewById<Button>(Resource.Id.cancel_button);
			doneButton = rootView.FindViewById<Button>(Resource.Id.done_button);

			loseGainPicker.MinValue = 0;
			// Index 0 shows "lose" and index 1 shows "gain".
			loseGainPicker.MaxValue   = 1;
			weightPicker.MinValue = 0;
			weightPicker.MaxValue = 99;
			loseGainPicker.SetDisplayedValues(new string[2]{"lose", "gain"});

			string[] displayArray = new string[100];
			// Any unit setting other than "Imperial" shows kg.
			string measurementUnit = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " lbs" : " kg";
			for(int i=0; i<100; i++)
			{
				// Each index is shown one higher: value 0 shows "1 kg" and value 99 shows "100
				// kg". Done passes the index, not the shown number.
				displayArray[i] = (i+1).ToString() + measurementUnit;
			}
			weightPicker.SetDisplayedValues(displayArray);

			cancelButton.Click += delegate {
				this.Dismiss();
			};
			doneButton.Click += OnDoneButtonClick;
        }

		/// <summary>
		/// Updates the weight goal settings.
		/// </summary>
		/// <param name="sender">Source</param>
		/// <param name="e">EventArgs</param>
		private void OnDoneButtonClick(object sender, System.EventArgs e)
		{
			// Both pickers' raw Value indexes are passed unchanged to the chosen activity.
			if(isGoalSettings)
				((GoalSettingsActivity)(context)).UpdateWeightGoalSettings (loseGainPicker.Value, weightPicker.Value);
			else
				((SettingTeamGoalsActivity)(context)).UpdateWeightGoalSettings (loseGainPicker.Value, weightPicker.Value);
			this.Dismiss ();
		}
    }
}
