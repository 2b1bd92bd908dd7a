/*
 * Lets the user pick a weight or height from a scrolling NumberPicker and reports the choice back
 * as a float. The constructor stores the target TextView, the unit flags, the starting value and a
 * callback. OnCreateDialog inflates the layout and calls InitializeVariablesAndEvents, which fills
 * valueList with labels whose index matches the picker position. On Done, the selected label is
 * parsed back into a number, and imperial choices are converted. The TextView then gets the label
 * without spaces, and the callback receives the number.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DalveTia
{
	public class NumberStepDialog : DialogFragment
	{
		Context context;
		View rootView;
		NumberPicker numberPicker;
		Button cancelButton;
		Button doneButton;

		bool isWeight;
		bool isImperial;

		TextView editTextToEdit;
		EventHandler<float> updateHandler;
		float currentValue;

		List<string> valueList;

		/// <summary>
		/// currentValue is taken in the units the Done handler returns. It is converted for
		/// imperial weight and divided by 2.54 for imperial height.
		/// </summary>
		public NumberStepDialog (Context context, TextView textView, bool isWeight, bool isImperial, float currentValue, EventHandler<float> updateHandler)
		{
			this.context = context;
			this.editTextToEdit = textView;
			this.updateHandler = updateHandler;
			this.isImperial = isImperial;
			this.isWeight = isWeight;
			this.currentValue = currentValue;
		}

		public override Dialog OnCreateDialog (Bundle savedInstanceState)
		{
			var inflater = (LayoutInflater)context.GetSystemService ("layout_inflater");
			var view = inflater.Inflate (Resource.Layout.NumberStepDialog, null);

			this.rootView = view;

			InitializeVariablesAndEvents ();

			var alertDialogBuilder = new AlertDialog.Builder (context);
			alertDialogBuilder.SetTitle (string.Empty);
			alertDialogBuilder.SetView (view);

			return alertDialogBuilder.Create ();
		}

		private void InitializeVariablesAndEvents()
		{
			this.numberPicker = this.rootView.FindViewById<NumberPicker> (Resource.Id.notificationSettingsThresholdPicker);
			this.cancelButton = this.rootView.FindViewById<Button> (Resource.Id.cancelButton);
			this.doneButton = this.rootView.FindViewById<Button> (Resource.Id.doneButton);

			this.valueList = new List<string> ();

			this.numberPicker.MinValue = 0; // default value

			// value stays 0, the first row, whenever the starting value falls outside the accepted
			// range.
			int value = 0;

			if (this.isWeight) {

				if (this.isImperial) {
						
					for (int i = 0; i <= MeasurementsHelper.MAX_IMPERIAL_WEIGHT; i++) {
						this.valueList.Add (string.Format ("{0} lbs", i));
					}

					// The value is converted to the imperial number the labels use, then rounded
					// half up. For example, 154.6 becomes index 155, labelled "155 lbs".
					this.currentValue = MeasurementsHelper.GetImperialWeightNumber (this.currentValue);

					if (this.currentValue >= 0 && this.currentValue <= MeasurementsHelper.MAX_IMPERIAL_WEIGHT) {
						value = (int)(this.currentValue + 0.5f); // round to nearest
					}

				} else {
						
					for (int i = 0; i <= MeasurementsHelper.MAX_METRIC_WEIGHT; i++) {
						this.valueList.Add (string.Format ("{0} kg", i));
					}

					if (this.currentValue >= 0 && this.currentValue <= MeasurementsHelper.MAX_METRIC_WEIGHT) {
						// Metric weight truncates instead of rounding, so 70.9 selects "70 kg".
						value = (int)(this.currentValue); 
					}
				}


			} else {
				
				if (this.isImperial) {
					// There is one row per inch: feet from 0 up to but not including
					// MAX_IMPERIAL_HEIGHT, each with inches 0 to 11. As a result, the row index
					// equals the total inches.
					for (int i = 0; i < MeasurementsHelper.MAX_IMPERIAL_HEIGHT; i++) {
						for (int j = 0; j < 12; j++) {
							this.valueList.Add (string.Format ("{0}' {1}\"", i, j));
						}
					}

					if (this.currentValue >= 0 && this.currentValue <= MeasurementsHelper.MAX_METRIC_HEIGHT) {
						// currentValue is centimetres here. For example, 170.18 / 2.54 = 67, plus
						// 0.5 truncates to 67, the row labelled 5' 7".
						value = (int)(this.currentValue / 2.54f + 0.5f); // round to nearest inch
					}

				} else {
					for (int i = 0; i <= MeasurementsHelper.MAX_METRIC_HEIGHT; i++) {
						this.valueList.Add (string.Format ("{0} cm", i));
					}

					if (this.currentValue >= 0 && this.currentValue <= MeasurementsHelper.MAX_METRIC_HEIGHT) {
						value = (int)(this.currentValue);
					}
				}
			}

			// MaxValue is the count minus one, so the label array covers every position from
			// MinValue 0 upward.
			this.numberPicker.MaxValue = this.valueList.Count - 1;
			this.numberPicker.SetDisplayedValues (this.valueList.ToArray ());

			// The position is set only after the range and labels, so it lands inside the final
			// range.
			this.numberPicker.Value = value;

			this.cancelButton.Click += (object sender, EventArgs e) => {
				this.Dismiss ();
			};

			this.doneButton.Click += OnDoneButtonClick;
		}

		private void OnDoneButtonClick(object sender, EventArgs e)
		{
			// The picker position indexes valueList directly, so the label list and the picker
			// range must stay in step.
			var rowData = this.valueList [this.numberPicker.Value];
			float dataToReturn = 0;

			if (this.isWeight) {
				if (this.isImperial) {
					var splittedWeight = rowData.Split (' ');
					var weight = splittedWeight [0]; // lbs is in the second part

					// The pound count is taken from the label text and converted back with
					// GetMetricWeightNumber before being returned.
					dataToReturn = MeasurementsHelper.GetMetricWeightNumber(float.Parse (weight));

				} else {
					var splittedWeight = rowData.Split (' ');
					var weight = splittedWeight[0]; // kgs is in the second part

					if (!string.IsNullOrEmpty (weight))
						dataToReturn = float.Parse (weight);
				}

			} else {
				
				if (this.isImperial) {
					var splittedHeight = rowData.Split (' ');

					var feetWithQuote = splittedHeight [0];
					var feet = feetWithQuote.Replace ("'", string.Empty);

					var inchesWithQuote = splittedHeight [1];
					var inches = inchesWithQuote.Replace ("\"", string.Empty);

					// Feet and inches are turned back into centimetres. For example, "5' 7\""
					// splits into "5'" and "7\"", giving 5 * 30.48 + 7 * 2.54 = 170.18.
					dataToReturn = float.Parse (feet) * 30.48f + float.Parse (inches) * 2.54f;

				} else {
					var splittedHeight = rowData.Split (' ');
					var height = splittedHeight[0];

					if (!string.IsNullOrEmpty (height))
						dataToReturn = float.Parse (height);
				}
			}

			// Spaces are removed for display, so "70 kg" shows as "70kg", while the callback gets
			// the parsed number.
			this.editTextToEdit.Text = rowData.Replace (" ", string.Empty);
			this.updateHandler.Invoke (this, dataToReturn);

			this.Dismiss ();
		}
	}
}
