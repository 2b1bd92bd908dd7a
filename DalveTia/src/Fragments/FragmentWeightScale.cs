/*
 * Runs a weigh-in on a Bluetooth scale from a dashboard panel and writes the result to local
 * storage, the shared user object and the flower progress view. A tap on the sync button checks,
 * in order, for a registered scale, a sync already running, Bluetooth and network. It then shows a
 * scanning message and starts SyncScale, which builds setup bytes from the user's age, height and
 * weight and asks the shared Bluetooth manager to read a weight. The manager reports back through
 * ReadScaleDataCallback. That callback swaps the six status panels and shows live readings. On a
 * finished reading it stores weight and fat, resends settings to the scale and uploads unsynced
 * measurements. The host activity's isSyncing flag is set when a sync starts and cleared by
 * ResetUI or by a completed read.
 */
using Android.OS;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Globalization;
using Android.Bluetooth;
using System.Threading.Tasks;
using GalriVel;
using Pivotal.Core;
using Android.Content.Res;
using DalveTia.Activities;
using System.Linq;
using AndroidContext = Android.Content.Context;
using DalveTia.Helpers;
using Com.Nostra13.Universalimageloader.Core;
using Android.Gms.Analytics;
using DalveTia.Fragments;
using System.Collections.Generic;

namespace DalveTia.Fragments
{
	/// <summary>
	/// Implements Handler.ICallback only so OnResume can build a Handler with this object as its
	/// callback; that handler is used just for delayed posts.
	/// </summary>
	public class FragmentWeightScale : Android.App.Fragment, Android.OS.Handler.ICallback
	{
		/// <summary>
		/// Request code sent with the system prompt that asks the user to turn Bluetooth on.
		/// </summary>
		private const int REQUEST_ENABLE_BT = 2;

		/// <summary>
		/// Shared day-progress model. SetValues parses its WeightValue as a number, and scale
		/// readings rewrite WeightValue and WeightPercent before the flower is re-rendered.
		/// </summary>
		public FlowerProgress Progress;

		/// <summary>
		/// Day whose goals and daily progress are looked up after a weight is saved; it is set to
		/// now when no progress object was supplied.
		/// </summary>
		DateTime dayOfWeek;
		/// <summary>
		/// Date picker fragment whose RenderFlower is called after every weight change shown here.
		/// </summary>
		DatePickerFragment fragment;

		ImageButton buttonSynWeightScale;
		RelativeLayout messageStandOnScale, messageScanForScale, messageConnectingToScale;
		RelativeLayout messageWeighingNow, messageWeightRecorded, messageWeightNotRecorded;
		TextView scaleLabel;
		Dialog dialog;
		Handler mHandler;
		Activity mActivity;
		/// <summary>
		/// Start and end times of the previous saved weight; SetNewWeightValue compares the new
		/// times with them to choose between an update and an insert.
		/// </summary>
		DateTime startTemp, endTemp;
		DbGoalValues goals;
		DbDailyProgress dailyProgress;
		/// <summary>
		/// Last saved weight after the unit check, used for the displayed text.
		/// </summary>
		double newValueInMetric;
		/// <summary>
		/// Unit suffix with a leading space, " lbs" or " kg", set in SetValues and appended to each
		/// weight written into wghtListNumber.
		/// </summary>
		string measurementUnit;
		float weightValue;
		/// <summary>
		/// Weight text found in the dashboard fragment's layout, not in this fragment's own view.
		/// </summary>
		TextView wghtListNumber;

		public FragmentWeightScale ()
		{
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Keeps this instance, and the fields set by NewInstance, across activity re-creation;
			// only the views are rebuilt.
			RetainInstance = true;
		}

