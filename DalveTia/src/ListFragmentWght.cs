/*
 * Shows one day's latest weight in a list item with a horizontal MyHorizontalScrollView, and
 * records a new weight through SetNewWeightValue. OnResume and resetValues scroll the view to its
 * right end, call SetVariables on the scroll view, then refresh the text through SetValues. A new
 * weight is sent on two background tasks: one sends it to the server as a manual measurement for
 * each scale device of the logged-in user, the other saves it through MeasurementsHelper. After
 * the save, the UI thread updates the shared FlowerProgress, the local user's stored weights and
 * the DatePickerFragment's flower. Tapping opens the "Weight" chart only for a day with a recorded
 * weight.
 */
using System;
using System.Linq;
using Android.App;
using Android.Views;
using Android.OS;                                 
using Android.Widget;
using Android.Content;
using Android.Graphics;
using System.Collections.Generic;
using DalveTia;
using System.Globalization;
using GalriVel;
using System.Threading.Tasks;
using Pivotal.Core;

namespace DalveTia
{
	public class ListFragmentWght : Fragment
	{
		#region Private fields

		DateTime dyOfWeek;
		public FlowerProgress progress;
		private DatePickerFragment fragment;
		TextView wghtListNumber;
		TextView wghtListPercentage;
		private TextView dummyTextView;
		private MyHorizontalScrollView myScrollView;
		private View root;
		double newValueInMetric;
		string measurementUnit;
		Activity mActivity;
		DbGoalValues goals;
        DbDailyProgress dailyProgress;
        private DbGoalSettings goalSettings;
        /// <summary>
        /// Last weight shown, in the display unit; kept in step with progress.WeightValue.
        /// </summary>
        float WeightValue;

        /// <summary>
        /// Timestamps of the previous SetNewWeightValue call, compared to choose an update over an
        /// insert.
        /// </summary>
        DateTime startTemp;
        DateTime endTemp;

		#endregion

		public ListFragmentWght()
		{
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			RetainInstance = true;
		}

		public static ListFragmentWght NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			ListFragmentWght ls = new ListFragmentWght();
			ls.dyOfWeek = day;
			ls.progress = prog;
			ls.fragment = frag;

			return ls;
		}

		public void resetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
		    // Ignored while the fragment is not added to an activity.
		    if (!IsAdded)
		    {
					
		        return;
		    }

            dyOfWeek = day;
            progress = prog;
            fragment = frag;

