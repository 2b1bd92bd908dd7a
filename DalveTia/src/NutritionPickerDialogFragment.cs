/*
 * Builds a dialog for picking a portion amount: a whole-number picker from 0 to 99 and a half
 * picker that shows ".0" or ".5". OnCreateDialog inflates the layout, then
 * InitializeVariablesAndEvents finds the views, sets the picker ranges and labels, and wires the
 * buttons. Done reports the choice to GoalSettingsActivity only when the dialog was created for
 * goal settings; Cancel and Done both dismiss it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;

namespace DalveTia
{
    public class NutritionPickerDialogFragment : DialogFragment
    {
        Context context;
        View rootView;

        private NumberPicker wholePortionPicker, halfPortionPicker;
        Button cancelButton, doneButton;

        bool isGoalSettings;
        TextView editTextToEdit;

        string[] wholeLabels;
        string[] halfLabels;

        /// <summary>
        /// This constructor leaves context and the TextView null and isGoalSettings false.
        /// OnCreateDialog then falls back to the host Activity, and Done only dismisses the dialog.
        /// </summary>
        public NutritionPickerDialogFragment()
        {
        }

        /// <summary>
        /// timeToRefresh is stored as editTextToEdit and passed unchanged to
        /// UpdateNutritionGoalSettings on Done.
        /// </summary>
        public NutritionPickerDialogFragment(Context context, TextView timeToRefresh, bool isGoalSettings)
        {
            this.context = context; 
            this.editTextToEdit = timeToRefresh;
            this.isGoalSettings = isGoalSettings;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (context == null)
            {
                context = Activity;
            }
            // Views are inflated with the resolved context, which is either the one passed in or
            // the host Activity.
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View view = inflater.Inflate(Resource.Layout.NutritionPickerDialogView, null);
            rootView = view;
            // This must run after rootView is assigned, because every view lookup goes through it.
            InitializeVariablesAndEvents();

            var builder = new AlertDialog.Builder(context);
            builder.SetTitle(string.Empty);
            builder.SetView(view);

            return builder.Create();
        }

        void InitializeVariablesAndEvents()
        {
            wholePortionPicker = rootView.FindViewById<NumberPicker>(Resource.Id.weightGoalPicker);
            halfPortionPicker = rootView.FindViewById<NumberPicker>(Resource.Id.weightPicker);

            cancelButton = rootView.FindViewById<Button>(Resource.Id.btnCancel);
            doneButton = rootView.FindViewById<Button>(Resource.Id.btnDone);

            halfPortionPicker.MinValue = 0;
            // Picker range 0-1 indexes the halfLabels array, so its values map to ".0" and ".5".
            halfPortionPicker.MaxValue = 1; 
            wholePortionPicker.MinValue = 0;
            // The range 0–99 spans 100 values, matching the length of the wholeLabels array built
            // below.
            wholePortionPicker.MaxValue = 99; 

            halfLabels = new String[] { ".0", ".5" };
            // NumberPicker needs the displayed-values array to have an entry for every value in
            // its range, which is why the range is set to 0–1 for these two labels.
            halfPortionPicker.SetDisplayedValues(halfLabels);

            wholeLabels = new string[100];
            // Display strings equal their index, so wholePortionPicker.Value's text matches the number
            // shown.
            for (int i = 0; i <= 99; i++)
            {
                wholeLabels[i] = i.ToString();
            }

            wholePortionPicker.SetDisplayedValues(wholeLabels);

            cancelButton.Click += (sender, e) =>
            {
                this.Dismiss();
            };

            doneButton.Click += OnDoneButtonClick;  
        }

        /// <summary>
        /// Sends the whole value as text and the half value as its label. For example, whole 2 and
        /// half index 1 pass "2" and ".5".
        /// </summary>
        void OnDoneButtonClick(object sender, EventArgs e)
        {
            // When isGoalSettings is false, the choice is not reported anywhere and the dialog
            // only closes.
            if (isGoalSettings)
            {
                ((GoalSettingsActivity)context).UpdateNutritionGoalSettings(wholePortionPicker.Value.ToString(), halfLabels[halfPortionPicker.Value], editTextToEdit);
            }

            this.Dismiss();
        }
    }
}