		public static FragmentWeightScale NewInstance (DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			// Fields are assigned directly instead of through an arguments bundle, so they exist
			// only in this object.
			return new FragmentWeightScale { dayOfWeek = day, Progress = prog, fragment = frag };
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.FragmentWeightDevice, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			buttonSynWeightScale = View.FindViewById<ImageButton> (Resource.Id.buttonSynWeightScale);
			buttonSynWeightScale.Click += new EventHandler (OnSynScale);
			messageStandOnScale = View.FindViewById<RelativeLayout> (Resource.Id.messageStandOnScale);
			messageScanForScale = View.FindViewById<RelativeLayout> (Resource.Id.messageScanForScale);
			messageConnectingToScale = View.FindViewById<RelativeLayout> (Resource.Id.messageConnectingToScale);
			messageWeighingNow = View.FindViewById<RelativeLayout> (Resource.Id.messageWeighingNow);
			messageWeightRecorded = View.FindViewById<RelativeLayout> (Resource.Id.messageWeightRecorded);
			messageWeightNotRecorded = View.FindViewById<RelativeLayout> (Resource.Id.messageWeightNotRecorded);
			scaleLabel = View.FindViewById<TextView> (Resource.Id.scaleLabel);
			// Requires the dashboard fragment to be added under the tag "DashboardFragment" with
			// its rootView inflated, and mActivity set by OnAttach, which runs earlier in the
			// lifecycle. Otherwise the cast or the lookups throw.
			var fragmentMain = (DashboardFragment)mActivity.FragmentManager.FindFragmentByTag ("DashboardFragment");
			var weightListFrame = fragmentMain.rootView.FindViewById <FrameLayout> (Resource.Id.weightListProgress);
			wghtListNumber = weightListFrame.FindViewById<TextView> (Resource.Id.wghtListNumber);
		}

		public override void OnAttach (Activity activity)
		{
			base.OnAttach (activity);
			// Kept so that callbacks can post to the UI thread and reach the activity's sync flag.
			this.mActivity = activity;
		}

		/// <summary>
		/// When no progress object was supplied, this loads today's. WeightValue must parse as a
		/// float in the current culture, or float.Parse throws. For example, "72.5" under any unit
		/// setting other than "Imperial" shows as "72.5 kg".
		/// </summary>
		private void SetValues ()
		{
			if (Progress == null) {
				dayOfWeek = DateTime.Now;
				Progress = HelperMethods.getProgress (dayOfWeek);
			}
			weightValue = float.Parse (Progress.WeightValue);
			measurementUnit = UserDefaultsHelper.GetMeasurementUnit () == "Imperial" ? " lbs" : " kg";
			wghtListNumber.Text = string.Format ("{0:0.0}", weightValue) + measurementUnit;
		}

		public void ResetValues (DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			// Skips the update before the fragment is attached, because SetValues writes into
			// views looked up in OnActivityCreated.
			if (!this.IsAdded) {
				return;
			}
			dayOfWeek = day;
			Progress = prog;
			this.fragment = frag;
			SetValues ();
		}

		public override void OnResume ()
		{	
			base.OnResume ();
			// A new handler on every resume; it runs the five-second delayed ResetUI posts.
			mHandler = new Handler (this);
			BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
			// ResetUI also clears the activity's sync flag, so a sync left running when the
			// fragment paused no longer blocks a new tap.
			ResetUI ();
			// Drops cached culture data so the number parsing and formatting in SetValues use the
			// current system settings.
			CultureInfo.CurrentCulture.ClearCachedData ();
			SetValues ();

			// Without a registered scale the button is only dimmed and still clickable; OnSynScale
			// then shows the upsell dialog.
			if (!HelperMethods.IsHasScale ()) {
				buttonSynWeightScale.Alpha = 0.5f;
				scaleLabel.Text = "No Scale";
			} else {
				buttonSynWeightScale.Alpha = 1f;
				scaleLabel.Text = "Scale";
			}
		}