            SetScrollView();
            myScrollView.SetVariables();
            SetValues();
		}

		#region overides
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{

			View v = inflater.Inflate(Resource.Layout.WeightListItem, container, false);

			// Year 1 is the default DateTime, so a fragment created without NewInstance shows
			// today.
			if (dyOfWeek.Year == 1)
			{
				dyOfWeek = DateTime.Now;
			}

			wghtListNumber = (TextView)v.FindViewById(Resource.Id.weightListNumber);
			wghtListPercentage = (TextView)v.FindViewById(Resource.Id.weightListPercentage);
			dummyTextView = (TextView)v.FindViewById(Resource.Id.scrollDummyTextViewWeight);

			myScrollView = (MyHorizontalScrollView)v.FindViewById(Resource.Id.WeightHorizontalScrollView);
			myScrollView.TextViewToChange = dummyTextView;
			myScrollView.RootFragment = this;
			myScrollView.IsWeight = true;
			myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;
			goals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
		    goalSettings = DatabaseHelper.GetGoalSettings();

			v.Click += ListFragmentClick;

			root = v;

			SetDimensions();

			return v;
		}

		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);
			mActivity = activity;
		}

		public override void OnResume()
		{
			base.OnResume();
            // Clears cached culture data so the parse and format in SetValues use the current
            // regional settings.
            CultureInfo.CurrentCulture.ClearCachedData();

			SetScrollView();
			myScrollView.SetVariables();
			SetValues();
		}

		#endregion

		public void ListFragmentClick(object sender, EventArgs e)
		{
            // Opens the chart only when a weight above zero is stored for the day, so tapping a
            // day without one does nothing.
            if (DatabaseHelper.GetLastWeightForDate(dyOfWeek).Value > 0)
            {
                Intent intent = new Intent(Activity, typeof(ChartActivity));
                intent.PutExtra("dayOfWeek", dyOfWeek.ToString());
                intent.PutExtra("chartName", "Weight");
                StartActivity(intent);
                GoogleAnalyticsHelper.SendUXClickEvent(Activity, "ListFragmentWeightClick");
            }
		}

		#region Private Methods
		private void SetValues()
		{
			if (progress == null)
			{
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress(dyOfWeek);
			}

			// float.Parse uses the current culture and throws on text it cannot read, so
			// WeightValue must hold a number in that culture's format.
			WeightValue = float.Parse(progress.WeightValue);

			measurementUnit = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " lbs" : " kg";
			// Zero means no weight. Otherwise one decimal is shown, e.g. 72.46 becomes "72.5 kg".
			wghtListNumber.Text = WeightValue != 0 ? String.Format("{0:0.0}", WeightValue) + measurementUnit : "N/A " + measurementUnit;
			wghtListPercentage.Text = String.Empty;

			// The scale image appears only for today, matching the scroll view's IsToday flag.
			if (!(DateTime.Now.Date == dyOfWeek.Date))
			{
				root.FindViewById<ImageView>(Resource.Id.weightScaleImage).Visibility = ViewStates.Gone;
			}
			else
			{
				root.FindViewById<ImageView>(Resource.Id.weightScaleImage).Visibility = ViewStates.Visible;
			}
			myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;
		}

		public void SetScrollView()
		{

			myScrollView.Post(new Java.Lang.Runnable(() =>
			{
				myScrollView.FullScroll(FocusSearchDirection.Right);
			}));
		}

		private void SetDimensions()
		{

			Android.Util.DisplayMetrics displaymetrics = Resources.DisplayMetrics;

			RelativeLayout root1 = root.FindViewById<RelativeLayout>(Resource.Id.rootLinearWeight);
			root1.LayoutParameters.Width = displaymetrics.WidthPixels;
		}

		private void UpdateWeightValuesToServer(float weightValue)
		{
            DbMeasurement measurement = MeasurementsHelper.CreateWeightMeasurement(weightValue, DateTime.Now, DateTime.Now, DBEnums.MeasureSubtype.Manual);

			System.Collections.Generic.List<DbMeasurement> measurementsList =
                new System.Collections.Generic.List<DbMeasurement>();

			// The list holds at most this one entry. If creation returns null nothing is added,
			// yet the register call below still runs with an empty list.
			if (measurement != null)
			{
				measurementsList.Add(measurement);
			}
			System.Collections.Generic.List<GalriVel.Measurement> measurementList =
                 new System.Collections.Generic.List<GalriVel.Measurement>();
			foreach (DbMeasurement m in measurementsList)
			{
				if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null && GlobalBundle.loginReturn.User.Devices != null)
				{
					foreach (Device d in GlobalBundle.loginReturn.User.Devices)
					{
						// Only scales are weight devices. A measurement is added once for
						// each such device, each time with that device's id.
						if (d.DeviceTypeId == (int)DBEnums.DeviceType.Scale)
						{ //Weight
							GalriVel.Measurement measure = Converter.ToServiceContract(m);
							measure.UserId = (int) GlobalBundle.localUser.UserId;
							if (d != null)
							{
								measure.DeviceId = d.DeviceId;
							}
							// NotEstablished is sent as null, and a measurement whose type id is 0
							// is left out.
							if (measure.MeasurementSubtypeId == (int)DBEnums.MeasureSubtype.NotEstablished)
								measure.MeasurementSubtypeId = null;
							if(measure.MeasurementTypeId != 0) 
								measurementList.Add(measure);
						}
				    }
				}
			}

			// For example, a user with two scales and one band sends two measurements, one for
			// each scale's device id.
			GalriVel.ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, measurementList);

		}
						
		public void SetNewWeightValue(float newWeightValue)
		{
			Task.Factory.StartNew(() =>
			{
				// The server receives a metric value: a "Metric" setting passes the value through,
				// and any other setting converts it.
				UpdateWeightValuesToServer(UserDefaultsHelper.GetMeasurementUnit()=="Metric"?newWeightValue:MeasurementsHelper.GetMetricWeightNumber(newWeightValue));
			});

			newValueInMetric = UserDefaultsHelper.GetMeasurementUnit()=="Metric"?newWeightValue:MeasurementsHelper.GetMetricWeightNumber(newWeightValue);
			// Shown right away, unformatted, with the unit set by the last SetValues.
			wghtListNumber.Text = newWeightValue + measurementUnit;
			DateTime start = DateTime.Now;
			// End is one second after start; the pair is kept below for the next call's
			// update-or-insert test.
			DateTime end = DateTime.Now.AddSeconds(1);
			int userId = 0;
			// The local user's last scale; with none, a null device code is passed.
			Device device = GlobalBundle.localUser.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale);

			// Update only when both timestamps exactly match the previous call's; otherwise insert
			// a new record.
			if ((start - startTemp).TotalSeconds == 0 && (end - endTemp).TotalSeconds == 0)
			{
				Task.Factory.StartNew(() =>
				 {
				     MeasurementsHelper.UpdateWeight((decimal)newValueInMetric, start, end, userId, device?.DeviceCode);


				     DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
				     // Progress is reloaded after the write so the percentage reflects the stored
				     // data.
				     dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goalValues);


				     // UI and shared state changes run on the UI thread through the activity kept
				     // in OnAttach.
				     mActivity.RunOnUiThread(() =>
				     {


				         progress.WeightPercent = dailyProgress.WeightPercent;
				         WeightValue = newWeightValue;

				         // The local user's weight is kept in both units, with imperial derived
				         // from the metric value.
				         GlobalBundle.localUser.WeightMetric = (decimal) newValueInMetric;
				         GlobalBundle.localUser.WeightImperial = (decimal) MeasurementsHelper.GetImperialWeightNumber((float) newValueInMetric);

				         fragment.RenderJustFlower(DateTime.Now);

				         progress.WeightValue = newWeightValue.ToString();


							// The updated user is converted and saved. A failure is rethrown on
							// the UI thread as a new Exception carrying only a message.
							DBUser temp = Converter.ToDBContract(GlobalBundle.localUser);
				         try
				         {
										DatabaseHelper.InsertOrUpdateUser(temp);
									}
				         catch
				         {
										throw new Exception("Can not save to the database");
									}


				     });

				 });
			}
			else
			{
				Task.Factory.StartNew(() =>
				{
				    // Same follow-up as the update branch, with the weight written as a new
				    // record.
				    MeasurementsHelper.InsertWeight((decimal) newValueInMetric, start, end, userId, device?.DeviceCode);

				    DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
				    dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goalValues);

				    mActivity.RunOnUiThread(() =>
				    {
				        progress.WeightPercent = dailyProgress.WeightPercent;
				        WeightValue = newWeightValue;

				        GlobalBundle.localUser.WeightMetric = (decimal) newValueInMetric;
				        GlobalBundle.localUser.WeightImperial = (decimal) MeasurementsHelper.GetImperialWeightNumber((float) newValueInMetric);

				        fragment.RenderJustFlower(DateTime.Now);

				        progress.WeightValue = newWeightValue.ToString();

						DBUser temp = Converter.ToDBContract(GlobalBundle.localUser);
				        try
				        {
				            DatabaseHelper.InsertOrUpdateUser(temp);
				        }
				        catch
				        {
				            throw new Exception("Can not save to the database");
				        }
				    });
				});
			}

			// Stored after the tasks start; the lambdas already captured their own start and end.
			startTemp = start;
			endTemp = end;

		}

		#endregion
	}


}
