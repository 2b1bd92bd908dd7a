/*
 * Runs the band-sync panel of the main screen. A tap on the sync button passes a chain of checks:
 * band, running sync, day shown, Bluetooth and network. It then asks the shared band Bluetooth
 * manager for data since the last sync. SyncBandCallback turns the returned records into the
 * locked listMeasurements, and SyncDone starts SaveSyncDate on a task; that task logs in if
 * needed, uploads and ends in HandleSync. Status panels change only through MSG_UPDATE_STATUS_BAND
 * messages handled on the handler created in OnAttach. Repeated failures, counted in user
 * defaults, restart Bluetooth through DisableBluetooth and the nested receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.OS;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Util;

using GalriVel;
using Pivotal.Core;
using Android.Graphics;
using Android.Bluetooth;
using Android.Content;
using Android.Net;
using Java.Lang;
using Android.Text;
using DalveTia.Activities;

namespace DalveTia
{
	public class ListFragmentLifeTracker : Fragment, Handler.ICallback
	{

		/// <summary>
		/// The instance used here is registered in InitBluetoothBroadcastReceiver with a filter for
		/// the Bluetooth state-change action, and OnReceive acts only on that action.
		/// </summary>
		[BroadcastReceiver(Enabled = true)]
		[IntentFilter(new[] { Intent.ActionBootCompleted })]
		public class BluetoothStatusChange : BroadcastReceiver
		{
			// Assigned in OnCreateView before registration, because OnReceive reads it directly.
			public ListFragmentLifeTracker FragmentLifeTracker;

			#region implementing the boot complete event
			public override void OnReceive(Context context, Intent intent)
			{
				if (intent.Action == BluetoothAdapter.ActionStateChanged)
				{
					// The new adapter state arrives as an int extra; when the extra is absent the
					// -1 fallback is not State.Off, so nothing happens.
					int extraValue = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
					var state = (State)extraValue;
					// Only an Off state that DisableBluetooth caused turns Bluetooth back on;
					// clearing the flag leaves any later Off made by the user alone.
					if (state == State.Off && FragmentLifeTracker.isAutoTurnOffBluetooth)
					{
						FragmentLifeTracker.EnableBluetooth();
						FragmentLifeTracker.isAutoTurnOffBluetooth = false;
					}
				}
			}
			#endregion
		}


		/// <summary>
		/// Message code for HandleMessage; the Obj of each message is a MsgSynBand whose flags pick
		/// the visible status panels.
		/// </summary>
		private const int MSG_UPDATE_STATUS_BAND = 1000;

		/// <summary>
		/// One flag per status panel; a default instance hides all four, which is how
		/// ResetDefaultUI clears the display. Deriving from Java.Lang.Object lets it travel as
		/// Message.Obj.
		/// </summary>
		private class MsgSynBand : Java.Lang.Object
		{
			public bool ShowPressButtonOnBand;
			public bool ShowFoundBandAndSyncingNow;
			public bool ShowBandSynced;
			public bool ShowBandNotSyn;
		}


		private DateTime dayOfWeek;

		private bool isAutoTurnOffBluetooth;

		/// <summary>
		/// Outcome of the last upload attempt, written by SaveSyncDate or its task and read, then
		/// reset to false, by HandleSync.
		/// </summary>
		private bool isSuccess;

		/// <summary>
		/// Reloaded from user defaults on every failure in SyncDataFailed, so the persisted count,
		/// not this field, decides when Bluetooth is restarted.
		/// </summary>
		private int restartBluetoothCount;

		public FlowerProgress Progress;

		private DatePickerFragment fragment;
		private TextView lifeTrackerListLabel;
		private const int REQUEST_ENABLE_BT = 2;
		private ImageButton synBandButton;
		private RelativeLayout statePressButtonOnBand;
		private RelativeLayout stateFoundAndSyncingBand;
		private RelativeLayout stateBandNotSyn;
		private RelativeLayout stateBandSynced;

		private RelativeLayout linearLayoutLifeTrackerLine;

		/// <summary>
		/// Measurements built from band records and waiting for upload; writers and readers lock on
		/// the list itself.
		/// </summary>
		private List<DbMeasurement> listMeasurements;

		/// <summary>
		/// Created in OnAttach on the UI thread, so HandleMessage and the delayed ResetDefaultUI
		/// posts run there.
		/// </summary>
		private Handler mHandler;

		private Activity mActivity;

		private BatteryView batteryView;

		private BluetoothStatusChange bluetoothStatusChangeReceiver;

		public ListFragmentLifeTracker()
		{
		}

		#region implementing for adnroid

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Keeps this fragment object, with its pending measurements, across configuration
			// changes; only the view is rebuilt.
			RetainInstance = true;
			listMeasurements = new List<DbMeasurement>();

		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View root = inflater.Inflate(Resource.Layout.LifeTrackerLayout, container, false);

			lifeTrackerListLabel = root.FindViewById<TextView>(Resource.Id.textViewLifeTrackerListLabel);
			statePressButtonOnBand = root.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutStatePressButtonOnBand);
			stateFoundAndSyncingBand = root.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutStateFoundAndSyncingBand);
			stateBandNotSyn = root.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutStateBandNotSyn);
			stateBandSynced = root.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutStateBandSynced);
			synBandButton = root.FindViewById<ImageButton>(Resource.Id.imageButtonSyndBand);
			linearLayoutLifeTrackerLine = root.FindViewById<RelativeLayout>(Resource.Id.relativeLayoutLifeTrackerLine);
			batteryView = root.FindViewById<BatteryView>(Resource.Id.batteyView);

			synBandButton.Click += SynBandClick;
			root.Click += LayoutOnClick;

			SetValues();

			bluetoothStatusChangeReceiver = new BluetoothStatusChange();
			bluetoothStatusChangeReceiver.FragmentLifeTracker = this;
			// Registered against the activity, so it must be unregistered from that same activity
			// in OnDestroyView.
			InitBluetoothBroadcastReceiver();
			return root;
		}

		private void InitBluetoothBroadcastReceiver()
		{
			var filter = new IntentFilter();
			filter.AddAction(BluetoothAdapter.ActionStateChanged);
			// Depends on mActivity, so OnAttach must have run first.
			mActivity.RegisterReceiver(bluetoothStatusChangeReceiver, filter);
		}

		public override void OnResume()
		{
			base.OnResume();

			BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();

			// Clears isSyncing and hides every panel, so a sync left unfinished when the screen
			// was left does not keep taps blocked on return.
			ResetDefaultUI();

			if (!HelperMethods.IsHasBand())
			{
				synBandButton.Alpha = 0.5f;
				lifeTrackerListLabel.Text = "No Band";
			}
			else
			{
				synBandButton.Alpha = 1f;
				lifeTrackerListLabel.Text = "Band";
			}
		}

		/// <summary>
		/// The values go into private fields, not fragment arguments, so an instance the system
		/// recreates through the empty constructor starts without them.
		/// </summary>
		public static ListFragmentLifeTracker NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			return new ListFragmentLifeTracker()
			{
				dayOfWeek = day,
				Progress = prog,
				fragment = frag
			};
		}

		public void ResetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			// Ignored while not attached to an activity.
			if (!IsAdded)
			{
				return;
			}
			dayOfWeek = day;
			Progress = prog;
			fragment = frag;
			SetValues();
		}


		public override void OnAttach(Activity activity)
		{
			base.OnAttach(activity);
			mActivity = activity;
			mHandler = new Handler(this);
		}

		private void LayoutOnClick(object sender, EventArgs e)
		{
			try
			{
				// A tap is ignored during a sync; if the cast to MainScreenActivity fails, the
				// exception is swallowed and the tap goes on.
				if (mActivity != null && ((MainScreenActivity)mActivity).isSyncing)
				{
					return;
				}
			}
			catch (System.Exception ex)
			{
			}
			// Without a band the tap does nothing.
			if (GlobalBundle.loginReturn.User.Devices.Count((i) => i.DeviceTypeId == (int)DBEnums.DeviceType.Band) > 0)
			{
				Intent intent = new Intent(Activity, typeof(LifeTrackerActivity));
				StartActivity(intent);
			}
		}

		public void SetValues()
		{
			// A stored sync date that fails to parse is only logged.
			if (UserDefaultsHelper.GetServiceSyncDate() != null && UserDefaultsHelper.GetServiceSyncDate() != string.Empty)
			{
				try
				{
					Convert.ToDateTime(UserDefaultsHelper.GetServiceSyncDate()).ToString("MM/dd hh:mm tt");
				}
				catch (System.Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}

		}

		private void SynBandClick(object sender, EventArgs e)
		{
			// check has biosensor
			if (!HelperMethods.IsHasBand())
			{
				ShowUpsellPopup();
				return;
			}

			//check if syncing
			try
			{
				if (mActivity != null && ((MainScreenActivity)mActivity).isSyncing)
				{
					return;
				}
			}
			catch (System.Exception ex)
			{
			}

			// check me today
			if (MeasurementsHelper.selectingDate.Date != DateTime.Now.Date)
			{
				DashboardFragment myDashboard = (DashboardFragment)mActivity.FragmentManager.FindFragmentByTag("DashboardFragment");
				if (myDashboard != null)
				{
					int meTodayPage = myDashboard.dpAdapter.numberOfWeeks - 1;
					myDashboard._viewPager.SetCurrentItem(meTodayPage, true);
					DatePickerFragment mePage = myDashboard.dpAdapter.getFragment(meTodayPage);
					if (mePage != null)
					{
						mePage.refreshWithDate(DateTime.Now);
					}
				}
			}

			MeasurementsHelper.selectingDate = DateTime.Now;


			//check bluetooth
			if (!CheckBluetoothEnable())
			{
				return;
			}

			//check internet connection
			if (!CheckInternetConnection())
			{
				return;
			}

			//config state button
			try
			{
				if (mActivity != null)
				{
					((MainScreenActivity)mActivity).isSyncing = true;
				}
			}
			catch (System.Exception ex)
			{
			}

			// Disabled for the whole sync; ResetDefaultUI enables it again.
			linearLayoutLifeTrackerLine.Enabled = false;
			mActivity.RunOnUiThread(
				() =>
				{
					// Set directly rather than by message; the next status message replaces it,
					// since each message sets all four panels.
					statePressButtonOnBand.Visibility = ViewStates.Visible;
				}
			);

			// run syn
			Task task = Task.Factory.StartNew(
				() =>
				{
					mActivity.RunOnUiThread(
						() =>
						{
							System.Collections.Generic.List<Device> devs = GlobalBundle.loginReturn.User.Devices;
							Device dev = devs.LastOrDefault(c => c.DeviceTypeId == (int)DBEnums.DeviceType.Band);
							if (dev != null)
							{
								BluetoothHelper.GlobalBandBluetoothManager.DeviceId = dev.DeviceCode;

								BluetoothHelper.GlobalBandBluetoothManager.SyncData(SyncBandCallback, GetLastSyncDate());
							}
						}
					);
				});
		}


		#endregion
		#region check biluetooth and internet connection
		// check network connection
		private bool CheckInternetConnection()
		{
			// The dialog only informs; the false result is what stops the caller.
			if (!HelperMethods.IsNetworkConnectionOn(this.Activity, false))
			{
				mActivity.RunOnUiThread(
					() =>
					{
						AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
						builder.SetTitle("No Internet connection");
						builder.SetIcon(Android.Resource.Drawable.IcDialogInfo);
						builder.SetMessage("Please check your connection and try again");
						builder.SetPositiveButton("OK",
							(ss, ee) =>
							{
								return;
							}
						);
						builder.Show();
					}
				);
				return false;
			}

			return true;
		}

		// check bluetooth
		private bool CheckBluetoothEnable()
		{
			BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

			if (bluetoothAdapter == null)
			{
				Toast.MakeText(Activity, "Bluetooth is not available", ToastLength.Long).Show();
				return false;
			}

			if (!bluetoothAdapter.IsEnabled)
			{
				Intent enableBluetooth = new Intent(BluetoothAdapter.ActionRequestEnable);
				StartActivityForResult(enableBluetooth, REQUEST_ENABLE_BT);
				return false;
			}

			if (bluetoothAdapter.IsEnabled)
			{
				return true;
			}
			return false;
		}
		#endregion
		#region retrieve data form service

		/// <summary>
		/// Start time for SyncData: the stored sync date cut to the minute, or today's midnight
		/// when none is stored. For example, a stored 14:35:52 gives 14:35:00.
		/// </summary>
		private DateTime GetLastSyncDate()
		{
			string lastSyncDate = UserDefaultsHelper.GetServiceSyncDate();
			DateTime lastSync = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

			if (!string.IsNullOrEmpty(lastSyncDate))
			{
				DateTime lastSyncNoSeconds = HelperMethods.ParseDateTimeForSync(lastSyncDate);
				lastSync = new DateTime(lastSyncNoSeconds.Year, lastSyncNoSeconds.Month, lastSyncNoSeconds.Day, lastSyncNoSeconds.Hour, lastSyncNoSeconds.Minute, 0);
			}
			return lastSync;
		}


		/// <summary>
		/// Connected with data leads to upload; Connected without data and Error lead to
		/// SyncDataFailed; ReadingData changes the panel only when the message text matches
		/// exactly. Other statuses are ignored.
		/// </summary>
		private void SyncBandCallback(BluetoothResponse response)
		{
			switch (response.StatusCode)
			{
				case BluetoothConstant.BluetoothStatus.Connected:
					if (response.MeasurementData != null)
					{
						SynDataToServer(response.MeasurementData);
						BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
					}
					else
					{
						SyncDataFailed();
					}
					break;

				case BluetoothConstant.BluetoothStatus.Error:
					SyncDataFailed();
					break;
				case BluetoothConstant.BluetoothStatus.ReadingData:
					if (response.StringMessage == "Reading measurement")
					{
						this.mActivity.RunOnUiThread(() =>
						{
							MsgSynBand msg = new MsgSynBand()
							{
								ShowFoundBandAndSyncingNow = true
							};
							// Sent through mHandler even though already on the UI thread, so every
							// panel change goes through HandleMessage.
							mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, msg).SendToTarget();
						}
						);

						System.Threading.Thread.Sleep(1000);
					}
					break;
			}
		}

		/// <summary>
		/// Each record can yield a step, a sleep and a calorie measurement, and null results are
		/// skipped. The battery level comes from the record marked isEnd; with several such records
		/// the last one wins, and with none the level is 0.
		/// </summary>
		private void SynDataToServer(IEnumerable<MeasurementRecord> measurementData)
		{
			System.Collections.Generic.List<Device> devs = GlobalBundle.loginReturn.User.Devices;
			Device dev = devs.Last(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
			int userID = GlobalBundle.loginReturn.Session.UserId;
			int battery = 0;

			// The whole batch is added under the lock, so the upload snapshot never sees a
			// half-filled batch.
			lock (listMeasurements)
			{
				foreach (MeasurementRecord data in measurementData)
				{
					DbMeasurement stepMeasurement = MeasurementsHelper.CreateMeasurementSteps(data.steps, data.start, data.end, userID, dev.DeviceCode, dev.DeviceId);
					if (stepMeasurement != null)
					{
						listMeasurements.Add(stepMeasurement);
					}

					DbMeasurement sleepMeasurement = MeasurementsHelper.CreateSleepMovements(data.sleeps, data.start, data.end, userID, dev.DeviceCode, dev.DeviceId);
					if (sleepMeasurement != null)
					{
						listMeasurements.Add(sleepMeasurement);
					}

					DbMeasurement caloriesMeasurement = MeasurementsHelper.CreateCalories(data.calories, data.start, data.end, userID, dev.DeviceCode, dev.DeviceId);
					if (caloriesMeasurement != null)
					{
						listMeasurements.Add(caloriesMeasurement);
					}

					if (data.isEnd)
					{
						battery = data.battery;
					}
				}
			}

			mActivity.RunOnUiThread(() =>
			{
				SyncDone(battery);
			}
			);
		}



		// sync data done, save local and try to send to cloud
		private void SyncDone(int battery)
		{
			// Battery level and the first-sync flag are saved before the upload starts; scanning
			// is stopped in the finally block even if the task cannot be started.
			UserDefaultsHelper.SetBatteryLevel(Convert.ToString(battery));
			GlobalBundle.isFirstSync = true;
			try
			{
				// Captured when the band data arrives; it becomes the stored service sync date
				// only after both the upload and the local insert succeed.
				string syncDate = DateTime.Now.ToString(UserDefaultsHelper.DATA_FORMAT_IN_DASHBOADD);
				Task.Factory.StartNew(() =>
				{
					try
					{
						SaveSyncDate(syncDate);
					}
					catch (System.Exception saveEx)
					{
						// Ensures a SaveSyncDate that throws still ends in HandleSync, which
						// reports failure unless isSuccess was already set, and then schedules the
						// UI reset.
						HandleSync();
						Console.WriteLine(saveEx.ToString());
					}
				});
			}
			finally
			{
				BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
			}

			UserDefaultsHelper.SetLastSyncTimeZone(TimeZone.CurrentTimeZone.StandardName);
		}

		/// <summary>
		/// Shows the not-synced panel for 5 seconds and counts the failure. With a maximum of 3,
		/// failures one to three store 1, 2 and 3, and the fourth stores 0 and turns Bluetooth off.
		/// </summary>
		private void SyncDataFailed()
		{
			mActivity.RunOnUiThread(
				() =>
				{
					MsgSynBand msg = new MsgSynBand
					{
						ShowBandNotSyn = true
					};
					mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, msg).SendToTarget();
					// after 5s, reset UI
					mHandler.PostDelayed(ResetDefaultUI, 5000);
				}
			);
			BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();

			// try to off and on bluetooth in case of sync error
			restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();
			if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
			{
				restartBluetoothCount++;
				UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
			}
			else
			{
				restartBluetoothCount = 0;
				UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
				DisableBluetooth();
			}
		}

		public void EnableBluetooth()
		{
			try
			{
				// Called by the receiver after an automatic off; errors are only logged.
				if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
				{
					BluetoothAdapter.DefaultAdapter.Enable();
				}
			}
			catch (System.Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// When Bluetooth is on, this turns it off and sets the flag so the receiver turns it back
		/// on, completing a restart; when it is already off, it just turns it on.
		/// </summary>
		public void DisableBluetooth()
		{
			if (BluetoothAdapter.DefaultAdapter.IsEnabled)
			{
				try
				{
					BluetoothAdapter.DefaultAdapter.Disable();
					isAutoTurnOffBluetooth = true;
				}
				catch (System.Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
			else
			{
				try
				{
					BluetoothAdapter.DefaultAdapter.Enable();
				}
				catch (System.Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
		}

		/// <summary>
		/// Runs on a background thread. The auto sync date is written first and cleared once the upload
		/// is settled either way, so a pending one marks an unfinished upload.
		/// </summary>
		private void SaveSyncDate(string date)
		{
			UserDefaultsHelper.SetAutoServiceSyncDate(date);

			// send to cloud
			List<DbMeasurement> sentMeasurements;
			// The upload works on a copy, so records added meanwhile stay in the shared list; only
			// the copied items are removed later.
			lock (listMeasurements)
			{
				sentMeasurements = new List<DbMeasurement>(listMeasurements);
			}
			List<Measurement> contractMeasurements = MeasurementsHelper.GetMeasurementsFromLaseSyncDate(sentMeasurements);

			// first time after login only
			if (GlobalBundle.session == null)
			{
				DBUser currentUser = DatabaseHelper.GetCurrentUser();
				Login loginObj = new Login()
				{
					Email = currentUser.Email,
					OtherTruth = currentUser.Password,
					CallerApp = ((int)CallerApps.ObbeTec).ToString(),
					AppAccessDeviceType = (byte)Device.DeviceAccessType.Android,
				};

				if (UserDefaultsHelper.GetDeviceToken() != string.Empty)
				{
					loginObj.AppAccessDeviceToken = UserDefaultsHelper.GetDeviceToken();
				}

				LoginReturn loginReturn = null;

				try
				{
					Log.Warn("PivotalTest", "MainScreenActivity:1092 this is a warning message");
					loginReturn = ServiceHandler.Instance.Login(loginObj);
				}
				catch (System.Exception ex)
				{
					mActivity.RunOnUiThread(
						() =>
						{
							AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
							builder.SetTitle("Login failed");
							builder.SetIcon(Android.Resource.Drawable.IcDialogInfo);
							builder.SetMessage(ex.Message);
							builder.SetPositiveButton("OK",
								(ss, ee) =>
								{
									return;
								}
							);
							builder.Show();
						}
					);
				}

				if (loginReturn != null)
				{
					Session currentSession = loginReturn.Session;
					if (currentSession != null)
					{
						GlobalBundle.session = currentSession;
						if (loginReturn.User != null)
						{
							System.Collections.Generic.List<Device> listDevices = loginReturn.User.Devices;

							// sync purpose ONLY
							DatabaseHelper.DeleteAllDevices();

							if (listDevices != null && listDevices.Count > 0)
							{
								var dbDevice = listDevices.Select(Converter.ToDBContract);

								foreach (DbDevice device in dbDevice)
								{
									DatabaseHelper.InsertOrUpdateDevice(device);
								}
							}
						}

					}
				}
			}

			// register measurement when having login session (session Id)
			if (contractMeasurements != null && contractMeasurements.Count > 0)
			{
				// Its finally block always calls HandleSync, so each upload attempt ends in
				// exactly one HandleSync call.
				Task task = Task.Factory.StartNew(
					() =>
					{
						try
						{
							if (ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, contractMeasurements))
							{
								if (DatabaseHelper.InsertMeasurements(sentMeasurements))
								{
									UserDefaultsHelper.SetServiceSyncDate(date);
								}

								// Removed even when the local insert fails, since the server
								// already holds the data.
								lock (listMeasurements)
								{
									listMeasurements.RemoveAll(m => sentMeasurements.Contains(m));
								}

								mActivity.RunOnUiThread(
									() =>
									{
										UserDefaultsHelper.SetAutoServiceSyncDate(string.Empty);
									}
								);

								isSuccess = true;
							}
							else
							{
								isSuccess = false;
							}
						}
						catch (System.Exception ex)
						{
							isSuccess = false;
							Console.WriteLine(ex.Message);
						}
						finally
						{
							HandleSync();
						}
					});
			}
			else
			{
				// nothing to sync, can not update last sync date)
				isSuccess = true;
				mActivity.RunOnUiThread(
					() =>
					{
						UserDefaultsHelper.SetAutoServiceSyncDate(string.Empty);
					}
				);
				HandleSync();
			}
		}

		/// <summary>
		/// On success, this shows the synced panel and refreshes the dashboard page shown;
		/// otherwise it goes through SyncDataFailed. In both cases it resets isSuccess for the next
		/// sync, stops scanning and schedules the UI reset.
		/// </summary>
		private void HandleSync()
		{
			if (isSuccess)
			{
				mActivity.RunOnUiThread(
					() =>
					{

						MsgSynBand msg = new MsgSynBand()
						{
							ShowBandSynced = true
						};
						mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, msg).SendToTarget();
						batteryView.PostInvalidate();

						DatePickerFragment frag;

						DashboardFragment myDashboard = (DashboardFragment)mActivity.FragmentManager.FindFragmentByTag("DashboardFragment");
						if (myDashboard != null)
						{
							int mePage = myDashboard._viewPager.CurrentItem;
							frag = myDashboard.dpAdapter.getFragment(mePage);
							if (frag != null)
							{
								frag.refreshWithDate(DateTime.Now);
							}
						}
					}
				);
			}
			else
			{
				SyncDataFailed();
			}
			isSuccess = false;
			BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
			mActivity.RunOnUiThread(
				() =>
				{
					mHandler.PostDelayed(ResetDefaultUI, 5000); // after 5s, reset UI
				}
			);
		}
		#endregion
		#region handle view state on UI
		private void ResetDefaultUI()
		{
			try
			{
				if (mActivity != null)
				{
					((MainScreenActivity)mActivity).isSyncing = false;
				}
				linearLayoutLifeTrackerLine.Enabled = true;
				MsgSynBand msg = new MsgSynBand();
				mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, msg).SendToTarget();
			}
			catch (System.Exception ex)
			{
			}
		}

		/// <summary>
		/// Every message sets all four panels, so the display matches the flags of the latest
		/// message; Invisible keeps each panel's layout space.
		/// </summary>
		private void HandlerMessageForBandStates(MsgSynBand bandStatus)
		{
			statePressButtonOnBand.Visibility = bandStatus.ShowPressButtonOnBand ? ViewStates.Visible : ViewStates.Invisible;
			stateFoundAndSyncingBand.Visibility = bandStatus.ShowFoundBandAndSyncingNow ? ViewStates.Visible : ViewStates.Invisible;
			stateBandNotSyn.Visibility = bandStatus.ShowBandNotSyn ? ViewStates.Visible : ViewStates.Invisible;
			stateBandSynced.Visibility = bandStatus.ShowBandSynced ? ViewStates.Visible : ViewStates.Invisible;
		}
		#endregion

		#region destroy view

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			try
			{
				if (bluetoothStatusChangeReceiver != null)
				{
					// Unregistered from the same activity it was registered with; the null
					// assignment prevents a second unregister.
					mActivity.UnregisterReceiver(bluetoothStatusChangeReceiver);
					bluetoothStatusChangeReceiver = null;
				}
			}
			catch (System.Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}

		}

		#endregion


		/// <summary>
		/// Held in a field so the click handlers can dismiss the dialog.
		/// </summary>
		private Dialog dialog;
		// shows a dialog to inform user that they need to connect PLDP to a band
		private void ShowUpsellPopup()
		{
			dialog = new Dialog(this.Activity);
			dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
			dialog.SetContentView(Resource.Layout.UpsellingPopup);
			dialog.SetCanceledOnTouchOutside(false); // Will not close the dialog if you click outside of it

			TextView upsellingText = dialog.FindViewById<TextView>(Resource.Id.textViewUpsellingText);
			upsellingText.TextFormatted = Html.FromHtml(UserDefaultsHelper.BUY_BAND_DESCRIPTION);

			TextView connectDeviceClick = dialog.FindViewById<TextView>(Resource.Id.connectNewDeviceTextviewLink);
			connectDeviceClick.Click += (sender, args) =>
			{

				Intent intent = new Intent(this.Activity, typeof(Activities.DeviceManagerActivity));
				StartActivity(intent);

				if (dialog != null && dialog.IsShowing)
				{
					dialog.Dismiss();
				}
			};

			TextView closeTextItem = dialog.FindViewById<TextView>(Resource.Id.textViewCloseUpselling);
			closeTextItem.Click += (sender, args) =>
			{
				if (dialog != null && dialog.IsShowing)
				{
					dialog.Dismiss();
					// After Close, later taps without a band still build the dialog but no longer
					// show it; the connect link dismisses it without changing the flag.
					UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowBandDialog, "false");//set false
				}
			};
			if (this.Activity != null && !this.Activity.IsFinishing && UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowBandDialog).Equals("true"))
			{
				dialog.Show();
			}



		}

		private void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
		{
			// The network is checked first; if no app can open the link, an error dialog is shown.
			if (!CheckInternetConnection())
			{
				return;
			}

			try
			{
				var uri = Android.Net.Uri.Parse(Global.LearnMoreLink);
				var intent = new Intent(Intent.ActionView, uri);
				StartActivity(intent);
			}
			catch (System.Exception ex)
			{
				Activity.RunOnUiThread(() =>
				{
					var builder = new AlertDialog.Builder(Activity);
					builder.SetTitle("Can not open url");
					builder.SetIcon(Android.Resource.Drawable.IcDialogInfo);
					builder.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
					builder.SetPositiveButton("OK", (ss, ee) => { return; });
					builder.Show();
				}
				);
			}
		}
		/// <summary>
		/// Returning false lets the Handler's own HandleMessage run as well; only
		/// MSG_UPDATE_STATUS_BAND is handled.
		/// </summary>
		public bool HandleMessage(Message msg)
		{
			switch (msg.What)
			{
				case MSG_UPDATE_STATUS_BAND:
					{
						MsgSynBand bandStatus = (MsgSynBand)msg.Obj;
						HandlerMessageForBandStates(bandStatus);
					}
					break;

			}
			return false;
		}
	}
}
