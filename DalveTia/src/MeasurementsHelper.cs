/*
 * Records fitness and nutrition readings in the local database and pulls measurement changes from
 * the server, either for one day or for a fourteen-day span. It also pushes goal settings to the
 * server and formats values for display in metric or imperial units. The Insert and Update methods
 * build DbMeasurement rows and write them straight through DatabaseHelper, while the Create
 * methods return the row, or null when the value is rejected, for the caller to store. Day and
 * two-week syncs share static state: the ServiceHandler busy flags, the date or span in progress,
 * one-slot pending lists, and selectingDate, which decides whether finish broadcasts go out; each
 * sync ends by running its pending request, if there is one. Goal upload walks the goal types in a
 * fixed order and keeps a dirty flag set until every one succeeds, while the two upload builders
 * turn local rows from a window starting at the last stored sync date into service contracts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using GalriVel;

namespace DalveTia
{
	/// <summary>
	/// This helper class is useful for all measurement related functions
	/// like saving to local DB,generating data to pass to the server, etc.
	/// </summary>
	public static class MeasurementsHelper
	{
		/// <summary>
		/// Reused by SendNotification for each broadcast and replaced on every call.
		/// </summary>
		private static Intent intent;
		private const int AdditionalCheck=2;
		/// <summary>
		/// Compared with the day or span being synced. Finish broadcasts, and the end broadcast
		/// with an empty message, go out only when the synced day, or the two-week span containing
		/// this date, matches it. It is read here and set by callers.
		/// </summary>
		public static DateTime selectingDate;
		/// <summary>
		/// Sentinel meaning no day is in progress, fixed at today minus 50 years when the class is
		/// first used. AddSyncDay compares only its year, so any real date outside that year counts
		/// as a running sync.
		/// </summary>
		public static DateTime nullDate = DateTime.Today.AddYears(-50);
		/// <summary>
		/// Day currently being fetched by SyncDayDataWithServer. It is reset to nullDate when that
		/// fetch finishes or fails, and by canContinueSyncDay when nothing is pending.
		/// </summary>
		private static DateTime _syncingDate = nullDate;
		/// <summary>
		/// Span currently being fetched by SyncTwoWeekDataWithServer, or null when idle.
		/// </summary>
		private static TwoWeeks _syncingWeeks = null;
		/// <summary>
		/// Pending day request while a day sync runs. AddSyncDay clears it before adding, so it
		/// holds at most one date and a newer request replaces an older one.
		/// </summary>
		private static List<DateTime> stackDay = new List<DateTime> ();
		/// <summary>
		/// Pending span request while a two-week sync runs; like stackDay it holds at most one
		/// entry.
		/// </summary>
		private static List<TwoWeeks> stackWeek = new List<TwoWeeks> ();

		/// <summary>
		/// Sleep readings map the movement count to a subtype: below 10 is Deep, 10 to 49 is Medium,
		/// 50 to 254 is Light. Out-of-range values are dropped without inserting.
		/// </summary>
		public static void InsertSleepMovements(int sleepMovement, DateTime start, DateTime end,int userId = 0, string identifier = null, bool setDailyScore = false)
		{
            // Example: a movement count of 30 passes this check, skips the Deep branch and is
            // stored as Medium; 7 becomes Deep and 120 keeps the Light default.
            if (sleepMovement < 0 || sleepMovement >= 255)
            {
                return;
            }

			// Light is the default, so only the two lower bands need explicit branches.
			int sleepSubTypeId = (int)DBEnums.MeasureSubtype.Light;
			if (sleepMovement < 10)
			{
				sleepSubTypeId = (int)DBEnums.MeasureSubtype.Deep;
			}
			else if(sleepMovement >= 10 && sleepMovement < 50)
			{
				sleepSubTypeId = (int)DBEnums.MeasureSubtype.Medium;
			}

			var m = new DbMeasurement 
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Sleep,
				MeasurementSubtypeId = (short)sleepSubTypeId,
				SynchronizationTime = DateTime.Now,
				Value = sleepMovement,
				MeasurementUnit = (short)MeasureUnit.Number,
				MeasurementStart = start,
				MeasurementEnd = end,
				DeviceCode = identifier
			};
			// setDailyScore is forwarded unchanged, as in the steps and calories inserts; the
			// other inserts always pass false.
			DatabaseHelper.InsertMeasurement (m,setDailyScore);
		}

		/// <summary>
		/// Stores a step count for the given interval. Unlike the weight, hydration and nutrition
		/// inserts there is no zero check, so a zero count is written as a row.
		/// </summary>
		public static void InsertSteps(int steps, DateTime start, DateTime end,int userId = 0, string identifier = null, bool setDailyScore = false)
		{
			var m = new DbMeasurement 
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Steps,
				SynchronizationTime = DateTime.Now,
				Value = steps,
				MeasurementUnit = (short)MeasureUnit.Step,
				MeasurementStart = start,
				MeasurementEnd = end,
				DeviceCode = identifier
			};
			DatabaseHelper.InsertMeasurement (m,setDailyScore);
		}

		/// <summary>
		/// Same shape as InsertSteps but with unit Number; zero calories are also written.
		/// </summary>
		public static void InsertCalories(int calories, DateTime start, DateTime end,int userId = 0, string identifier = null, bool setDailyScore = false)
		{
			var m = new DbMeasurement 
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Calories,
				SynchronizationTime = DateTime.Now,
				MeasurementUnit = (short)MeasureUnit.Number,
				Value = calories,
				MeasurementStart = start,
				MeasurementEnd = end,
				DeviceCode = identifier
			};
			DatabaseHelper.InsertMeasurement (m,setDailyScore);
		}

		/// <summary>
		/// Zero fat is skipped. The row carries no unit and no device code, and the daily score
		/// flag is always false.
		/// </summary>
		public static void InsertFat(float fat, DateTime start, DateTime end, int userId = 0, string identifier = null)
		{
			if (fat != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Fat,
					SynchronizationTime = DateTime.Now,
					Value = (decimal)fat,
					MeasurementStart = start, MeasurementEnd = end
				};
				DatabaseHelper.InsertMeasurement (m, false);
			}
		}

		public static void InsertWeightWithSubtype(decimal weight, DateTime start, DateTime end,int userId = 0, string identifier = null,DBEnums.MeasureSubtype subtype = DBEnums.MeasureSubtype.Scale)
		{
			// Any weight already stored for the start's day is deleted before the check below. A zero
			// weight therefore clears the existing entry without adding a new one.
			DatabaseHelper.DeleteMeasurementByType (DBEnums.MeasurementType.Weight, start);
			if (weight != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Weight,
					MeasurementSubtypeId = (short)subtype,
					SynchronizationTime = DateTime.Now,
					Value = weight,
					MeasurementUnit = (short)MeasureUnit.Number,
					MeasurementStart = start,
					MeasurementEnd = end,
					DeviceCode = identifier
				};
				DatabaseHelper.InsertMeasurement (m, false);
			}
		}

		/// <summary>
		/// Unlike InsertWeightWithSubtype, nothing is deleted beforehand and no subtype is set; a
		/// zero weight is ignored.
		/// </summary>
		public static void InsertWeight(decimal weight, DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (weight != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Weight,
					SynchronizationTime = DateTime.Now,
					Value = weight,
					MeasurementUnit = (short)MeasureUnit.Number,
					MeasurementStart = start,
					MeasurementEnd = end,
					DeviceCode = identifier
				};
				DatabaseHelper.InsertMeasurement (m, false);
			}
		}

		/// <summary>
		/// Zero hydration is ignored; the daily score flag is always false.
		/// </summary>
		public static void InsertHydration(int hydration, DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (hydration != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Hydration,
					SynchronizationTime = DateTime.Now,
					Value = hydration,
					MeasurementUnit = (short)MeasureUnit.Number,
					MeasurementStart = start,
					MeasurementEnd = end,
					DeviceCode = identifier
				};
				DatabaseHelper.InsertMeasurement (m, false);
			}
		}

		/// <summary>
		/// The five nutrition inserts share one pattern: type Nutrition, a fixed food-group
		/// subtype, no unit or device code, and InsertMeasurementWithSubType instead of
		/// InsertMeasurement. Zero amounts are skipped.
		/// </summary>
		public static void InsertGrain(decimal grain, DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (grain != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
					MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Grains,
					SynchronizationTime = DateTime.Now,
					Value = grain,
					MeasurementStart = start,
					MeasurementEnd = end
				};
				DatabaseHelper.InsertMeasurementWithSubType (m, false);
			}
		}

		/// <summary>
		/// Same as InsertGrain with subtype Fruits.
		/// </summary>
		public static void InsertFruit(decimal fruit, DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (fruit != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
					MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Fruits,
					SynchronizationTime = DateTime.Now,
					Value = fruit,
					MeasurementStart = start,
					MeasurementEnd = end
				};
				DatabaseHelper.InsertMeasurementWithSubType (m, false);
			}
		}

		/// <summary>
		/// Same as InsertGrain with subtype Dairy.
		/// </summary>
		public static void InsertDairy(decimal dairy, DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (dairy != 0) 
			{
				var m = new DbMeasurement
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
					MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Dairy,
					SynchronizationTime = DateTime.Now,
					Value = dairy,
					MeasurementStart = start,
					MeasurementEnd = end
				};
				DatabaseHelper.InsertMeasurementWithSubType (m, false);
			}
		}

		/// <summary>
		/// Same as InsertGrain with subtype Vegetables.
		/// </summary>
		public static void InsertVegetables(decimal veggy, DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (veggy != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
					MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Vegetables,
					SynchronizationTime = DateTime.Now,
					Value = veggy,
					MeasurementStart = start,
					MeasurementEnd = end
				};
				DatabaseHelper.InsertMeasurementWithSubType (m, false);
			}
		}

		/// <summary>
		/// Same as InsertGrain with subtype Proteins.
		/// </summary>
		public static void InsertProtein(decimal protein, DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (protein != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
					MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Proteins,
					SynchronizationTime = DateTime.Now,
					Value = protein,
					MeasurementStart = start,
					MeasurementEnd = end
				};
				DatabaseHelper.InsertMeasurementWithSubType (m, false);
			}
		}

		/// <summary>
		/// Builds the same row as InsertHydration, with the value cast to decimal, and hands it to
		/// the same InsertMeasurement call; zero is ignored.
		/// </summary>
		public static void UpdateHydration(int hydration, DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (hydration != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Hydration,
					SynchronizationTime = DateTime.Now,
					Value = (decimal)hydration,
					MeasurementUnit = (short)MeasureUnit.Number,
					MeasurementStart = start,
					MeasurementEnd = end,
					DeviceCode = identifier
				};
				DatabaseHelper.InsertMeasurement (m, false);
			}
		}

		/// <summary>
		/// Same row and call as InsertWeight: no subtype, no prior delete, and zero is ignored.
		/// </summary>
		public static void UpdateWeight(decimal weight,DateTime start, DateTime end,int userId = 0, string identifier = null)
		{
			if (weight != 0) 
			{
				var m = new DbMeasurement 
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Weight,
					SynchronizationTime = DateTime.Now,
					Value = weight,
					MeasurementUnit = (short)MeasureUnit.Number,
					MeasurementStart = start,
					MeasurementEnd = end,
					DeviceCode = identifier
				};
				DatabaseHelper.InsertMeasurement (m, false);
			}
		}

		/// <summary>
		/// Like InsertWeightWithSubtype but without deleting the day's existing weight first, so a
		/// zero weight does nothing here instead of clearing the day.
		/// </summary>
		public static void UpdateWeightWithSubtype(decimal weight,DateTime start, DateTime end,int userId = 0, string identifier = null, DBEnums.MeasureSubtype subtype = DBEnums.MeasureSubtype.Scale)
		{
			if (weight != 0) 
			{
				var m = new DbMeasurement
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Weight,
					MeasurementSubtypeId = (short)subtype,
					SynchronizationTime = DateTime.Now,
					Value = weight,
					MeasurementUnit = (short)MeasureUnit.Number,
					MeasurementStart = start, MeasurementEnd = end,
					DeviceCode = identifier
				};
				DatabaseHelper.InsertMeasurement (m, false);
			}
		}

		/// <summary>
		/// Converts service contracts to local rows and stores them through
		/// DeleteAndInsertMeasurementsInDB; the paged full download below saves through this.
		/// </summary>
		public static void SaveMeasurementsToLocalDB(List<Measurement> measurements)
		{
			var dbMeasurements = measurements.ConvertAll(Converter.ToDBContract);
			DatabaseHelper.DeleteAndInsertMeasurementsInDB(dbMeasurements);
		}

		/// <summary>
		/// Converts and inserts without the delete step of SaveMeasurementsToLocalDB; both server
		/// syncs save their results through this.
		/// </summary>
		public static void SaveTwoWeekMeasurementsToLocalDB(List<Measurement> measurements)
		{
			var dbMeasurements = measurements.Select(Converter.ToDBContract).ToList();
			DatabaseHelper.InsertMeasurements (dbMeasurements);
		}

		/// <summary>
		/// Queues or starts a day fetch and then a two-week fetch for the same date. Each runs
		/// within the call when its busy flag is clear, so the day fetch completes before the span
		/// fetch starts.
		/// </summary>
		public static void SyncDataWithServer(Context ctx, DateTime date, bool isNeedShowLoading)
		{
			AddSyncDay(ctx, date, isNeedShowLoading);
			AddSyncTwoWeeks(ctx, date, isNeedShowLoading);
		}

		#region NEW SYNC
		public static void AddSyncDay(Context ctx, DateTime date, bool isNeedShowLoading)
		{
			// While a day sync runs, the request is dropped if it is the day in progress or the
			// one already pending. Otherwise it replaces the pending entry and runs when
			// canContinueSyncDay picks it up.
			if (ServiceHandler.isSyncingDayData) 
			{
				// The year test screens out the nullDate sentinel, so an idle state never matches.
				if (_syncingDate.Year != nullDate.Year && _syncingDate.Date == date.Date) {
					Console.WriteLine ("--------------  we are syncing this day:  " + date.ToString ());
					return;
				}
				foreach (var day in stackDay) {
					if (day.Date == date.Date) {
						Console.WriteLine ("++++++++++++++  Already have date: " + day.ToString ());
						return;
					}
				}
				Console.WriteLine ("++++++++++++++  Add into Day Stack : " + date.ToString ());
				// Clearing first keeps only the newest request; an older pending day is discarded.
				stackDay.Clear ();
				stackDay.Add (date);
			}
			else {
				SyncDayDataWithServer (ctx, date, isNeedShowLoading);
			}
		}

		/// <summary>
		/// Mirrors AddSyncDay for fourteen-day spans. Duplicates are judged by the startDate that
		/// TwoWeeks gives, so two dates in the same span count as one request.
		/// </summary>
		public static void AddSyncTwoWeeks(Context ctx, DateTime date, bool isNeedShowLoading)
		{
			if (ServiceHandler.isSyncingTwoWeedData) {
				TwoWeeks twoWeek = new TwoWeeks (date);
				if (_syncingWeeks != null) {
					if (_syncingWeeks.startDate.Date == twoWeek.startDate.Date) {
						Console.WriteLine ("--------------  we are syncing this week " + twoWeek.startDate.ToString () + "   end: " + twoWeek.endDate.ToString ());
						return;
					}
				}
				foreach (var week in stackWeek) {
					if (twoWeek.startDate.Date == week.startDate.Date) {
						Console.WriteLine ("--------------  Already have start: " + week.startDate.ToString () + "   end: " + week.endDate.ToString ());
						return;
					}
				}
				Console.WriteLine ("------------------  Add into Week Stack : " + twoWeek.startDate.ToString () + "   end: " + twoWeek.endDate.ToString ());
				// Only the newest pending span is kept.
				stackWeek.Clear ();
				stackWeek.Add (twoWeek);
			} else {
				TwoWeeks twoWeek = new TwoWeeks (date);
				SyncTwoWeekDataWithServer(ctx, twoWeek, isNeedShowLoading);
			}
		}

		/// <summary>
		/// Fetches server changes for one day and stores them. It stops at once if a day sync is
		/// running, logs in when there is no session, marks the day busy and sends the day with its
		/// last local sync date. It then saves any rows, broadcasts the outcome and clears the busy
		/// state. Any pending day runs before the final finish broadcast.
		/// </summary>
		public static void SyncDayDataWithServer(Context ctx, DateTime day, bool isNeedShowLoading)
		{
			// A second caller does not wait; it only tells the UI to stop waiting when the
			// requested day is the one on screen.
			if (ServiceHandler.isSyncingDayData) {
				Console.WriteLine ("*****************************   isSyncingDayData please wait");
				if (selectingDate.Date == day.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
				}
				return;
			}
			// Without a network connection nothing is fetched, but the selected day still gets its
			// finish broadcast at the end.
			if (HelperMethods.IsNetworkConnectionOn (ctx)) {
				try{
				// Logs in with the stored user only when no session exists and no other login is
				// marked in progress. On success the session and the full login result are cached
				// in GlobalBundle. The local device table is then rebuilt from the returned user's
				// devices; all devices are deleted first, so an empty or null list leaves none.
				if (GlobalBundle.session == null && !ServiceHandler.isLoggingIn) {

						var user = DatabaseHelper.GetCurrentUser ();
						var login = new Login {
							Email = user.Email,
							OtherTruth = user.Password,
							CallerApp = ((int)CallerApps.ObbeTec).ToString (),
							AppAccessDeviceType = (byte)Device.DeviceAccessType.Android
						};
						var tokenReceived = UserDefaultsHelper.GetDeviceToken ();
						// An empty token means none was stored, and the login is sent without one.
						if (tokenReceived != string.Empty) {
							login.AppAccessDeviceToken = tokenReceived;
						}
						var loginReturn = ServiceHandler.Instance.Login (login);
						if (loginReturn.Session != null) {
							GlobalBundle.session = loginReturn.Session;
							GlobalBundle.loginReturn = loginReturn;
							if (loginReturn.User != null) {
								var devices = loginReturn.User.Devices;
								DatabaseHelper.DeleteAllDevices ();
								if (devices != null && devices.Count > 0) {
									foreach (var device in devices.Select(Converter.ToDBContract)) {
										DatabaseHelper.InsertOrUpdateDevice (device);
									}
								}
							}
						}
					}
				}
				catch(Exception e)
				{
					// Login errors are logged and swallowed; the session check below then decides
					// whether the fetch goes ahead.
					Console.WriteLine("*****************************  day ex: " + e.ToString());
				}
				// Both the session and the login result must be present. If either is missing, the
				// fetch is skipped and only the finish broadcast is sent.
				if (GlobalBundle.session != null && GlobalBundle.loginReturn != null) {
					
					// The busy flag and _syncingDate are set before any server call, so AddSyncDay
					// calls made in the meantime are queued instead of starting a second fetch.
					ServiceHandler.isSyncingDayData = true;
					_syncingDate = day;
					try {
						var syncDateList = new List<SyncDate> ();
						syncDateList.Clear ();
						// The server gets the day as a DATE_FORMAT_TO_SERVER string together with
						// that day's last local sync time from DatabaseHelper.
						var lastSynceDate = DatabaseHelper.GetMeasurementsLastSynceDateFromDate (day);
						SyncDate dateSyncDate = new SyncDate (day.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER), lastSynceDate);
						syncDateList.Add (dateSyncDate);
						// The start broadcast is optional; days resumed by canContinueSyncDay pass
						// false and never send it.
						if (isNeedShowLoading) {
							SendNotification (ctx, UserDefaultsHelper.UIServiceSyncStartedNotification, String.Empty);
						}
						var startTime = DateTime.Now;
						var measurementsResult = ServiceHandler.Instance.GetMeasurementsLastSynceDateFromDate(GlobalBundle.session.SessionId, syncDateList);
						var endTime = DateTime.Now;
						TimeSpan runTotalTime = endTime.Subtract (startTime);
						Console.WriteLine ("*********************************+ lastSyncDate: " + lastSynceDate);
						Console.WriteLine ("******************** time: " + runTotalTime.TotalSeconds + "************ day : " + day.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER) + " ** rows: " + measurementsResult.Count);
						Console.WriteLine ("**************************************************************");
						// The end broadcast carries an empty message only when rows arrived for
						// the day on screen; otherwise the message is the action name itself.
						// Example: with selectingDate set to today, syncing yesterday with 5 rows
						// sends the action name as the message.
						if (measurementsResult.Count > 0) {
							SaveTwoWeekMeasurementsToLocalDB (measurementsResult);
							if (selectingDate.Date == day.Date) {
								SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, String.Empty);
							} else {
								SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, UserDefaultsHelper.UIServiceSyncEndedNotification);
							}
						} else {
							SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, UserDefaultsHelper.UIServiceSyncEndedNotification);
						}
						// The busy state must be cleared before canContinueSyncDay, because the
						// pending day goes through this method again and would otherwise stop at
						// the busy check.
						ServiceHandler.isSyncingDayData = false;
						_syncingDate = nullDate;

						// Runs the pending day, if any, to completion inside this call, so its
						// broadcasts come before this day's finish broadcast.
						canContinueSyncDay (ctx);

						if (selectingDate.Date == day.Date) {
							SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
						}
					} catch (Exception ex) {
						// Any failure during the fetch or save restores the idle state and resumes
						// the pending day. It then sends the end broadcast with the action name as
						// the message, followed by the finish broadcast for the selected day.
						Console.WriteLine ("fail --------------------- 123");
						ServiceHandler.isSyncingDayData = false;
						_syncingDate = nullDate;
						canContinueSyncDay (ctx);
						SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, UserDefaultsHelper.UIServiceSyncEndedNotification);
						if (selectingDate.Date == day.Date) {
							SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
						}
					}
				}
				else if (selectingDate.Date == day.Date) {
					// Login did not give a usable session, so only the selected day gets a finish
					// broadcast.
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
				}
			}
			else if (selectingDate.Date == day.Date) {
				SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
			}
		}

		/// <summary>
		/// Two-week counterpart of SyncDayDataWithServer, with the same order of steps. Here the
		/// selected span is the one containing selectingDate, and the busy flag, _syncingWeeks and
		/// canContinueSyncTwoWeekData take the place of their day versions.
		/// </summary>
		public static void SyncTwoWeekDataWithServer(Context ctx, TwoWeeks twoWeeks, bool isNeedShowLoading)
		{
			if (ServiceHandler.isSyncingTwoWeedData) {
				Console.WriteLine ("*****************************   isSyncingTwoWeedData please wait");
				// At this early exit the request's own date, not its span start, is compared with
				// selectingDate.
				if (selectingDate.Date == twoWeeks.date.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
				}
				return;
			}

			if (HelperMethods.IsNetworkConnectionOn (ctx)) {
				try{
				if (GlobalBundle.session == null && !ServiceHandler.isLoggingIn) {
						var user = DatabaseHelper.GetCurrentUser ();
						var login = new Login {
							Email = user.Email,
							OtherTruth = user.Password,
							CallerApp = ((int)CallerApps.ObbeTec).ToString (),
							AppAccessDeviceType = (byte)Device.DeviceAccessType.Android
						};
						var tokenReceived = UserDefaultsHelper.GetDeviceToken ();
						if (tokenReceived != string.Empty) {
							login.AppAccessDeviceToken = tokenReceived;
						}
						var loginReturn = ServiceHandler.Instance.Login (login);
						if (loginReturn.Session != null) {
							GlobalBundle.session = loginReturn.Session;
							GlobalBundle.loginReturn = loginReturn;
							if (loginReturn.User != null) {
								var devices = loginReturn.User.Devices;
								DatabaseHelper.DeleteAllDevices ();
								if (devices != null && devices.Count > 0) {
									foreach (var device in devices.Select(Converter.ToDBContract)) {
										DatabaseHelper.InsertOrUpdateDevice (device);
									}
								}
							}
						}
					}
				}
				catch(Exception e)
				{
					Console.WriteLine("*****************************  week ex: " + e.ToString());
				}

				if (GlobalBundle.session != null && GlobalBundle.loginReturn != null) {
					ServiceHandler.isSyncingTwoWeedData = true;
					_syncingWeeks = twoWeeks;
					try {
						var syncDateList = new List<SyncDate> ();
						// Fourteen entries, one per day from startDate, each with that day's last
						// local sync time, are sent in a single request. Example: a span starting
						// on the 1st covers the 1st through the 14th.
						for (int i = 0; i < 14; i++) {
							DateTime day = twoWeeks.startDate.AddDays(i);
							var lastSynceDate = DatabaseHelper.GetMeasurementsLastSynceDateFromDate (day);
							SyncDate dateSyncDate = new SyncDate (day.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER), lastSynceDate);
							syncDateList.Add (dateSyncDate);
						}
						if (isNeedShowLoading) {
							SendNotification (ctx, UserDefaultsHelper.UIServiceSyncStartedNotification, String.Empty);
						}
						var startTime = DateTime.Now;
						var measurementsResult = ServiceHandler.Instance.GetMeasurementsLastSynceDateFromDate(GlobalBundle.session.SessionId, syncDateList);
						string datesSended = String.Empty;
						foreach(var syncs in syncDateList){
							datesSended = datesSended + " , " + syncs.LastSynDate;
						}

						var endTime = DateTime.Now;
						TimeSpan runTotalTime = endTime.Subtract (startTime);
						Console.WriteLine ("******************** time: " + runTotalTime.TotalSeconds + "******************** week rows: " + measurementsResult.Count);
						Console.WriteLine ("**************************************************************");
						if (measurementsResult.Count > 0) {
							SaveTwoWeekMeasurementsToLocalDB (measurementsResult);
							// A fresh TwoWeeks built from selectingDate tells whether this span is
							// the one on screen; matching start dates mean it is.
							var currentWeek = new TwoWeeks (selectingDate);
							if (currentWeek.startDate.Date == twoWeeks.startDate.Date) {
								SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, String.Empty);
							} else {
								SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, UserDefaultsHelper.UIServiceSyncEndedNotification);
							}
						} else {
							SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, UserDefaultsHelper.UIServiceSyncEndedNotification);
						}

						// Cleared before canContinueSyncTwoWeekData, because the pending span
						// re-enters SyncTwoWeekDataWithServer and would otherwise stop at the busy
						// check.
						ServiceHandler.isSyncingTwoWeedData = false;
						_syncingWeeks = null;
						canContinueSyncTwoWeekData (ctx);

						var currentWeek1 = new TwoWeeks (selectingDate);
						if (currentWeek1.startDate.Date == twoWeeks.startDate.Date) {
							SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
						} 
					} catch (Exception ex) {
						Console.WriteLine ("fail --------------------- 123");
						ServiceHandler.isSyncingTwoWeedData = false;
						_syncingWeeks = null;
						canContinueSyncTwoWeekData (ctx);
						SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, UserDefaultsHelper.UIServiceSyncEndedNotification);
						var currentWeek1 = new TwoWeeks (selectingDate);
						if (currentWeek1.startDate.Date == twoWeeks.startDate.Date) {
							SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
						} 
					}
				}
				else {
					var currentWeek = new TwoWeeks (selectingDate);
					if (currentWeek.startDate.Date == twoWeeks.startDate.Date) {
						SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
					} 
				}
			}
			else{
				var currentWeek = new TwoWeeks (selectingDate);
				if (currentWeek.startDate.Date == twoWeeks.startDate.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, String.Empty);
				} 
			}
		}

		/// <summary>
		/// Pops the pending day and syncs it within this call, without a start broadcast, and
		/// returns true if one was run. With nothing pending it resets _syncingDate to nullDate and
		/// returns false.
		/// </summary>
		public static System.Boolean canContinueSyncDay(Context ctx)
		{
			if (stackDay.Count > 0) {
				// The list holds at most one entry, so Last followed by RemoveAt empties it.
				DateTime item = stackDay.Last ();
				stackDay.RemoveAt (stackDay.Count - 1);
				SyncDayDataWithServer (ctx, item, false);
				return true;
			}
			_syncingDate = nullDate;
			return false;
		}

		/// <summary>
		/// Same as canContinueSyncDay for spans; with nothing pending it resets _syncingWeeks to
		/// null.
		/// </summary>
		public static bool canContinueSyncTwoWeekData(Context ctx)
		{
			if (stackWeek.Count > 0) {
				TwoWeeks item = stackWeek.Last ();
				stackWeek.RemoveAt (stackWeek.Count - 1);
				SyncTwoWeekDataWithServer (ctx, item, false);
				return true;
			}
			_syncingWeeks = null;
			return false;
		}

		/// <summary>
		/// Sends action as an ordered broadcast with message in the MessageLoadDataNotification
		/// extra. The null permission means receivers need none.
		/// </summary>
		public static void SendNotification(Context ctx, String action, String message) {

			intent = new Intent(action);
			intent.PutExtra(UserDefaultsHelper.MessageLoadDataNotification, message);
			ctx.SendOrderedBroadcast(intent, null);
		}

		#endregion
		
		#region OLD SYNC

		/// <summary>
		/// Full download. It pages through all of the session user's measurements between the
		/// optional dates, replaces the local rows and recomputes daily totals, then marks the sync
		/// done. Throws when offline or when there is no session.
		/// </summary>
		public static void SyncMeasurementsWithLocalDB(Context context, DateTime? startDate = null, DateTime? endDate = null)
		{
			var session = GlobalBundle.session;
			if (HelperMethods.IsNetworkConnectionOn (context) && session != null) {
				int offset = 0;

				var measurements = new List<Measurement> ();
				var measurementList = new List<Measurement> ();
				
				if(session != null)
				{
					do {
						List<int> lsUsers = new List<int> { session.UserId };
						// Null start or end dates become empty strings through Nullable ToString.
						// The offset starts at 0 and rises by one per request with a window of
						// 250. The next offset is stored after each response, and the loop ends on
						// the first empty one. Example: three non-empty responses and an empty
						// fourth use offsets 0 to 3 and leave 4 stored.
						var measurementFilter = new GalriVel.Filters.MeasurementsFilter{
							Users = lsUsers,
							StartDate = startDate.ToString(),
							EndDate = endDate.ToString(),
							WindowSize = 250,
							WindowOffset = offset++
						};
						
						measurementList = ServiceHandler.Instance.GetFilteredMeasurements(session.SessionId, measurementFilter);
						
						measurements.AddRange(measurementList);
						
						UserDefaultsHelper.SetMeasurementSyncOffset(offset.ToString());
					} while(measurementList.Count > 0);
				}
				
				// All pages are saved in one call after the loop, so an exception during the
				// download saves nothing.
				SaveMeasurementsToLocalDB(measurements);

				// Aggregate data for each day (between registration and today).
				DateTime registrationDate;
				// The registration date is tried first in the server format with invariant
				// culture, then through Converter's parser; either result is converted to local
				// time.
				if (DateTime.TryParseExact (GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out registrationDate)) {
					registrationDate = registrationDate.ToLocalTime ();
				} else {
					registrationDate = Converter.parseDateTimeFromString (GlobalBundle.localUser.RegistrationDate);
					registrationDate = registrationDate.ToLocalTime ();
				}
				DatabaseHelper.SetDailyTotalForTimeSpan (registrationDate, DateTime.Now, DBEnums.MeasurementType.Steps, DBEnums.MeasurementType.Activity, DBEnums.MeasurementType.Calories, DBEnums.MeasurementType.Sleep);

				// Status "True" and offset "0" are written only after saving and totals. An
				// exception earlier leaves the last stored offset in place.
				UserDefaultsHelper.SetMeasurementSyncStatus ("True");
				UserDefaultsHelper.SetMeasurementSyncOffset ("0");
			}else{
				throw new Exception ("No Internet connection");
			}
		}
		
		/// <summary>
		/// Snaps a time to a bucket start minute and moves it back one hour. Minutes 19-38 give
		/// :19, 39-58 give :39, and 0-18 or 59 give :59 of the same hour, with seconds dropped.
		/// Examples: 10:25 gives 9:19, 10:05 gives 9:59 and 10:59 gives 9:59.
		/// </summary>
		public static DateTime GetStartTime(DateTime currentTime)
		{
			int identifiedMinute = 59;
			if (currentTime.Minute >= 19 && currentTime.Minute < 39) {
				identifiedMinute = 19;
			}else if (currentTime.Minute >= 39 && currentTime.Minute < 59) {
				identifiedMinute = 39;
			} 
			var epochDate = new DateTime (currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, identifiedMinute, 0);
			epochDate = epochDate.Subtract(TimeSpan.FromHours(1));
			return epochDate;
		}
		
		/// <summary>
		/// Goes back epoch times 20 minutes from now and snaps the result. Example: epoch 3 at
		/// 10:25 gives 9:25, which snaps to 8:19.
		/// </summary>
		public static DateTime GetStartTime(int epoch)
		{
			var minutes = epoch * 20;
			var currentTime = DateTime.Now;
			currentTime = currentTime.Subtract(TimeSpan.FromMinutes(minutes));
			return GetStartTime (currentTime);
		}
		
		/// <summary>
		/// Same step back as the epoch form of GetStartTime, but snaps to a bucket end. Example:
		/// epoch 3 at 10:25 gives 9:25, then 9:38:59.
		/// </summary>
		public static DateTime GetEndTime(int epoch)
		{
			var minutes = epoch * 20;
			var currentTime = DateTime.Now;
			currentTime = currentTime.Subtract(TimeSpan.FromMinutes(minutes));
			return GetEndTime (currentTime);
		}
		/// <summary>
		/// Snaps to the last second of a bucket: minutes 0-18 give :18:59, 19-38 give :38:59 and
		/// 39-58 give :58:59. Minute 59 takes the :18 bucket and moves an hour forward, so 10:59
		/// gives 11:18:59 while 10:05 gives 10:18:59. No hour is subtracted here.
		/// </summary>
		public static DateTime GetEndTime(DateTime currentTime)
		{
			int identifiedMinute = 18;
			if (currentTime.Minute >= 19 && currentTime.Minute < 39) {
				identifiedMinute = 38;
			}else if (currentTime.Minute >= 39 && currentTime.Minute < 59) {
				identifiedMinute = 58;
			} 

			var epochDate = new DateTime (currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, identifiedMinute, 59);
			if (currentTime.Minute == 59) {
				epochDate = epochDate.Add(TimeSpan.FromHours(1));
			}
			return epochDate;
		}
		
		/// <summary>
		/// Counts 20-minute epochs from date to now, plus two, capped at 216, which is 72 hours'
		/// worth. Example: 65 minutes ago gives 65/20 = 3, plus 2 is 5. Seconds are ignored and
		/// integer division drops the remainder.
		/// </summary>
		public static int GetNumberOfEpochs(DateTime date)
		{
			DateTime now = DateTime.Now;
			TimeSpan diff = now - date;

			int numberOfEpochs = ((diff.Days * 1440) + (diff.Hours * 60) + (diff.Minutes)) / 20 + 2;
			numberOfEpochs = numberOfEpochs > 216 ? 216 : numberOfEpochs;
			return  numberOfEpochs;
		}
		#endregion
		
		#region Convertions and Display
		
		public static string GetPercentString(int value)
		{
			return value + "%";
		}
		
		public static string GetHydrationValueString(int value)
		{
			return value + " ml";
		}
		
		public static string GetWeightValueString(float value)
		{
			// Format "#.#" keeps at most one decimal: 72.46 shows as "72.5 kg".
			return value.ToString("#.#") + " kg";
		}
		
		public static string GetCaloriesValueString(int value)
		{
			return value + " Cal";
		}
		
		/// <summary>
		/// Splits minutes into hours and a remainder without padding: 135 gives "2h15" and 65 gives
		/// "1h5".
		/// </summary>
		public static string GetHoursValueString(int value)
		{
			int hours = value / 60;
			int minutes = value % 60;
			return hours + "h" + minutes;
		}
		
		/// <summary>
		/// Inverse of GetHoursValueString: "2h15" gives 135. A string without exactly one "h" gives
		/// 0, and non-numeric parts make int.Parse throw.
		/// </summary>
		public static int GetMinutesFromTimeString(string time)
		{
			var strValues = time.Split('h');
			if (strValues.Length == 2) {
				return int.Parse(strValues[0]) * 60 + int.Parse(strValues[1]);
			}
			
			return 0;
		}
		
		/// <summary>
		/// Uses 0.621 miles per kilometre with at most one decimal: 10 km gives "6.2 miles".
		/// </summary>
		public static string GetImperialDistance(float km)
		{
			return (0.621f * km).ToString("0.#") + " miles";
		}
		
		public static float GetImperialDistanceNumber(float km)
		{
			return (0.621f * km);
		}
		
		/// <summary>
		/// Uses 1.609 km per mile, with no unit suffix: 5 miles gives "8".
		/// </summary>
		public static string GetMetricDistance(float miles)
		{
			return (1.609f * miles).ToString("0.#");
		}
		
		public static float GetMetricDistanceNumber(float miles)
		{
			return (1.609f * miles);
		}

		/// <summary>
		/// Limits paired by unit system: 250 kg is about 551 lb, and 300 cm is about 9.8 ft.
		/// </summary>
		public static int MAX_METRIC_WEIGHT = 250;
		public static int MAX_IMPERIAL_WEIGHT = 550;

		public static int MAX_METRIC_HEIGHT = 300;
		public static int MAX_IMPERIAL_HEIGHT = 10;

		/// <summary>
		/// Converts centimetres to inches, then to feet; whole feet are printed, and the fractional
		/// foot as rounded inches. Example: 180 cm is 70.87 in, or 5.906 ft, which gives 5 ft and
		/// 10.87 in, shown as 5'11".
		/// </summary>
		public static string GetImperialHeight(float cm)
		{
			double totalFeet = cm / 2.54 / 12;
			var parts = (int)totalFeet;
			double remainder = (totalFeet - parts) * 12;
			return parts.ToString ("0") + "'" + remainder.ToString ("0") +
				"\""; 
		}

		/// <summary>
		/// Same output shape from a decimal feet value: 5.5 gives 5'6".
		/// </summary>
		public static string GetImperialHeightFormat(float Feet)
		{
			int parts = (int)Feet;
			double remainder = (Feet - parts) * 12;
			return parts.ToString ("0") + "'" + remainder.ToString ("0") +
				"\""; 
		}
		
		/// <summary>
		/// Uses 30.48 cm per foot and 2.54 cm per inch: 5 ft 11 in gives 180.3.
		/// </summary>
		public static string GetMetricHeight(float feet, float inches)
		{
			return (30.48f * feet + 2.54f * inches).ToString("#.#");
		}
		
		public static float GetMetricHeightNumber(float feet, float inches)
		{
			return (30.48f * feet + 2.54f * inches);
		}

		/// <summary>
		/// Format "#" prints nothing for values under 0.5, so the empty result is replaced by "0".
		/// Example: 0.1 kg gives "0 lbs" and 70 kg gives "154 lbs".
		/// </summary>
		public static string GetImperialWeight(float kg)
		{
			var formatted = (2.20462f * kg).ToString("#");
			if (formatted == string.Empty) {
				formatted = "0";
			}
			return formatted + " lbs";
		}

		/// <summary>
		/// Math.Round on a double uses its default round-half-to-even mode: 70 kg is 154.32 lb,
		/// which rounds to 154.
		/// </summary>
		public static int GetImperialWeightRound(float kg)
		{
			var weightDouble = (2.20462f * kg);
			return (int)Math.Round (weightDouble);
		}
		
		public static float GetImperialWeightNumber(float kg)
		{
			return (2.20462f * kg);
		}

		/// <summary>
		/// Same empty-string fallback as GetImperialWeight, with at most one decimal: 154 lbs gives
		/// "69.9 kg".
		/// </summary>
		public static string GetMetricWeight(float lbs)
		{
			var formatted = (0.453592f * lbs).ToString("#.#");
			if (formatted == string.Empty) {
				formatted = "0";
			}
			return formatted + " kg";
		}
		
		public static float GetMetricWeightNumber(float lbs)
		{
			return (0.453592f * lbs);
		}

		/// <summary>
		/// Uses 0.03381 oz per ml: 250 ml is 8.4525 oz, shown as "8.5 oz"; the empty-string
		/// fallback matches GetImperialWeight.
		/// </summary>
		public static string GetImperialHydration(float ml)
		{
			var formatted = (0.03381f * ml).ToString("#.#");
			if (formatted == string.Empty) {
				formatted = "0";
			}
			return formatted + " oz";
		}
		
		public static float GetImperialHydrationNumber(float ml)
		{
			return (0.03381f * ml);
		}
		public static float GetImperialHydrationRound(float ml)
		{
			return (float)Math.Round(0.03381f * ml);
		}
		/// <summary>
		/// digits sets how many decimal places are kept: 250 ml with 1 digit gives 8.5.
		/// </summary>
		public static float GetImperialHydrationRound(float ml, int digits)
		{
			return (float)Math.Round(0.03381f * ml, digits);
		}
		
		/// <summary>
		/// Uses 29.573 ml per ounce: 8 oz gives "236.6 ml".
		/// </summary>
		public static string GetMetricHydration(float oz)
		{
			var formatted = (29.573f * oz).ToString("#.#");
			if (formatted == string.Empty) {
				formatted = "0";
			}
			return formatted + " ml";
		}
		
		public static float GetMetricHydrationNumber(float oz)
		{
			return (29.573f * oz);
		}
		#endregion
		
		/// <summary>
		/// Turns a 24-hour hour into a zero-padded 12-hour string with AM or PM appended directly.
		/// Example: 13 and 5 give "01:05PM", and 9 without minutes gives "09AM". Only hours above
		/// 12 switch to PM.
		/// </summary>
		public static string GetDayPeriod(int hour, int minute, bool showMinutes = true)
		{
			string period = "AM";
			if (hour > 12) {
				hour = hour % 12;
				period = "PM";
			}
			var timeString = (hour < 10 ? "0" : string.Empty) + hour.ToString();
			if (showMinutes) {
				timeString = timeString + ":" + (minute < 10 ? "0" : string.Empty) + minute.ToString();
			}
			return timeString + period;
		}

		/// <summary>
		/// Multiplies steps by the per-step distance for the given height and divides by 100000.
		/// Example: 10000 steps at 70 per step gives 7.
		/// </summary>
		public static float GetTotalDistance(int steps, int height)
		{
			float stepDistance = HelperMethods.calculateStepDistance(height);
			return steps * stepDistance / 100000f;
		}
		
		//Beigin SaveGoalsOnCloud
		private static bool SaveGoalOnCloud(GoalSettings serviceGoal, DbGoal currentGoal, bool isGoalOn, bool isDaySpecific, int type)
		{
			// Syncs one goal from the cached server copy, serviceGoal, and the local values,
			// currentGoal, returning false at the first rejected call. An existing goal is updated
			// when on and deleted when off; a missing goal is registered and then given its values
			// when on. A missing goal that is off needs nothing and returns true. Day values are
			// always sent in Monday to Sunday order.
			const int WEIGHT_GOAL_ID = (int)DBEnums.GoalType.Weight;
			const int FRUIT_GOAL_ID = (int)DBEnums.GoalType.NutritionFruit;
			const int DAIRY_GOAL_ID = (int)DBEnums.GoalType.NutritionDairy;
			const int VEGETABLE_GOAL_ID = (int)DBEnums.GoalType.NutritionVegetable;
			const int GRAIN_GOAL_ID = (int)DBEnums.GoalType.NutritionGrain;
			const int PROTEIN_GOAL_ID = (int)DBEnums.GoalType.NutritionProtein;

			if (serviceGoal != null) 
			{
				if (isGoalOn) 
				{
					// Day-specific goals send all seven daily values, keyed by GoalsDefaultID, or
					// 0 when that is null.
					if (isDaySpecific) 
					{
						var weekGoals = new List<string>
						{
							currentGoal.MondayValue.ToString(),
							currentGoal.TuesdayValue.ToString(),
							currentGoal.WednesdayValue.ToString(),
							currentGoal.ThursdayValue.ToString(),
							currentGoal.FridayValue.ToString(),
							currentGoal.SaturdayValue.ToString(),
							currentGoal.SundayValue.ToString()
						};
						bool isDayGoalSavedOnCloud = ServiceHandler.Instance.UpdateGoalValuePerDay(GlobalBundle.session.SessionId, serviceGoal.GoalsDefaultID ?? 0, null, weekGoals, currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER));
						if (!isDayGoalSavedOnCloud) {
							return false;
						}
					}
					else 
					{
						bool isAllDayGoalSavedOnCloud = false;
						// All-day goals send MondayValue as the single value. Weight updates by
						// GoalID through its own call; every other type updates by GoalsDefaultID.
						if (type == WEIGHT_GOAL_ID) 
						{
							isAllDayGoalSavedOnCloud = ServiceHandler.Instance.UpdateWeightGoalValue(GlobalBundle.session.SessionId, serviceGoal.GoalID, "0", currentGoal.MondayValue.ToString(), currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER));
						} 
						else if (type == FRUIT_GOAL_ID || type == DAIRY_GOAL_ID || type == VEGETABLE_GOAL_ID || type == GRAIN_GOAL_ID || type == PROTEIN_GOAL_ID) 
						{
							isAllDayGoalSavedOnCloud = ServiceHandler.Instance.UpdateGoalValueAllDays(GlobalBundle.session.SessionId, serviceGoal.GoalsDefaultID ?? 0, "0", currentGoal.MondayValue.ToString(), currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER));
						}
						else
						{
							isAllDayGoalSavedOnCloud = ServiceHandler.Instance.UpdateGoalValueAllDays(GlobalBundle.session.SessionId, serviceGoal.GoalsDefaultID ?? 0, "0", currentGoal.MondayValue.ToString(), currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER));
						}
						if (!isAllDayGoalSavedOnCloud) 
						{
							return false;
						}
					}
				}
				else 
				{
					// The server delete must succeed first. On failure the local row and the
					// cached entry stay, and false is returned.
					bool isGoalDeleted = ServiceHandler.Instance.DeleteGoal (GlobalBundle.session.SessionId, serviceGoal.GoalID);
					if (!isGoalDeleted) 
					{
						return false;
					}
					
					// Removes the goal locally and from GlobalBundle.goalSettings, so a later save
					// no longer finds it as existing.
					DatabaseHelper.DeleteGoal (serviceGoal.GoalID);
					var currGoal = GlobalBundle.goalSettings.FirstOrDefault (i => i.GoalID == serviceGoal.GoalID);
					if(currGoal != null)
					{
						GlobalBundle.goalSettings.Remove(currGoal);
					}
				}
			} 
			else if (isGoalOn) 
			{
				// New goals start tracking now. Weight and nutrition types carry MondayValue as
				// ValueMetric; other types are registered without it and get their values through
				// the update calls below.
				var goal = new Goal 
				{
					GoalTrackingStart = DateTime.Now.ToString(),
					GoalTypeId = type,
					UserId = GlobalBundle.session.UserId,
					IsDaySpecific = isDaySpecific
				};
				if (type == WEIGHT_GOAL_ID) 
				{
					goal.ValueMetric = (decimal)currentGoal.MondayValue;
				}
				if (type == FRUIT_GOAL_ID || type == DAIRY_GOAL_ID || type == VEGETABLE_GOAL_ID || type == GRAIN_GOAL_ID || type == PROTEIN_GOAL_ID) 
				{
					goal.ValueMetric = (decimal)currentGoal.MondayValue;
				}
				var serviceGoalReturn = ServiceHandler.Instance.RegisterGoal(GlobalBundle.session.SessionId, goal);
				// The registered goal is added to the cache, so the next save finds it and takes
				// the update path.
				if (serviceGoalReturn != null) {
					GlobalBundle.goalSettings.Add (serviceGoalReturn);
				}
				
				if (isDaySpecific) 
				{
					var weekGoals = new List<string>
					{
						currentGoal.MondayValue.ToString(),
						currentGoal.TuesdayValue.ToString(),
						currentGoal.WednesdayValue.ToString(),
						currentGoal.ThursdayValue.ToString(),
						currentGoal.FridayValue.ToString(),
						currentGoal.SaturdayValue.ToString(),
						currentGoal.SundayValue.ToString()
					};
					bool isDayGoalSavedOnCloud = ServiceHandler.Instance.UpdateGoalValuePerDay(GlobalBundle.session.SessionId, serviceGoalReturn.GoalsDefaultID ?? 0, null, weekGoals, currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER));
					if (!isDayGoalSavedOnCloud) {
						return false;
					}
				}
				else 
				{
					// A new all-day weight goal needs no further call, because its value went in
					// with the registration.
					bool isAllDayGoalSavedOnCloud = false;
					if (type == WEIGHT_GOAL_ID) 
					{
						isAllDayGoalSavedOnCloud = true;
					}
					else if (type == FRUIT_GOAL_ID || type == DAIRY_GOAL_ID || type == VEGETABLE_GOAL_ID || type == GRAIN_GOAL_ID || type == PROTEIN_GOAL_ID) 
					{
						isAllDayGoalSavedOnCloud = ServiceHandler.Instance.UpdateGoalValueAllDays(GlobalBundle.session.SessionId, serviceGoalReturn.GoalsDefaultID ?? 0, "0", currentGoal.MondayValue.ToString(), currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER));
					} 
					else 
					{
						isAllDayGoalSavedOnCloud = ServiceHandler.Instance.UpdateGoalValueAllDays(GlobalBundle.session.SessionId, serviceGoalReturn.GoalsDefaultID ?? 0, "0", currentGoal.MondayValue.ToString(), currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER));
					}
					if (!isAllDayGoalSavedOnCloud) 
					{
						return false;
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// Uploads every goal type in a fixed order: steps, activity, calories, sleep, hydration,
		/// weight, then the five nutrition groups. The goal dirty flag is set before the first call
		/// and cleared only after all succeed. A false return, an exception or no network therefore
		/// leaves it set.
		/// </summary>
		public static bool SaveGoalsOnCloud(DbGoalSettings goalSettings, DbGoal stepsGoal, DbGoal hydrationGoal, DbGoal caloriesGoal, DbGoal activityGoal, DbGoal sleepGoal, DbGoal weightGoal, DbGoal grainGoal, DbGoal fruitGoal, DbGoal dairyGoal, DbGoal vegatableGoal, DbGoal proteinGoal, bool isNutritionOn, Context context)
		{
			var user = DatabaseHelper.GetCurrentUser ();
			if (HelperMethods.IsNetworkConnectionOn (context)) 
			{
				try
				{
					// Logs in only when no session exists. A login that returns no session throws,
					// and the catch below keeps the dirty flag before rethrowing.
					if (GlobalBundle.session == null)
					{
						// login
						var login = new Login(user.Email, user.Password, ((int)CallerApps.ObbeTec).ToString(), (byte)Device.DeviceAccessType.Android);
						var tokenReceived = UserDefaultsHelper.GetDeviceToken ();
						if (tokenReceived != string.Empty) {
							login.AppAccessDeviceToken = tokenReceived;
						}
						var loginReturn = ServiceHandler.Instance.Login(login);
						var session = loginReturn.Session;
						if(session != null)
						{
							GlobalBundle.session = session;
							if (loginReturn.User != null) {
								var devices = loginReturn.User.Devices;
								DatabaseHelper.DeleteAllDevices ();
								if (devices != null && devices.Count > 0) {
									foreach (var device in devices.Select(Converter.ToDBContract)) {
										DatabaseHelper.InsertOrUpdateDevice (device);
									}
								}
							}
						}
						else
						{
							throw new Exception("Cannot contact service. Login Failed");
						}
					}
					
					// The cached server goals decide which goals already exist; without them
					// nothing can be matched, so this throws.
					var serviceGoals = GlobalBundle.goalSettings;
					if(serviceGoals == null)
					{
						throw new Exception("Goal settings not available from service");
					}
					var flags = DatabaseHelper.GetDirtyFlags();
					flags.IsGoalDirty = true;
					DatabaseHelper.InsertOrUpdateDirtyFlags(flags);
					
					var isGoalSaved = true;
					int stepsGoalId = (int)DBEnums.GoalType.Steps;
					GoalSettings serviceStepsGoal = serviceGoals.Where(item => item.GoalTypeID == stepsGoalId).FirstOrDefault();
					// FirstOrDefault gives null when the server has no goal of this type, which
					// sends SaveGoalOnCloud down the register path.
					isGoalSaved = SaveGoalOnCloud(serviceStepsGoal, stepsGoal, goalSettings.IsStepsGoalOn, goalSettings.IsStepsDaySpecific, stepsGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int activityGoalId = (int)DBEnums.GoalType.Activity;
					GoalSettings serviceActivityGoal = serviceGoals.Where(item => item.GoalTypeID == activityGoalId).FirstOrDefault();
					isGoalSaved = SaveGoalOnCloud(serviceActivityGoal, activityGoal, goalSettings.IsActivityGoalOn, goalSettings.IsActivityDaySpecific, activityGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int caloriesGoalId = (int)DBEnums.GoalType.CalorieBurn;
					GoalSettings serviceCaloriesGoal = serviceGoals.Where (item => item.GoalTypeID == caloriesGoalId).FirstOrDefault();
					isGoalSaved = SaveGoalOnCloud(serviceCaloriesGoal, caloriesGoal, goalSettings.IsCaloriesGoalOn, goalSettings.IsCaloriesDaySpecific, caloriesGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int sleepGoalId = (int)DBEnums.GoalType.Sleep;
					GoalSettings serviceSleepGoal = serviceGoals.Where (item => item.GoalTypeID == sleepGoalId).FirstOrDefault();
					isGoalSaved = SaveGoalOnCloud(serviceSleepGoal, sleepGoal, goalSettings.IsSleepGoalOn, goalSettings.IsSleepDaySpecific, sleepGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int hydrationGoalId = (int)DBEnums.GoalType.Hydration;
					GoalSettings serviceHydrationGoal = serviceGoals.Where (item => item.GoalTypeID == hydrationGoalId).FirstOrDefault();
					isGoalSaved = SaveGoalOnCloud(serviceHydrationGoal, hydrationGoal, goalSettings.IsHydrationGoalOn, goalSettings.IsHydrationDaySpecific, hydrationGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int weightGoalId = (int)DBEnums.GoalType.Weight;
					GoalSettings serviceWeightGoal = serviceGoals.Where (item => item.GoalTypeID == weightGoalId).FirstOrDefault();
					// Weight is always treated as all-day, whatever the settings hold.
					isGoalSaved = SaveGoalOnCloud(serviceWeightGoal, weightGoal, goalSettings.IsWeightGoalOn, false, weightGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int grainGoalId = (int)DBEnums.GoalType.NutritionGrain;
					GoalSettings serviceGrainGoal = serviceGoals.Where (item => item.GoalTypeID == grainGoalId).FirstOrDefault();
					// All five nutrition goals share isNutritionOn and are always all-day, so they
					// are switched on or off together.
					isGoalSaved = SaveGoalOnCloud(serviceGrainGoal, grainGoal, isNutritionOn, false, grainGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int fruitGoalId = (int)DBEnums.GoalType.NutritionFruit;
					GoalSettings serviceFruitGoal = serviceGoals.Where (item => item.GoalTypeID == fruitGoalId).FirstOrDefault();
					isGoalSaved = SaveGoalOnCloud(serviceFruitGoal, fruitGoal, isNutritionOn, false, fruitGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int dairyGoalId = (int)DBEnums.GoalType.NutritionDairy;
					GoalSettings serviceDairyGoal = serviceGoals.Where (item => item.GoalTypeID == dairyGoalId).FirstOrDefault();
					isGoalSaved = SaveGoalOnCloud(serviceDairyGoal, dairyGoal, isNutritionOn, false, dairyGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int veggyGoalId = (int)DBEnums.GoalType.NutritionVegetable;
					GoalSettings serviceVeggieGoal = serviceGoals.Where (item => item.GoalTypeID == veggyGoalId).FirstOrDefault();
					isGoalSaved = SaveGoalOnCloud(serviceVeggieGoal, vegatableGoal, isNutritionOn, false, veggyGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					int proteinGoalId = (int)DBEnums.GoalType.NutritionProtein;
					GoalSettings serviceProteinGoal = serviceGoals.Where (item => item.GoalTypeID == proteinGoalId).FirstOrDefault();
					isGoalSaved = SaveGoalOnCloud(serviceProteinGoal, proteinGoal, isNutritionOn, false, proteinGoalId);
					if (!isGoalSaved) {
						return false;
					}
					
					flags.IsGoalDirty = false;
					DatabaseHelper.InsertOrUpdateDirtyFlags(flags);
					return isGoalSaved;
				}
				catch(Exception e)
				{
					// Errors keep the goal marked dirty and are passed on to the caller.
					var flags = DatabaseHelper.GetDirtyFlags();
					flags.IsGoalDirty = true;
					DatabaseHelper.InsertOrUpdateDirtyFlags(flags);
					throw;
				}
			}
			// Offline: nothing is sent, the goal stays dirty and false is returned.
			var flags1 = DatabaseHelper.GetDirtyFlags();
			flags1.IsGoalDirty = true;
			DatabaseHelper.InsertOrUpdateDirtyFlags(flags1);
			return false;
		}

		/// <summary>
		/// Rebuilds the local goals from the server list. Each switch starts off and is turned on
		/// only for a goal type that arrives with at least one value. A type missing from the list,
		/// or sent with no values, therefore ends up off.
		/// </summary>
		public static void SaveGoals(List<GoalSettings> goalSettingsContract)
		{
			DbGoalSettings dgSettings = new DbGoalSettings {
				IsActivityGoalOn = false, 
				IsHydrationGoalOn = false, 
				IsStepsGoalOn = false,
				IsSleepGoalOn = false,
				IsWeightGoalOn = false,
				IsCaloriesGoalOn = false
			};
			// Set true by any nutrition goal below; it stays false if none arrives.
			GlobalBundle.IsNutritionGoalsSet = false;
			foreach (var goalSetting in goalSettingsContract)
			{
				// Goals with an empty value list are skipped entirely.
				if (goalSetting.ValMetric.Count > 0) {
					switch (goalSetting.GoalTypeID) 
					{
	                    // Day-specific goals read indices 1 to 6 for Tuesday to Sunday, so they
	                    // need seven values; index 0 goes to the DbGoal constructor.
	                    case (byte)DBEnums.GoalType.Activity:
							decimal activityGoalValue = goalSetting.ValMetric [0];
							DbGoal activityGoal = new DbGoal((float)activityGoalValue);
							if (goalSetting.IsDaySpecific) {
								activityGoal.TuesdayValue = (float)goalSetting.ValMetric [1];
								activityGoal.WednesdayValue = (float)goalSetting.ValMetric [2];
								activityGoal.ThursdayValue = (float)goalSetting.ValMetric[3];
								activityGoal.FridayValue = (float)goalSetting.ValMetric [4];
								activityGoal.SaturdayValue = (float)goalSetting.ValMetric [5];
								activityGoal.SundayValue = (float)goalSetting.ValMetric [6];
								dgSettings.IsActivityDaySpecific = true;
							}

							dgSettings.IsActivityGoalOn = true;
							activityGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							activityGoal.GoalTypeId = (int)DBEnums.GoalType.Activity;
	                        DatabaseHelper.InsertOrUpdateGoal(activityGoal);
	                        break;
	                    case (byte)DBEnums.GoalType.CalorieBurn:
							decimal caloriesGoalValue = goalSetting.ValMetric[0];
							DbGoal caloriesGoal = new DbGoal((float)caloriesGoalValue);
							if (goalSetting.IsDaySpecific) {
								caloriesGoal.TuesdayValue = (float)goalSetting.ValMetric[1];
								caloriesGoal.WednesdayValue = (float)goalSetting.ValMetric[2];
								caloriesGoal.ThursdayValue = (float)goalSetting.ValMetric[3];
								caloriesGoal.FridayValue = (float)goalSetting.ValMetric[4];
								caloriesGoal.SaturdayValue = (float)goalSetting.ValMetric [5];
								caloriesGoal.SundayValue = (float)goalSetting.ValMetric [6];
								dgSettings.IsCaloriesDaySpecific = true;
							}
							dgSettings.IsCaloriesGoalOn = true;
							caloriesGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							caloriesGoal.GoalTypeId = (int)DBEnums.GoalType.CalorieBurn;
							DatabaseHelper.InsertOrUpdateGoal (caloriesGoal);
	                        break;
	                    case (byte)DBEnums.GoalType.Hydration:
							decimal hydrationGoalValue = goalSetting.ValMetric[0];
							DbGoal hydrationGoal = new DbGoal((float)hydrationGoalValue);
							if (goalSetting.IsDaySpecific) {
								hydrationGoal.TuesdayValue = (float)goalSetting.ValMetric[1];
								hydrationGoal.WednesdayValue = (float)goalSetting.ValMetric [2];
								hydrationGoal.ThursdayValue = (float)goalSetting.ValMetric[3];
								hydrationGoal.FridayValue = (float)goalSetting.ValMetric [4];
								hydrationGoal.SaturdayValue = (float)goalSetting.ValMetric [5];
								hydrationGoal.SundayValue = (float)goalSetting.ValMetric [6];
								dgSettings.IsHydrationDaySpecific = true;
							}
							dgSettings.IsHydrationGoalOn = true;
							hydrationGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							hydrationGoal.GoalTypeId = (int)DBEnums.GoalType.Hydration;
	                        DatabaseHelper.InsertOrUpdateGoal (hydrationGoal);
	                        break;
	                    case (byte)DBEnums.GoalType.Sleep:
							decimal sleepGoalValue = goalSetting.ValMetric[0];
							DbGoal sleepGoal = new DbGoal((float)sleepGoalValue);
							if (goalSetting.IsDaySpecific) {
								sleepGoal.TuesdayValue = (float)goalSetting.ValMetric[1];
								sleepGoal.WednesdayValue = (float)goalSetting.ValMetric [2];
								sleepGoal.ThursdayValue = (float)goalSetting.ValMetric [3];
								sleepGoal.FridayValue = (float)goalSetting.ValMetric [4];
								sleepGoal.SaturdayValue = (float)goalSetting.ValMetric [5];
								sleepGoal.SundayValue = (float)goalSetting.ValMetric [6];
								dgSettings.IsSleepDaySpecific = true;
							}
							dgSettings.IsSleepGoalOn = true;
							sleepGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							sleepGoal.GoalTypeId = (int)DBEnums.GoalType.Sleep;
	                        DatabaseHelper.InsertOrUpdateGoal(sleepGoal);
	                        break;
	                    // Weight is never day-specific here: its single value goes to the
	                    // constructor and is copied into Tuesday to Sunday.
	                    case (byte)DBEnums.GoalType.Weight:
							decimal weightGoalValue = goalSetting.ValMetric[0];
							DbGoal weightGoal = new DbGoal ((float)weightGoalValue);
							weightGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							weightGoal.GoalTypeId = (int)DBEnums.GoalType.Weight;
							weightGoal.TuesdayValue = (float)goalSetting.ValMetric [0];
							weightGoal.WednesdayValue = (float)goalSetting.ValMetric [0];
							weightGoal.ThursdayValue = (float)goalSetting.ValMetric [0];
							weightGoal.FridayValue = (float)goalSetting.ValMetric [0];
							weightGoal.SaturdayValue = (float)goalSetting.ValMetric [0];
							weightGoal.SundayValue = (float)goalSetting.ValMetric [0];
							dgSettings.IsWeightGoalOn = true;
							DatabaseHelper.InsertOrUpdateGoal(weightGoal);
	                        break;
	                    case (byte)DBEnums.GoalType.Steps:
							decimal stepsgGoalValue = goalSetting.ValMetric[0];
							DbGoal stepsGoal = new DbGoal((float)stepsgGoalValue);
							if (goalSetting.IsDaySpecific) {
								stepsGoal.TuesdayValue = (float)goalSetting.ValMetric[1];
								stepsGoal.WednesdayValue = (float)goalSetting.ValMetric[2];
								stepsGoal.ThursdayValue = (float)goalSetting.ValMetric[3];
								stepsGoal.FridayValue = (float)goalSetting.ValMetric [4];
								stepsGoal.SaturdayValue = (float)goalSetting.ValMetric [5];
								stepsGoal.SundayValue = (float)goalSetting.ValMetric [6];
								dgSettings.IsStepsDaySpecific = true;
							}
							dgSettings.IsStepsGoalOn = true;
							stepsGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							stepsGoal.GoalTypeId = (int)DBEnums.GoalType.Steps;
							DatabaseHelper.InsertOrUpdateGoal (stepsGoal);
	                        break;
	                    // Nutrition goals take only the first value and set the shared
	                    // IsNutritionGoalsSet flag instead of a per-type switch.
	                    case (byte)DBEnums.GoalType.NutritionGrain:
							decimal grainGoalValue = goalSetting.ValMetric[0];
							DbGoal grainGoal = new DbGoal((float)grainGoalValue);
							GlobalBundle.IsNutritionGoalsSet = true;
							grainGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							grainGoal.GoalTypeId = (int)DBEnums.GoalType.NutritionGrain;
							DatabaseHelper.InsertOrUpdateGoal (grainGoal);
	                        break;
	                    case (byte)DBEnums.GoalType.NutritionVegetable:
							decimal vegatableGoalValue = goalSetting.ValMetric[0];
							DbGoal vegatableGoal = new DbGoal((float)vegatableGoalValue);
							GlobalBundle.IsNutritionGoalsSet = true;
							vegatableGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							vegatableGoal.GoalTypeId = (int)DBEnums.GoalType.NutritionVegetable;
							DatabaseHelper.InsertOrUpdateGoal (vegatableGoal);
	                        break;
	                    case (byte)DBEnums.GoalType.NutritionFruit:
							decimal fruitGoalValue = goalSetting.ValMetric [0];
							DbGoal fruitGoal = new DbGoal ((float)fruitGoalValue);
							GlobalBundle.IsNutritionGoalsSet = true;
							fruitGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							fruitGoal.GoalTypeId = (int)DBEnums.GoalType.NutritionFruit;
							DatabaseHelper.InsertOrUpdateGoal (fruitGoal);
	                        break;
	                    case (byte)DBEnums.GoalType.NutritionDairy:
							decimal dairyGoalValue = goalSetting.ValMetric [0];
							DbGoal dairyGoal = new DbGoal ((float)dairyGoalValue);
							GlobalBundle.IsNutritionGoalsSet = true;
							dairyGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							dairyGoal.GoalTypeId = (int)DBEnums.GoalType.NutritionDairy;
							DatabaseHelper.InsertOrUpdateGoal(dairyGoal);
	                        break;
	                    case (byte)DBEnums.GoalType.NutritionProtein:
							decimal proteinGoalValue = goalSetting.ValMetric [0];
							DbGoal proteinGoal = new DbGoal ((float)proteinGoalValue);
							GlobalBundle.IsNutritionGoalsSet = true;
							proteinGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goalSetting.GoalTrackingStart);
							proteinGoal.GoalTypeId = (int)DBEnums.GoalType.NutritionProtein;
							DatabaseHelper.InsertOrUpdateGoal (proteinGoal);
	                        break;
					}
				}
            }
            // Written even when the list is empty, which turns every switch off.
            DatabaseHelper.InsertOrUpdateGoalSettings (dgSettings);	
		}
		
		/// <summary>
		/// Builds a sleep row with the same movement bands as InsertSleepMovements but does not
		/// store it; counts outside 0 to 254 give null. Unlike the insert, it also sets the device
		/// id.
		/// </summary>
		public static DbMeasurement CreateSleepMovements(int sleepMovement, DateTime start, DateTime end, int userId = 0, string identifier = null, int? deviceId = null)
		{
			if (sleepMovement >= 0 && sleepMovement < 255) { 
				int sleepSubTypeId = (int)DBEnums.MeasureSubtype.Light;
				if (sleepMovement < 10)
				{
					sleepSubTypeId = (int)DBEnums.MeasureSubtype.Deep;
				}
				else if (sleepMovement >= 10 && sleepMovement < 50)
				{
					sleepSubTypeId = (int)DBEnums.MeasureSubtype.Medium;
				}
				return new DbMeasurement
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Sleep,
					MeasurementSubtypeId = (short)sleepSubTypeId,
					SynchronizationTime = DateTime.Now,
					Value = sleepMovement,
					MeasurementUnit = (short)MeasureUnit.Number,
					MeasurementStart = start,
					MeasurementEnd = end,
					DeviceCode = identifier,
					DeviceId = deviceId,	
				};
			}
			return null;
		}

		/// <summary>
		/// Returns null for zero steps, while InsertSteps writes a zero row.
		/// </summary>
		public static DbMeasurement CreateMeasurementSteps(int steps, DateTime start, DateTime end, int userId = 0, string identifier = null, int? deviceId = null)
		{
			if (steps != 0) 
			{
				return new DbMeasurement {
					MeasurementTypeId = (int)DBEnums.MeasurementType.Steps,
					SynchronizationTime = DateTime.Now,
					Value = steps,
					MeasurementUnit = (short)MeasureUnit.Step,
					MeasurementStart = start,
					MeasurementEnd = end,
					DeviceCode = identifier,
					DeviceId = deviceId
				};
			}
			return null;
		}

		/// <summary>
		/// Null for zero calories; sets DeviceId but no DeviceCode.
		/// </summary>
		public static DbMeasurement CreateCalories(int calories, DateTime start, DateTime end, int userId = 0, string identifier = null, int? deviceId = null)
		{
			if (calories != 0) 
			{
				return new DbMeasurement
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Calories,
					SynchronizationTime = DateTime.Now,
					MeasurementUnit = (short)MeasureUnit.Number,
					Value = calories,
					MeasurementStart = start,
					MeasurementEnd = end,
					DeviceId = deviceId
				};
			}
			return null;
		}

		/// <summary>
		/// Null for a zero weight; the subtype must be given here.
		/// </summary>
		public static DbMeasurement CreateWeightMeasurement(float weight, DateTime start, DateTime end,  DBEnums.MeasureSubtype subtype, string identifier = null, int? deviceId = null)
		{
			if (weight != 0) 
			{
				return new DbMeasurement
				{
					MeasurementTypeId = (int)DBEnums.MeasurementType.Weight,
					SynchronizationTime = DateTime.Now,
					MeasurementUnit = (short)MeasureUnit.Step,
					Value = (decimal)weight,
					MeasurementStart = start,
					MeasurementEnd = end,
					MeasurementSubtypeId = (short)subtype,
					DeviceId = deviceId
				};
			}
			return null;
		}

		/// <summary>
		/// Always returns a row, zero fat included, while InsertFat skips zero.
		/// </summary>
		public static DbMeasurement CreateFatMeasurement(float fat, DateTime start, DateTime end, string identifier = null, int? deviceId = null)
		{
			return new DbMeasurement 
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Fat,
				SynchronizationTime = DateTime.Now,
				Value = (decimal)fat,
				MeasurementStart = start,
				MeasurementEnd = end,
				DeviceId = deviceId
			};
		}

		/// <summary>
		/// Collects local rows since the last sync as service contracts. With no stored sync date
		/// the window starts today at midnight, and a date later than now falls back to three days
		/// before today's midnight. Otherwise Converter.parseDateTimeForSync reads the stored date.
		/// GetStartTime then pulls the start earlier by up to about 80 minutes; midnight becomes
		/// 23:59 the day before.
		/// </summary>
		public static List<Measurement> GetAllMeasurementToSync()
		{
			string lastSyncDate = UserDefaultsHelper.GetServiceSyncDate();
			var syncFrom = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,0,0,0);
			if (!String.IsNullOrEmpty (lastSyncDate)) {
				// DateTime.Parse uses the current culture and throws on text it cannot read.
				var sync = DateTime.Parse (lastSyncDate);
				if (sync > DateTime.Now) {
					syncFrom = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,0,0,0).AddDays(-3);
				} else {
					syncFrom = Converter.parseDateTimeForSync (lastSyncDate);
				}
			}
			var start = MeasurementsHelper.GetStartTime(syncFrom);
			var storedMeasurements = DatabaseHelper.GetMeasurementsFromStartDate(start);
			var measurements = new List<Measurement>();
			foreach (var measurement in storedMeasurements) 
			{
				var m = Converter.ToServiceContract(measurement);
				// Rows with type 0 are left out; the conversion above runs before this check.
				if (measurement.MeasurementTypeId == 0) {
					continue;
				}
				m.UserId = GlobalBundle.session.UserId;
				// DeviceId comes from the local user's device with the same DeviceCode; with no
				// match the converted value is kept.
				var localDevice = GlobalBundle.localUser.Devices.FirstOrDefault (item => item.DeviceCode == measurement.DeviceCode);
				if (localDevice != null) 
				{
					m.DeviceId = localDevice.DeviceId;
				}
				var subtypeId = m.MeasurementSubtypeId;
				// A NotEstablished subtype is sent as null.
				if (subtypeId == (int)DBEnums.MeasureSubtype.NotEstablished) 
				{
					m.MeasurementSubtypeId = null;
				}
				measurements.Add(m);
			}
			return measurements;
		}

		/// <summary>
		/// Uses the same window and contract mapping as GetAllMeasurementToSync, but first merges
		/// newMeasurements into the stored rows.
		/// </summary>
		public static List<Measurement> GetMeasurementsFromLaseSyncDate(List<DbMeasurement> newMeasurements) 
		{
			string lastSyncDate = UserDefaultsHelper.GetServiceSyncDate();
			var syncFrom = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,0,0,0);
			if (!String.IsNullOrEmpty (lastSyncDate)) {
				var sync = DateTime.Parse (lastSyncDate);
				if (sync > DateTime.Now) {
					syncFrom = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,0,0,0).AddDays(-3);
				} else {
					syncFrom = Converter.parseDateTimeForSync (lastSyncDate);
				}
			}
			var start = MeasurementsHelper.GetStartTime(syncFrom);
			var storedMeasurements = DatabaseHelper.GetMeasurementsFromStartDate(start);
			var measurements = new List<Measurement>();
			var allMeasurements = new List<DbMeasurement>();
			// A new row matches a stored one when start, end and type are all equal. The first
			// match takes the new value and sync time, and an unmatched row is appended. length is
			// taken before the loop, so appended rows are never matched by later ones, and two
			// equal new rows both end up in the list. Example: stored steps for 10:00-10:20 = 50
			// and a new 10:00-10:20 = 80 give one row of 80.
			if(newMeasurements.Count > 0 && storedMeasurements.Count > 0)
			{
				int length = storedMeasurements.Count;
				foreach(var newMeasurement in newMeasurements)
				{
					bool isMatched = false;
					for(int i = 0;i < length; i ++)
					{
						var oldMeasurement = storedMeasurements[i];
						if(oldMeasurement.MeasurementStart == newMeasurement.MeasurementStart && oldMeasurement.MeasurementEnd == newMeasurement.MeasurementEnd && oldMeasurement.MeasurementTypeId == newMeasurement.MeasurementTypeId)
						{
							isMatched = true;
							// The stored row object is changed in place; nothing is written to the
							// database here.
							oldMeasurement.Value = newMeasurement.Value;
							oldMeasurement.SynchronizationTime = newMeasurement.SynchronizationTime;
							break;
						}
					}
					if(!isMatched)
					{
						storedMeasurements.Add(newMeasurement);
					}
				}
				allMeasurements = storedMeasurements;
			}
			else if(newMeasurements.Count > 0)
			{
				// With no stored rows the new list is used as it is; with no new rows only the
				// stored rows are sent.
				allMeasurements = newMeasurements;
			}
			else {
				allMeasurements = storedMeasurements;
			}
			foreach (var measurement in allMeasurements) 
			{
				var m = Converter.ToServiceContract(measurement);
				if (measurement.MeasurementTypeId == 0) {
					continue;
				}
				m.UserId = GlobalBundle.session.UserId;
				var localDevice = GlobalBundle.localUser.Devices.FirstOrDefault (item => item.DeviceCode == measurement.DeviceCode);
				if (localDevice != null) 
				{
					m.DeviceId = localDevice.DeviceId;
				}
				var subtypeId = m.MeasurementSubtypeId;
				if (subtypeId == (int)DBEnums.MeasureSubtype.NotEstablished) 
				{
					m.MeasurementSubtypeId = null;
				}
				measurements.Add(m);
			}
			return measurements;
		}
	}
}