		/// <summary>
		/// Returns true only when an adapter exists and is already on. When Bluetooth is off, the
		/// system enable prompt is started and false is returned, so the user has to tap sync again
		/// once Bluetooth is on.
		/// </summary>
		private bool CheckBluetoothEnable ()
		{
			BluetoothAdapter mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			if (mBluetoothAdapter == null) {
				Toast.MakeText (this.Activity, "Bluetooth is not available", ToastLength.Long).Show ();
				return false;
			}

			// If BT is not on, request that it be enabled.
			if (!mBluetoothAdapter.IsEnabled) {
				Intent enableIntent = new Intent (BluetoothAdapter.ActionRequestEnable);
				StartActivityForResult (enableIntent, REQUEST_ENABLE_BT);
				return false;
			} else {
				if (mBluetoothAdapter.IsEnabled) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The sync flag is set only after all four checks pass. The casts sit in try blocks so
		/// that a host activity of another type just skips the flag handling.
		/// </summary>
		private void OnSynScale (object sender, EventArgs e)
		{
			if (!HelperMethods.IsHasScale ()) {
				ShowUpsellPopup ();
				return;
			}
			try {
				if (mActivity != null && ((MainScreenActivity)mActivity).isSyncing) {
					return;
				}
			} catch (Exception ex) {
			}
			if (!CheckBluetoothEnable ()) {
				return;
			}
			if (!CheckInternetConnection ()) {
				return;
			}
			try {
				if (mActivity != null) {
					((MainScreenActivity)mActivity).isSyncing = true;
				}
			} catch (Exception ex) {	
			}
			try {
				ResetStates ();
				messageScanForScale.Visibility = ViewStates.Visible;
                // SyncScale runs on a pool task but posts its work straight back to the UI thread.
                // Exceptions thrown inside it are therefore not caught here; this catch covers
                // ResetStates and the task start.
                Task.Factory.StartNew(SyncScale);
			} catch (Exception ex) {
				MessageWeightScaleNotRecord ();
				Console.WriteLine (ex.ToString ());
			}
		}

        private bool CheckInternetConnection()
		{
			// On no connection the alert is shown by this method on the UI thread, and callers
			// simply stop when it returns false.
			if (!HelperMethods.IsNetworkConnectionOn (this.Activity, false)) {
				mActivity.RunOnUiThread (() => {
					AlertDialog.Builder alert = new AlertDialog.Builder (this.Activity);
					alert.SetTitle ("No Internet connection");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please check your connection and try again");
					alert.SetPositiveButton ("OK", (ss, ee) => {
					});
					alert.Show ();
				});
				return false;
			}

			return true;
		}

		/// <summary>
		/// Does nothing when the login has no device of scale type; when there are several, the
		/// last one is used. Height comes from the account's metric height unless the local user
		/// row holds a positive height.
		/// </summary>
		private void SyncScale ()
		{
            mActivity.RunOnUiThread(() =>
            {
            var devices = GlobalBundle.loginReturn.User.Devices;
            var scaledevice = devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale);
            if (scaledevice != null)
            {
                User user = GlobalBundle.localUser;
                // An age of 1 is the fallback when the birth date is missing or unparseable;
                // otherwise age is the completed years, so a birth date of 1990-12-31 gives 34 in
                // 2025 until Dec 31.
                int age = 1;
                //default
                if (!string.IsNullOrEmpty(user.DateOfBirth))
                {
                    DateTime dob;
                    // On failure TryParse leaves dob at DateTime.MinValue, whose year is 1, so the
                    // Year > 1 test keeps the default age.
                    DateTime.TryParse(user.DateOfBirth, out dob);
                    if (dob.Year > 1)
                    {
                        age = DateTime.Now.Year - dob.Year;
                        if (dob.Date.AddYears(age) > DateTime.Today)
                            age--;
                    }
                }
                bool isMetric = UserDefaultsHelper.GetMeasurementUnit() != "Imperial";

                int height = (int)user.HeightMetric.Value;
                // The weight is passed in hundredths, so 72.45 becomes 7245; with no weight
                // recorded for today it falls back to the account weight.
                int weight = (int)((DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value) * 100);
                if(weight == 0)
                {
                    weight = (int)(GlobalBundle.loginReturn.User.WeightMetric * 100).Value;
                }
                // prefer the height stored in the local database
                DBUser localUser = DatabaseHelper.GetCurrentUser();
                if (localUser != null && localUser.Height > 0)
                {
                    height = (int)localUser.Height;
                }
                // Use user settings
                byte[] setupData = CommonBusiness.GetDataToSetupScale ((int)user.UserId, height, user.Gender.Value, age, 60, 95, weight, isMetric);
					
                // DeviceId is set on the shared manager before the read so the read targets this
                // scale's stored code. Every status update then arrives in ReadScaleDataCallback.
                BluetoothHelper.GlobalBandBluetoothManager.DeviceId = scaledevice.DeviceCode;
                BluetoothHelper.GlobalBandBluetoothManager.ReadValueFromDevice (ReadScaleDataCallback, BluetoothConstant.BluetoothProgress.ReadWeight, setupData);
				}
                });
		}

		/// <summary>
		/// Called on an error, on a null response and on a finished read without a record. Shows
		/// the not-recorded panel for five seconds, then writes the last stored weight for the
		/// selected date back into the progress model, the list text and the flower, replacing any
		/// live values shown while weighing.
		/// </summary>
		private void MessageWeightScaleNotRecord ()
		{
			mActivity.RunOnUiThread (() => {
				ResetStates ();
				messageWeightNotRecorded.Visibility = ViewStates.Visible;
				mHandler.PostDelayed (ResetUI, 5 * 1000);
				float tmpWeight = (float)DatabaseHelper.GetLastWeightForDate (MeasurementsHelper.selectingDate).Value;
				var resultWeight = UserDefaultsHelper.GetMeasurementUnit () == "Metric" ? tmpWeight : MeasurementsHelper.GetImperialWeightNumber(tmpWeight);
				Progress.WeightValue = string.Format ("{0:0.0}", resultWeight);
				wghtListNumber.Text = string.Format ("{0:0.0}", resultWeight) + measurementUnit;
				fragment.RenderFlower (DateTime.Now, Progress);
			});
		}

		/// <summary>
		/// Shows the recorded panel; the ResetUI posted 5000 ms later hides it and clears the sync
		/// flag.
		/// </summary>
		private void MessageWeightScaleRecorded ()
		{
			mActivity.RunOnUiThread (() => {
				ResetStates ();
				messageWeightRecorded.Visibility = ViewStates.Visible;
				mHandler.PostDelayed (ResetUI, 5000);

			});
		}

		/// <summary>
		/// Runs from OnResume and from the delayed posts; clearing the flag lets the next tap start
		/// a new sync.
		/// </summary>
		private void ResetUI ()
		{
			try {
				if (mActivity != null) {
					((MainScreenActivity)mActivity).isSyncing = false;
				}
			} catch (Exception ex) {
			}
			ResetStates ();
		}

		/// <summary>
		/// Hides all six status panels. Every panel change calls this first, so at most one message
		/// is visible.
		/// </summary>
		private void ResetStates ()
		{
			messageStandOnScale.Visibility = ViewStates.Invisible;
			messageScanForScale.Visibility = ViewStates.Invisible;
			messageConnectingToScale.Visibility = ViewStates.Invisible;
			messageWeighingNow.Visibility = ViewStates.Invisible;
			messageWeightNotRecorded.Visibility = ViewStates.Invisible;
			messageWeightRecorded.Visibility = ViewStates.Invisible;
		}

		/// <summary>
		/// Sends a fresh setup block to the first scale-type device in the login's device list.
		/// weightValue is expected in hundredths, and zero falls back to the account weight times
		/// 100. For example, a reading of 72.5 is passed by the callback as 7250.
		/// </summary>
		public void SetSettingforScale (int weightValue)
		{
			mActivity.RunOnUiThread (() => {
				List<Device> devices = GlobalBundle.loginReturn.User.Devices;
				if (devices != null && devices.Count > 0) {
			        foreach(Device device in devices)
					{
						if(device != null && device.DeviceTypeId == (int)DBEnums.DeviceType.Scale)
						{
							User user = GlobalBundle.localUser;
							// Same age rule as in SyncScale: completed years, or 1 when the birth
							// date is missing or unparseable.
							int age = 1;
                            //default
							if (!string.IsNullOrEmpty(user.DateOfBirth)) {
                                DateTime dob;
                                DateTime.TryParse(user.DateOfBirth, out dob);
                                if (dob.Year > 1)
                                {
                                    age = DateTime.Now.Year - dob.Year;
                                    if (dob.Date.AddYears(age) > DateTime.Today)
                                        age--;
                                }
                            }
							bool isMetric = UserDefaultsHelper.GetMeasurementUnit () != "Imperial";
							
							int height = (int)user.HeightMetric.Value;
							int weight = weightValue;
							if (weight == 0) {
								weight = (int)(GlobalBundle.loginReturn.User.WeightMetric * 100).Value;
							}
							// prefer the height stored in the local database
							DBUser localUser = DatabaseHelper.GetCurrentUser ();
							if (localUser != null && localUser.Height > 0) {
								height = (int)localUser.Height;
							}
							// Use user settings
							byte[] setupData = CommonBusiness.GetDataToSetupScale ((int)user.UserId, height, user.Gender.Value, age, 90, 90, weight, isMetric);
						
							BluetoothHelper.GlobalBandBluetoothManager.DeviceId = device.DeviceCode;
							BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale (setupData, null);
							break;
						}
					}
				}
			});
		}
		
		/// <summary>
		/// Handles every status from the Bluetooth manager. STATE_CHANGE messages move the panel
		/// from scanning to connecting to stand-on-scale. Progress shows live weights, Done saves
		/// the first record, and Error shows not recorded. View changes go through RunOnUiThread.
		/// </summary>
		private void ReadScaleDataCallback (BluetoothResponse response)
		{
			if(response == null)
			{
				MessageWeightScaleNotRecord();
				return;
			}
			switch (response.StatusCode) {
			case BluetoothConstant.BluetoothStatus.Done:
				
				// Only the first measurement record is used; a Done with no data counts as not
				// recorded.
				var measurementRecord = response.MeasurementData != null ? response.MeasurementData.FirstOrDefault () : null;
				if (measurementRecord != null) {
					mActivity.RunOnUiThread (() => {
						// The dashboard's flower list flashes 100 ms later, if the dashboard
						// fragment and that view can be found.
						new Handler ().PostDelayed (() => {
							var fragmentMain = mActivity.FragmentManager.FindFragmentByTag ("DashboardFragment");
							if (fragmentMain != null) {
								DashboardFragment dashboardFragment = (DashboardFragment)fragmentMain;
								ProgressCircleSmall progressBar = dashboardFragment.rootView.FindViewById<ProgressCircleSmall> (Resource.Id.flowerListView);
								if (progressBar != null) {
									progressBar.SetProgressFlash ();
								}
							}
						}, 100);
					});

					MessageWeightScaleRecorded ();
					// Resends settings using the weight just read, in hundredths with the fraction
					// cut off.
					SetSettingforScale ((int)(measurementRecord.ScaleValue * 100f));
					// Saving fat and weight and the upload run on a pool task. Upload errors are
					// only logged. The service sync date is written only when the upload succeeds
					// and the user has no band device.
					Task.Factory.StartNew (() => {
						GlobalBundle.FatValue = measurementRecord.fat;
						Console.WriteLine ("Scale value:" + measurementRecord.ScaleValue);
						MeasurementsHelper.InsertFat (measurementRecord.fat, DateTime.Now, DateTime.Now, 0, null);
						SetNewWeightValue (measurementRecord.ScaleValue);
						try {
							List<Measurement> lstSyncMeasurements = MeasurementsHelper.GetAllMeasurementToSync ();
							var response_sync = ServiceHandler.Instance.RegisterMultipleMeasurements (GlobalBundle.session.SessionId, lstSyncMeasurements);
							if (response_sync) {
								var bandDevice = GlobalBundle.loginReturn.User.Devices.LastOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
								if (bandDevice == null) {
									// if user does not have a fitness band, update the service sync date
									var now = DateTime.Now;
									UserDefaultsHelper.SetServiceSyncDate (now.ToString (UserDefaultsHelper.DATA_FORMAT_IN_DASHBOADD));
								}
							}
						} catch (Exception ex) {
							Console.WriteLine (ex.ToString ());
						}
					});

				} else {
					MessageWeightScaleNotRecord ();
				}

				// The sync flag is cleared as soon as Done arrives, before the background save has
				// finished.
				try {
					if (mActivity != null) {
						((MainScreenActivity)mActivity).isSyncing = false;
					}
				} catch (Exception ex) {	
				}

				break;
			case BluetoothConstant.BluetoothStatus.Error:
				MessageWeightScaleNotRecord ();
				break;
			case BluetoothConstant.BluetoothStatus.STATE_CHANGE:
				// Only these two exact message strings change the panel; any other text leaves it
				// as it is.
				switch (response.StringMessage) {
				case "Scale found":
					mActivity.RunOnUiThread (() => {
						
						ResetStates ();
						messageConnectingToScale.Visibility = ViewStates.Visible;
					});
					break;
				case "Connected device":
					mActivity.RunOnUiThread (() => {
						
						ResetStates ();
						messageStandOnScale.Visibility = ViewStates.Visible;
					});
					break;
				}
				break;
			case BluetoothConstant.BluetoothStatus.Progress:
				float currentWeightValue = response.Value;
				// Zero or negative readings are skipped. Positive ones replace the model's weight
				// text and re-render the flower but are not saved until Done.
				if (currentWeightValue > 0) {

					// Under any unit setting other than "Metric", the value passes through
					// GetImperialWeightNumber before display.
					var newValue = UserDefaultsHelper.GetMeasurementUnit () == "Metric" ? currentWeightValue : MeasurementsHelper.GetImperialWeightNumber(currentWeightValue);
					mActivity.RunOnUiThread (() => {
						
						ResetStates ();
						messageWeighingNow.Visibility = ViewStates.Visible;
						Progress.WeightValue = string.Format ("{0:0.0}", newValue);
						fragment.RenderFlower (DateTime.Now, Progress);
					});
				}
				
				break;
			}
			
		}

		/// <summary>
		/// Returning false lets the handler fall back to its default handling; posted runnables
		/// such as ResetUI run without reaching this method.
		/// </summary>
		public bool HandleMessage (Message msg)
		{
			return false;
		}

		/// <summary>
		/// Stores the reading under the Scale subtype over a one-second span starting now, then
		/// recomputes the weight percent for dayOfWeek. On the UI thread it updates the progress
		/// model, the list text, the shared user's metric and imperial weights, and the local user
		/// row. The two branches differ only in update versus insert.
		/// </summary>
		public void SetNewWeightValue (float newWeightValue)
		{	
			newValueInMetric = UserDefaultsHelper.GetMeasurementUnit () == "Metric" ? newWeightValue : MeasurementsHelper.GetImperialWeightNumber (newWeightValue);
			var start = DateTime.Now;
			var end = DateTime.Now.AddSeconds (1);
			// The device code passed on is null when the local user has no scale-type device.
			var device = GlobalBundle.localUser.Devices.LastOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale);
			goals = DatabaseHelper.GetGoalValuesForDate (dayOfWeek);
			// An update is chosen only when both new times equal those kept from the previous
			// call; otherwise a new row is inserted.
			if ((start - startTemp).TotalSeconds == 0 && (end - endTemp).TotalSeconds == 0) {
				MeasurementsHelper.UpdateWeightWithSubtype ((decimal)newWeightValue, start, end, 0, device != null ? device.DeviceCode : null, DBEnums.MeasureSubtype.Scale);
				dailyProgress = DatabaseHelper.GetDailyProgress (dayOfWeek, goals, null);
				mActivity.RunOnUiThread (() => {
					
					Progress.WeightPercent = dailyProgress.WeightPercent;
					wghtListNumber.Text = string.Format ("{0:0.0}", newValueInMetric) + measurementUnit;
					GlobalBundle.localUser.WeightMetric = (decimal)newWeightValue;
					GlobalBundle.localUser.WeightImperial = (decimal)MeasurementsHelper.GetImperialWeightNumber (newWeightValue);
					Progress.WeightValue = string.Format ("{0:0.0}", newValueInMetric);
					fragment.RenderFlower (DateTime.Now, Progress);
					// insert to local db
					DBUser localUser = Converter.ToDBContract (GlobalBundle.localUser);
					try {
						DatabaseHelper.InsertOrUpdateUser (localUser);
					} catch (Exception ex) {
						Console.WriteLine (ex.ToString ());
					}
				});
			} else {
				MeasurementsHelper.InsertWeightWithSubtype ((decimal)newWeightValue, start, end, 0, device != null ? device.DeviceCode : null, DBEnums.MeasureSubtype.Scale);
				dailyProgress = DatabaseHelper.GetDailyProgress (dayOfWeek, goals, null);

				mActivity.RunOnUiThread (() => {
					
					Progress.WeightPercent = dailyProgress.WeightPercent;
					wghtListNumber.Text = string.Format ("{0:0.0}", newValueInMetric) + measurementUnit;
					GlobalBundle.localUser.WeightMetric = (decimal)newWeightValue;
					GlobalBundle.localUser.WeightImperial = (decimal)MeasurementsHelper.GetImperialWeightNumber (newWeightValue);
					Progress.WeightValue = string.Format ("{0:0.0}", newValueInMetric); 
					fragment.RenderFlower (DateTime.Now, Progress);	
					// insert to local db
					DBUser localUser = Converter.ToDBContract (GlobalBundle.localUser);
					try {
						DatabaseHelper.InsertOrUpdateUser (localUser);
					} catch (Exception ex) {
						Console.WriteLine (ex.ToString ());
					}

				});
			}

			// Kept for the comparison on the next call.
			startTemp = start;
			endTemp = end;
		}

