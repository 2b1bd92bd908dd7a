/*
 * A dialog for picking a duration of 0 to 12 hours in 10-minute steps. On Done it passes the hours
 * and minutes as strings, together with the target TextView, to the owning activity, then closes.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Views;

namespace DalveTia
{
	public class TimePickerDialogFragment : DialogFragment
	{
		Context context;
		View rootView;
		NumberPicker hoursPicker;
		NumberPicker minutesPicker;
		Button cancelButton;
		Button doneButton;
		TextView editTextToEdit;
		bool isGoalSettings;

		/// <summary>
		/// context must be a GoalSettingsActivity when isGoalSettings is true and a
		/// SettingTeamGoalsActivity otherwise, because the Done handler casts it.
		/// </summary>
		public TimePickerDialogFragment (Context context, TextView timeToRefresh, bool isGoalSettings) {
			this.context = context;
			this.editTextToEdit = timeToRefresh;
			this.isGoalSettings = isGoalSettings;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var objInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
			var rootView =  objInflater.Inflate(Resource.Layout.TimePickerDialogueFragment, null);
			this.rootView = rootView;
			InitializeVariablesAndEvents ();
			var dialog = new AlertDialog.Builder(context);
			dialog.SetTitle (string.Empty);
			dialog.SetView (rootView);
			return dialog.Create ();
		}

		void InitializeVariablesAndEvents() {
			hoursPicker = rootView.FindViewById<NumberPicker> (Resource.Id.hoursPicker);
			minutesPicker = rootView.FindViewById<NumberPicker> (Resource.Id.minutesPicker);
			cancelButton = rootView.FindViewById<Button> (Resource.Id.timePickerCancelBtn);
			doneButton = rootView.FindViewById<Button> (Resource.Id.timePickerDoneBtn);
			hoursPicker.MinValue = 0;
			hoursPicker.MaxValue = 12;
			minutesPicker.MinValue = 0;
			// Minute picker values are indices 0 to 5; the labels show tens, and Done multiplies
			// the index by 10.
			minutesPicker.MaxValue = 5;
			hoursPicker.SetDisplayedValues (new string[] { "0","1","2","3","4","5","6","7","8","9","10","11","12" });
			minutesPicker.SetDisplayedValues (new string[] { "0","10","20","30","40","50" });
			hoursPicker.ValueChanged += OnHoursValueChanged;
			cancelButton.Click += delegate {
				Dismiss();
			};
			doneButton.Click += OnDoneButtonClick;
		}

		void OnDoneButtonClick(object sender, EventArgs e){
			if (isGoalSettings) {
				((GoalSettingsActivity)context).UpdateTimeGoalSettings (hoursPicker.Value.ToString(), (minutesPicker.Value*10).ToString(), editTextToEdit);
			} else {
				((SettingTeamGoalsActivity)context).SetTeamTimeSettings (hoursPicker.Value.ToString(), (minutesPicker.Value*10).ToString(), editTextToEdit);
			}
			Dismiss ();
		}

		void OnHoursValueChanged(object sender, NumberPicker.ValueChangeEventArgs e){
			// Choosing 12 hours allows only 0 minutes, so 12:00 is the maximum. Order matters
			// because NumberPicker rejects a displayed-values array shorter than its range. The
			// range shrinks before the single label is set, and the six labels are restored before
			// the range grows.
			if (e.NewVal == 12) {
				minutesPicker.MinValue = 0;
				minutesPicker.MaxValue = 0;
				minutesPicker.SetDisplayedValues (new string[] { "0" });
			} else {
				minutesPicker.SetDisplayedValues (new string[] { "0","10","20","30","40","50" });
				minutesPicker.MinValue = 0;
				minutesPicker.MaxValue = 5;
			}
		}
	}
}