		/// <summary>
		/// The dialog is built on every call but shown only while the stored NeedToShowScaleDialog
		/// value is "true" and the activity is not finishing. Cancel stores "false", so later taps
		/// show nothing. The other option opens DeviceManagerActivity.
		/// </summary>
		private void ShowUpsellPopup ()
		{
			dialog = new Dialog (this.Activity);
			dialog.RequestWindowFeature ((int)WindowFeatures.NoTitle);
			dialog.SetContentView (Resource.Layout.UpsellTrackingDialog);
			dialog.SetCanceledOnTouchOutside (false);
			TextView txtInfo = dialog.FindViewById<TextView> (Resource.Id.txtInfo);
			txtInfo.TextFormatted = Html.FromHtml (UserDefaultsHelper.BUY_SCALE_DESCRIPTION);
			TextView txtUpdate = dialog.FindViewById<TextView> (Resource.Id.txtUpdate);
			txtUpdate.Click += (object sender, EventArgs args) => {
				Intent i = new Intent (this.Activity, typeof ( DeviceManagerActivity));
				StartActivity (i);
				if (dialog != null && dialog.IsShowing) {
					dialog.Dismiss ();
				}
			};
			TextView txtCancel = dialog.FindViewById<TextView> (Resource.Id.txtCancel);
			txtCancel.Click += (object sender, EventArgs args) => {
				if (dialog != null && dialog.IsShowing) {
					dialog.Dismiss ();
					UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowScaleDialog, "false");
				}
			};
			if (this.Activity != null && !this.Activity.IsFinishing && UserDefaultsHelper.GetStringForKey (UserDefaultsHelper.NeedToShowScaleDialog).Equals ("true")) {
				dialog.Show ();
			}
		}

		/// <summary>
		/// Opens the scale information link in a viewer after the network check. If starting the
		/// activity throws, an alert with the support link is shown instead.
		/// </summary>
		private void OnLearnMoreLinkClick (object sender, EventArgs e)
		{
            if (!CheckInternetConnection())
            {
                return;
            }
            try
            {
                var uri = Android.Net.Uri.Parse(Global.LearnMoreScale);
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                this.Activity.RunOnUiThread (() => {
                    AlertDialog.Builder alert = new AlertDialog.Builder (this.Activity);
                    alert.SetTitle ("Can not open url");
                    alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage ("Can not open url " + Global.ObbeTecSupportLink);
                    alert.SetPositiveButton ("OK", (ss, ee) => {
                    });
                    alert.Show ();
                });
            }
		}
	}
}
