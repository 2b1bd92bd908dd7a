/*
 * Static data-access layer for the app's single SQLite file, built on sqlite-net: devices,
 * profile, goals, life-tracker settings, friends, teams, notifications and, above all,
 * measurements. Nearly every method opens its own connection on connectionString, reads rows,
 * filters them in memory, closes the connection, and on failure swallows the exception and returns
 * a default. The notification-message group instead shares the lazily opened DbConnection.
 * Measurement writes feed SetDailyTotal, which reruns GetDailyProgress and GetGoalValuesForDate to
 * refresh one DBDailyTotal row per type and day; those rows drive the personal average, best and
 * track-rate queries. CreateDatabase must have run first, since only DbNotificationMessage is
 * created on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Util;
using SQLite;
using ObbeTec;
using Newtonsoft.Json;
using System.IO;

namespace DalveTia
{
	/// <summary>
	/// All members are static. The values that change while the app runs are dbconn and the public
	/// enable_daily_specific_goal switch. Everything else is read from the database file or from
	/// GlobalBundle on each call, so nothing is cached here between calls.
	/// </summary>
	public static class DatabaseHelper
	{
		/// <summary>
		/// The same file name is written out again as a literal in DeleteDatabaseIfItAlreadyExists.
		/// GetCurrentUser, GetFriends, GetTeams and GetNotifications rebuild the path from this
		/// field for their file-exists checks, so the name and the connection string must stay in
		/// step.
		/// </summary>
		private static string dbName = "pivotal.db";
		/// <summary>
		/// Resolved once, when the class is first used. Every path built in this class joins this
		/// folder directly with dbName.
		/// </summary>
		private static string documents = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
		// Dates are stored as text, as the queries that match days with strftime need.
		private static SQLiteConnectionString connectionString = new SQLiteConnectionString(Path.Combine(documents, dbName), false);

		/// <summary>
		/// One lazily created shared connection, opened with full mutex and serialized mode so
		/// threads can share it. Only the notification-message methods use it; every other method
		/// opens its own short-lived connection.
		/// </summary>
		static SQLiteConnection dbconn = null;
		/// <summary>
		/// Callers share this one instance until null is assigned. The next read after that opens a
		/// new connection and repeats the configuration step. Nothing else here closes it, so it
		/// stays open for the life of the process.
		/// </summary>
		public static SQLiteConnection DbConnection 
		{
			get
			{
				// Creation happens on first read and not in a static constructor, so a process
				// that never touches notification messages never opens this connection.
				if(dbconn == null)
				{
					// Config must run before any connection is opened in the process, or SQLite
					// ignores it. The connection class's static constructor loads SQLite first.
					System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SQLiteConnection).TypeHandle); SQLitePCL.raw.sqlite3_config(SQLitePCL.raw.SQLITE_CONFIG_SERIALIZED);
					// Dates are stored as ticks here. Connections opened elsewhere store them as
					// text, so date columns are read and written with different encodings.
					dbconn = new SQLiteConnection(connectionString.DatabasePath, SQLiteOpenFlags.ReadWrite| SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks: true);
				}
				return dbconn;
			}
			// The setter only accepts null, which closes and drops the shared connection. Any
			// other value is ignored.
			set
			{
				if(value == null)
				{
					// Assigning null when nothing is open does nothing.
					if(dbconn != null)
					{
						dbconn.Close();
						dbconn = null;
					}
				}
			}
		}

		/// <summary>
		/// Creates every table except DbNotificationMessage, which is created on demand by
		/// CreateTableNotificationMessageIfNotExists.
		/// </summary>
		public static void CreateDatabase()
		{
			// The using block disposes the connection when the block ends. CreateTable creates a
			// table only when it is missing and adds any columns the mapped class has gained, so
			// running this again on an existing file keeps the stored rows.
			using (var db = new SQLiteConnection(connectionString))
			{
				db.CreateTable<DBUser>();
				db.CreateTable<DbDevice>();
				db.CreateTable<DbGoal>();
				db.CreateTable<DbGoalType>();
				db.CreateTable<DbPopulation>();
				db.CreateTable<DbMeasurement>();
				db.CreateTable<DbGoalSettings>();
				db.CreateTable<DbLifeTracker>();
				db.CreateTable<DbLifeTrackerSettings>();
				db.CreateTable<DBDailyTotal>();
				db.CreateTable<DBDirtyFlags>();
				db.CreateTable<DbFriend>();
				db.CreateTable<DbNotification>();
				db.CreateTable<DbMiniGroup>();
				db.CreateTable<DbDeviceCodeAddress>();
				db.CreateTable<DbStepEntry>();
			}
		}

		/// <summary>
		/// Removes only the file, using a path rebuilt from local copies of the same folder and
		/// name. A shared DbConnection that is already open is left as it is. Later opens on
		/// connectionString create a new empty file, with none of the tables until CreateDatabase
		/// runs again.
		/// </summary>
		public static void DeleteDatabaseIfItAlreadyExists()
		{
			var dbName = "pivotal.db";
			var documents = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
			var dbPath = System.IO.Path.Combine (documents, dbName);

			if (File.Exists(dbPath))
			{
				File.Delete (dbPath);
			}
		}

		#region User CRUD methods
		/// <summary>
		/// The table holds a single profile, so the first row is overwritten field by field. That
		/// keeps the row's key.
		/// </summary>
		public static void InsertOrUpdateUser(DBUser newUser)
		{
			// Every failure, including a missing DbUser table when CreateDatabase has not run, is
			// caught and dropped, so the caller cannot tell whether the profile was saved.
			try
			{
				var db = new SQLiteConnection(connectionString);
				// SQLite table names ignore case, so DbUser here and DBUser in other queries name
				// the same table. All rows are read, but only the first one is ever used.
				var availableUsers = db.Query<DBUser>("SELECT * FROM DbUser");

				// An empty table takes newUser as it is, including whatever key value it carries.
				if (availableUsers.Count == 0)
				{
					db.Insert(newUser, typeof(DBUser));
				}
				else
				{
					// Sixteen fields are copied below. A column that is not listed keeps its
					// stored value, so a new DBUser field must also be added here to be saved on
					// update.
					var loggedUser = availableUsers[0];
					loggedUser.Email = newUser.Email;
					loggedUser.Password = newUser.Password;
					loggedUser.FirstName = newUser.FirstName;
					loggedUser.LastName = newUser.LastName;
					loggedUser.BirthDate = newUser.BirthDate;
					loggedUser.RegistrationDate = newUser.RegistrationDate;
					loggedUser.Age = newUser.Age;
					loggedUser.Gender = newUser.Gender;
					loggedUser.Height = newUser.Height;
					loggedUser.Weight = newUser.Weight;
					loggedUser.About = newUser.About;
					loggedUser.City = newUser.City;
					loggedUser.State = newUser.State;
					loggedUser.ProfileName = newUser.ProfileName;
					loggedUser.MeasurementUnit = newUser.MeasurementUnit;
					loggedUser.IsPublic = newUser.IsPublic;
					db.Update(loggedUser, typeof(DBUser));
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
		}
		#endregion
		#region DbDevice CRUD methods

		/// <summary>
		/// Keeps just one paired device: an unknown device code wipes both the device and address
		/// tables and then inserts the new device. A known code only refreshes IsActive and the
		/// stored address.
		/// </summary>
		public static void InsertOrUpdateDevice(DbDevice device, string address)
		{
			try
			{
				var db = new SQLiteConnection (connectionString);
				var availableDevices = db.Query<DbDevice> ("SELECT * FROM DbDevice");
				// Devices are matched on DeviceCode and not on DeviceId, so the id on the incoming
				// device plays no part in the match.
				var deviceExists = availableDevices.FirstOrDefault (item => item.DeviceCode == device.DeviceCode);

				if (deviceExists == null)
				{
					// Clearing before the insert leaves exactly one device row when the insert
					// succeeds. Example: stored codes A and B with incoming code C leave a table
					// that holds only C.
					db.DeleteAll<DbDevice> ();
					db.Insert (device, typeof(DbDevice));
				}
				else
				{
					// Only IsActive is refreshed; every other field of the stored device keeps its
					// stored value.
					deviceExists.IsActive = device.IsActive;

					db.Update (deviceExists, typeof(DbDevice));
				}

				// The address table is handled apart from the device branch above. It is keyed on
				// the same DeviceCode and follows its own insert-or-update rule.
				var availableDevicesMacAddresses = db.Query<DbDeviceCodeAddress> ("SELECT * FROM DbDeviceCodeAddress");
				var deviceCodeAddress = availableDevicesMacAddresses.FirstOrDefault (item => item.DeviceCode == device.DeviceCode);
				if (deviceCodeAddress != null) {					
					deviceCodeAddress.DeviceMacAdress = address;
					db.Update (deviceCodeAddress, typeof(DbDeviceCodeAddress));
				} else {
					// An unknown code wipes every stored address first, so after this step the
					// table holds one row, for this code. A known device whose address row is
					// missing also takes this path and loses any other stored addresses.
					db.DeleteAll<DbDeviceCodeAddress> ();
					db.Insert (new DbDeviceCodeAddress () {
						DeviceCode = device.DeviceCode,
						DeviceMacAdress = address,
					}, typeof(DbDeviceCodeAddress));
				}


				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static string GetDeviceMacAddress()
		{
			// Returns string.Empty when there is no address row or when the read fails. With
			// several rows, the first in query order wins; that can happen after
			// RegisterDeviceAddress has added more rows.
			string Address = string.Empty;
			try
			{
				var db = new SQLiteConnection (connectionString);
				var availableDeviceCodeAddress = db.Query<DbDeviceCodeAddress> ("SELECT * FROM DbDeviceCodeAddress");
				var deviceCodeAddress = availableDeviceCodeAddress.FirstOrDefault ();
				if (deviceCodeAddress != null) {					
					Address = deviceCodeAddress.DeviceMacAdress;
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return Address;
		}

		/// <summary>
		/// Reads the device code from the address table, not from DbDevice. It uses the same
		/// first-row and empty-string rules as GetDeviceMacAddress.
		/// </summary>
		public static string GetSysId()
		{
			string sysId = string.Empty;
			try
			{
				var db = new SQLiteConnection (connectionString);
				var availableDeviceCodeAddress = db.Query<DbDeviceCodeAddress> ("SELECT * FROM DbDeviceCodeAddress");
				var deviceCodeAddress = availableDeviceCodeAddress.FirstOrDefault ();
				if (deviceCodeAddress != null) {					
					sysId = deviceCodeAddress.DeviceCode;
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return sysId;
		}

		/// <summary>
		/// Unlike the overload that takes an address, this one adds another device next to the
		/// existing ones.
		/// </summary>
		public static void InsertOrUpdateDevice(DbDevice device)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableDevices = db.Query<DbDevice>("SELECT * FROM DbDevice");
				// Matched on DeviceCode, as in the other overload. An unknown code is appended, so
				// several devices can build up in the table, and no address row is written here.
				var deviceExists = availableDevices.Where(item => item.DeviceCode == device.DeviceCode).FirstOrDefault();

				if (deviceExists == null)
				{
					db.Insert(device, typeof(DbDevice));
				}
				else
				{
					deviceExists.IsActive = device.IsActive;

					db.Update(deviceExists, typeof(DbDevice));
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void DeleteDevice(int? deviceId)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableDevices = db.Query<DbDevice>("SELECT * FROM DbDevice");  
				// A null deviceId never matches, so nothing is deleted.
				var deviceExists = availableDevices.FirstOrDefault(item => item.DeviceId == deviceId.GetValueOrDefault() && deviceId.HasValue);

				if (deviceExists != null)
				{
					// Delete<T> takes a primary-key value, and the nullable deviceId is passed as
					// given. The address row for the same DeviceCode is then found and removed by
					// its own Id.
					var result = db.Delete<DbDevice>(deviceId);
					var availableDevicesMacAddresses = db.Query<DbDeviceCodeAddress> ("SELECT * FROM DbDeviceCodeAddress");
					var deviceCodeAddress = availableDevicesMacAddresses.FirstOrDefault (item => item.DeviceCode == deviceExists.DeviceCode);
					if (deviceCodeAddress != null) {
						var resultCodeAdress = db.Delete<DbDeviceCodeAddress>(deviceCodeAddress.Id);
					}
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void DeleteDevice(DbDevice device)
		{
			try
			{
				var db = new SQLiteConnection (connectionString);
				var availableDevices = db.Query<DbDevice> ("SELECT * FROM DbDevice");
				// This overload finds the stored row by DeviceCode and then deletes it through
				// that row's DeviceId, so the DeviceId on the argument is not consulted.
				var deviceExists = availableDevices.FirstOrDefault (item => item.DeviceCode == device.DeviceCode);

				if (deviceExists != null)
				{
					var result = db.Delete<DbDevice>(deviceExists.DeviceId);
					var availableDevicesMacAddresses = db.Query<DbDeviceCodeAddress> ("SELECT * FROM DbDeviceCodeAddress");
					var deviceCodeAddress = availableDevicesMacAddresses.FirstOrDefault (item => item.DeviceCode == deviceExists.DeviceCode);
					if (deviceCodeAddress != null) {
						var resultCodeAdress = db.Delete<DbDeviceCodeAddress>(deviceCodeAddress.Id);
					}
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void DeleteAllDeviceCodeAddress()
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// DeleteAll returns the number of rows removed; the count is discarded.
				var resultAllRemoved = db.DeleteAll<DbDeviceCodeAddress>();
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void DeleteAllDevices()
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var resultAllRemoved = db.DeleteAll<DbDevice>();
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// A sync counts as first when the number of devices and the number of registered addresses
		/// differ. A read failure also counts as first sync.
		/// </summary>
		public static bool IsFirstSync()
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableDevices = db.Query<DbDevice>("SELECT * FROM DbDevice");
				var availableDevicesCodes = db.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress");  

				// A null list counts as 0. Example: 2 devices and 1 address row give true. Counts
				// of 0 and 0, or 1 and 1, give false even when the address row belongs to a
				// different device code.
				if ((availableDevices?.Count).GetValueOrDefault() == (availableDevicesCodes?.Count).GetValueOrDefault())
				{
					db.Close();
					return false;
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
			// Reached both when the counts differ and when the read throws, so a missing table
			// also reports a first sync.
			return true;
		}

		public static void RegisterDeviceAddress(string deviceCode, string deviceAddress)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);

				// Inserts without looking for an existing row, so calling this twice for the same
				// code leaves two rows. That raises the address count that IsFirstSync compares
				// against the device count.
				db.Insert (new DbDeviceCodeAddress () {
					DeviceCode = deviceCode,
					DeviceMacAdress = deviceAddress,
				}, typeof(DbDeviceCodeAddress));

				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static bool DeviceExists(string deviceAddress)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableDeviceCodeAddress = db.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress");

				// Equals is an ordinal, case-sensitive string comparison, so the address must
				// match exactly. A null stored address that is reached before a match throws, and
				// the method then returns false.
				if (availableDeviceCodeAddress.Any(x => x.DeviceMacAdress.Equals(deviceAddress)))
				{
					db.Close();
					return true;
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
			return false;
		}
		#endregion

		#region DirtyFlag CRUD methods
		public static void InsertOrUpdateDirtyFlags(DBDirtyFlags flag)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableFlag = db.Query<DBDirtyFlags>("SELECT * FROM DBDirtyFlags");
				// Matched on DirtyFlagId, so an unknown id adds a new row, while GetDirtyFlags
				// only ever reads the first row.
				var flagExists = availableFlag.Where(item => item.DirtyFlagId == flag.DirtyFlagId).FirstOrDefault();

				if (flagExists == null)
				{
					db.Insert(flag, typeof(DBDirtyFlags));
				}
				else
				{
					// Only these three flags are copied onto the stored row.
					flagExists.IsGoalDirty = flag.IsGoalDirty;
					flagExists.IsUserDirty = flag.IsUserDirty;
					flagExists.AreMeasurementsDirty = flag.AreMeasurementsDirty;
					db.Update(flagExists, typeof(DBDirtyFlags));
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
		}
		#endregion

		#region LifeTracker CRUD methods
		/// <summary>
		/// Stores a single tracker row: the first row is updated and any extra rows are left as
		/// they are.
		/// </summary>
		public static void InsertOrUpdateLifeTracker(DbLifeTracker settings)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableLT = db.Query<DbLifeTracker>("SELECT * FROM DbLifeTracker");   
				// The first row in query order is the one updated here and the one
				// GetCurrentLifeTracker later returns.
				var ltExists = availableLT.FirstOrDefault();

				if (ltExists == null)
				{
					db.Insert(settings, typeof(DbLifeTracker));
				}
				else
				{
					// Ten fields are copied. Any DbLifeTracker field not listed here keeps its
					// stored value on update.
					ltExists.ActiveAlarmDays = settings.ActiveAlarmDays;
					ltExists.ActiveAlarmEndHour = settings.ActiveAlarmEndHour;
					ltExists.ActiveAlarmInterval = settings.ActiveAlarmInterval;
					ltExists.IntelligentAwake = settings.IntelligentAwake;
					ltExists.ActiveAlarmStartHour = settings.ActiveAlarmStartHour;
					ltExists.AlarmDays = settings.AlarmDays;
					ltExists.AlarmHour = settings.AlarmHour;
					ltExists.AlarmMinute = settings.AlarmMinute;
					ltExists.Height = settings.Height;
					ltExists.Weight = settings.Weight;


					db.Update (ltExists, typeof(DbLifeTracker));
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void InsertOrUpdateLifeTrackerSettings(DbLifeTrackerSettings settings)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableLT = db.Query<DbLifeTrackerSettings>("SELECT * FROM DbLifeTrackerSettings");
				// Same single-row rule as InsertOrUpdateLifeTracker: the first row is the one kept
				// in step.
				var ltExists = availableLT.FirstOrDefault();

				if (ltExists == null)
				{
					db.Insert(settings, typeof(DbLifeTrackerSettings));
				}
				else
				{
					// All nineteen switches are copied. They include both every-day switches,
					// which GetActivityAlarmTimeForDate and GetAlarmTimeForDate check alongside
					// the per-day ones.
					ltExists.ActiveEveryDaySwitchOn = settings.ActiveEveryDaySwitchOn;
					ltExists.ActiveMondaySwitchOn = settings.ActiveMondaySwitchOn;
					ltExists.ActiveTuesdaySwitchOn = settings.ActiveTuesdaySwitchOn;
					ltExists.ActiveWednesdaySwitchOn = settings.ActiveWednesdaySwitchOn;
					ltExists.ActiveThursdaySwitchOn = settings.ActiveThursdaySwitchOn;
					ltExists.ActiveFridaySwitchOn = settings.ActiveFridaySwitchOn;
					ltExists.ActiveSaturdaySwitchOn = settings.ActiveSaturdaySwitchOn;
					ltExists.ActiveSundaySwitchOn = settings.ActiveSundaySwitchOn;
					ltExists.ActiveSwitchOn = settings.ActiveSwitchOn;
					ltExists.WakeUpEveryDaySwitchOn = settings.WakeUpEveryDaySwitchOn;
					ltExists.WakeUpMondaySwitchOn = settings.WakeUpMondaySwitchOn;
					ltExists.WakeUpTuesdaySwitchOn = settings.WakeUpTuesdaySwitchOn;
					ltExists.WakeUpWednesdaySwitchOn = settings.WakeUpWednesdaySwitchOn;
					ltExists.WakeUpThursdaySwitchOn = settings.WakeUpThursdaySwitchOn;
					ltExists.WakeUpFridaySwitchOn = settings.WakeUpFridaySwitchOn;
					ltExists.WakeUpSaturdaySwitchOn = settings.WakeUpSaturdaySwitchOn;
					ltExists.WakeUpSundaySwitchOn = settings.WakeUpSundaySwitchOn;
					ltExists.WakeUpSwitchOn = settings.WakeUpSwitchOn;
					ltExists.IntelligentAwakeSwitchOn = settings.IntelligentAwakeSwitchOn;

					db.Update (ltExists, typeof(DbLifeTrackerSettings));
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// These defaults only apply when no settings row exists: everything off, with "every day"
		/// preselected.
		/// </summary>
		public static DbLifeTrackerSettings GetCurrentLifeTrackerSettings()
		{
			// The defaults below are set only after the connection opens. If opening throws, the
			// caller gets a DbLifeTrackerSettings with its constructor defaults instead.
			DbLifeTrackerSettings settings = new DbLifeTrackerSettings();
			try
			{
				var db = new SQLiteConnection(connectionString);
				settings.WakeUpSwitchOn = false;
				settings.WakeUpEveryDaySwitchOn = true;
				settings.WakeUpMondaySwitchOn = false;
				settings.WakeUpTuesdaySwitchOn = false;
				settings.WakeUpWednesdaySwitchOn = false;
				settings.WakeUpThursdaySwitchOn = false;
				settings.WakeUpFridaySwitchOn = false;
				settings.WakeUpSaturdaySwitchOn = false;
				settings.WakeUpSundaySwitchOn = false;

				settings.ActiveSwitchOn = false;
				settings.ActiveEveryDaySwitchOn = true;
				settings.ActiveMondaySwitchOn = false;
				settings.ActiveTuesdaySwitchOn = false;
				settings.ActiveWednesdaySwitchOn = false;
				settings.ActiveThursdaySwitchOn = false;
				settings.ActiveFridaySwitchOn = false;
				settings.ActiveSaturdaySwitchOn = false;
				settings.ActiveSundaySwitchOn = false;

				settings.IntelligentAwakeSwitchOn = false;
				var availableLTs = db.Query<DbLifeTrackerSettings>("SELECT * FROM DbLifeTrackerSettings");
				if(availableLTs.Count > 0)
				{
					// A stored row replaces the default object entirely, so none of the defaults
					// above survive.
					settings = availableLTs[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return settings;
		}

		public static DbLifeTracker GetCurrentLifeTracker()
		{
			// Returns null when the table is empty or the read fails, unlike the settings reader,
			// which returns an object in those cases. Callers must check for null.
			DbLifeTracker tracker = null;
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableLTs = db.Query<DbLifeTracker>("SELECT * FROM DbLifeTracker");
				if(availableLTs.Count > 0)
				{
					tracker = availableLTs[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return tracker;
		}

		public static void DeleteAllLifeTrackerSettings()
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var resultAllRemoved = db.DeleteAll<DbLifeTrackerSettings>();
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void DeleteAllLifeTracker()
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var resultAllRemoved = db.DeleteAll<DbLifeTracker>();
				db.Close();
			}
			catch (Exception e)
			{
			}
		}
		#endregion

		#region AppSettings CRUD methods

		public static DBDirtyFlags GetDirtyFlags()
		{
			// Returns a new DBDirtyFlags when no row exists or the read fails, so callers never
			// get null. Only the first row is read.
			DBDirtyFlags flags = new DBDirtyFlags();
			try
			{
				var db = new SQLiteConnection (connectionString);
				var availableFlags = db.Query<DBDirtyFlags> ("SELECT * FROM DBDirtyFlags");
				if (availableFlags.Count > 0)
				{
					flags = availableFlags [0];
				}
				db.Close ();
			}
			catch (Exception e)
			{
			}
			return flags;
		}

		#endregion

		#region Devices CRUD methods

		/// <summary>
		/// Device type 1 is a pedometer and 2 is a scale. Scales must also be active, but
		/// pedometers are returned whether active or not.
		/// </summary>
		public static List<DbDevice> GetPedometerDevices()
		{
			var devices = new List<DbDevice>();
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableDevices = db.Query<DbDevice>("SELECT * FROM DbDevice");
				if (availableDevices.Count > 0)
				{
					// Filters in memory after reading the whole table. IsActive is not part of
					// this test.
					devices = availableDevices.Where(item => item.DeviceTypeId == (int)DBEnums.DeviceType.Band).ToList();
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return devices;
		}

		public static List<DbDevice> GetScaleDevices()
		{
			var devices = new List<DbDevice>();
			try
			{
				var db = new SQLiteConnection(connectionString);
				var availableDevices = db.Query<DbDevice>("SELECT * FROM DbDevice");
				if (availableDevices.Count > 0)
				{
					// Both conditions must hold, so an inactive scale is left out even when it is
					// the only scale stored.
					devices = availableDevices.Where(item => item.IsActive && item.DeviceTypeId == (int)DBEnums.DeviceType.Scale).ToList();
				}
				db.Close();
			}
			catch (Exception Ex)
			{
			}
			return devices;
		}
		#endregion

		#region Measurement CRUD methods
		/// <summary>
		/// Replaces the whole readings table with the given list, not merged and not in a
		/// transaction. A failed insert can leave the table empty.
		/// </summary>
		public static void DeleteAndInsertMeasurementsInDB(List<DbMeasurement> measurements)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// The null test guards the wipe. Any returned list, even an empty one, lets
				// DeleteAll run.
				var measurementFromDb = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement");
				if (measurementFromDb != null)
				{
					db.DeleteAll<DbMeasurement>();
				}
				// An empty list leaves the table empty. A null list throws here, after the delete
				// has already run.
				db.InsertAll(measurements);
				db.Close();
			}
			catch (Exception ex)
			{
			}
		}
		#endregion

		#region Goal CRUD methods


		public static void InsertOrUpdateGoalSettings(DbGoalSettings settings)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// The first row is the one updated, and GetGoalSettings and GetGoalValuesForDate
				// also read the first row.
				var result = db.Query<DbGoalSettings>("SELECT * FROM DbGoalSettings");
				if (result.Count == 0)
				{
					db.Insert(settings, typeof(DbGoalSettings));
				}
				else
				{
					var dbSetting = result[0];
					// Eleven flags are copied. There is no weight day-specific flag, which matches
					// ProcessGoals treating weight as never day-specific.
					dbSetting.IsActivityDaySpecific = settings.IsActivityDaySpecific;
					dbSetting.IsActivityGoalOn = settings.IsActivityGoalOn;
					dbSetting.IsCaloriesDaySpecific = settings.IsCaloriesDaySpecific;
					dbSetting.IsCaloriesGoalOn = settings.IsCaloriesGoalOn;
					dbSetting.IsHydrationDaySpecific = settings.IsHydrationDaySpecific;
					dbSetting.IsHydrationGoalOn = settings.IsHydrationGoalOn;
					dbSetting.IsSleepDaySpecific = settings.IsSleepDaySpecific;
					dbSetting.IsSleepGoalOn = settings.IsSleepGoalOn;
					dbSetting.IsStepsDaySpecific = settings.IsStepsDaySpecific;
					dbSetting.IsStepsGoalOn = settings.IsStepsGoalOn;
					dbSetting.IsWeightGoalOn = settings.IsWeightGoalOn;
					db.Update(dbSetting,typeof(DbGoalSettings));
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// Keeps one goal row per GoalTypeId, and updates only the target fields.
		/// </summary>
		public static void InsertOrUpdateGoal (DbGoal goal)
		{
			try {
				var db = new SQLiteConnection (connectionString);
				// GoalTypeId is bound as text. When comparing, SQLite applies a numeric column's
				// affinity to a text operand, so '3' still matches a stored 3. The other ToString
				// parameters in this class rely on the same rule.
				var result = db.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", goal.GoalTypeId.ToString ());
				if (result.Count == 0) {
					// An unmatched type is inserted whole, so the table keeps one row per
					// GoalTypeId as long as goal writes go through this method.
					db.Insert (goal, typeof(DbGoal));
				} else {
					var dbGoal = result [0];
					// GoalTypeId and the key stay as stored. The subtype, the tracking start and
					// the seven daily targets are replaced.
					dbGoal.GoalSubtypeId = goal.GoalSubtypeId;
					dbGoal.GoalTrackingStart = goal.GoalTrackingStart;
					dbGoal.MondayValue = goal.MondayValue;
					dbGoal.TuesdayValue = goal.TuesdayValue;
					dbGoal.WednesdayValue = goal.WednesdayValue;
					dbGoal.ThursdayValue = goal.ThursdayValue;
					dbGoal.FridayValue = goal.FridayValue;
					dbGoal.SaturdayValue = goal.SaturdayValue;
					dbGoal.SundayValue = goal.SundayValue;

					db.Update (dbGoal, typeof(DbGoal));
				}
				db.Close ();
			} catch (Exception e) {
			}
		}

		public static DBUser GetCurrentUser()
		{
			// Never returns null. A missing file, an empty table or a failed read all give a fresh
			// DBUser.
			DBUser dbUser = new DBUser();
			var documents = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
			var dbPath = System.IO.Path.Combine (documents, dbName);

			// Checking the file first keeps a plain read from creating an empty database file,
			// which opening a connection would otherwise do.
			if (!File.Exists(dbPath))
			{
				return dbUser;
			}

			try
			{
				var db = new SQLiteConnection(connectionString);
				var users = db.Query<DBUser>("SELECT * FROM DBUser");
				if(users.Count > 0)
				{
					dbUser = users[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dbUser;
		}

		public static DbGoalSettings GetGoalSettings()
		{
			// A missing row or a failed read returns a fresh DbGoalSettings, so callers always get
			// an object whose switches they can test.
			DbGoalSettings dbGoalSettings = new DbGoalSettings();
			try
			{
				var db = new SQLiteConnection(connectionString);
				var result = db.Query<DbGoalSettings>("SELECT * FROM DbGoalSettings");
				if(result.Count > 0)
				{
					dbGoalSettings = result[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dbGoalSettings;
		}

		public static List<DbGoal> GetAllGoals()
		{
			var dbGoalsSettings = new List<DbGoal>();
			try
			{
				var db = new SQLiteConnection(connectionString);
				// On failure, the empty list created above is returned.
				dbGoalsSettings = db.Query<DbGoal>("SELECT * FROM DbGoal");
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dbGoalsSettings;
		}

		/// <summary>
		/// Reads the cached goals in GlobalBundle, not the database. A goal that is switched off
		/// comes back as an empty goal with the tracking start set to now. Nutrition goals count as
		/// always enabled here.
		/// </summary>
		public static DbGoal GetGoalsFromMemory(DBEnums.GoalType type)
		{
			// The fallback carries the requested type and the current time, with its daily targets
			// left at their defaults.
			DbGoal dbGoal = new DbGoal() { GoalTypeId = (byte)type, GoalTrackingStart = DateTime.Now };
			try
			{
				// If GlobalBundle.dbAllGoals or dbAllGoalSettings has not been filled, the null
				// access throws and the catch returns the fallback goal.
				var goalFromMemory = GlobalBundle.dbAllGoals
					.Where(i => i.GoalTypeId == (byte)type).FirstOrDefault();

				var goalSettings = GlobalBundle.dbAllGoalSettings;

				var enabled = false;
				// A type not named in the switch leaves enabled false, so it always gets the
				// fallback.
				switch(type)
				{
				case DBEnums.GoalType.Activity:
					enabled = goalSettings.IsActivityGoalOn;
					break;
				case DBEnums.GoalType.Sleep:
					enabled = goalSettings.IsSleepGoalOn;
					break;
				case DBEnums.GoalType.Hydration:
					enabled = goalSettings.IsHydrationGoalOn;
					break;
				case DBEnums.GoalType.Steps:
					enabled = goalSettings.IsStepsGoalOn;
					break;
				case DBEnums.GoalType.Weight:
					enabled = goalSettings.IsWeightGoalOn;
					break;
				case DBEnums.GoalType.CalorieBurn:
					enabled = goalSettings.IsCaloriesGoalOn;
					break;
				case DBEnums.GoalType.NutritionGrain: 
				case DBEnums.GoalType.NutritionFruit:
				case DBEnums.GoalType.NutritionDairy:
				case DBEnums.GoalType.NutritionVegetable:
				case DBEnums.GoalType.NutritionProtein:
					enabled = true;
					break;
				}

				if (goalFromMemory != null && enabled)
				{
					dbGoal = goalFromMemory;
				}
			}
			catch (Exception e)
			{
			}
			return dbGoal;
		}

		/// <summary>
		/// Nutrition types fall through the switch and stay disabled, so this always gives an empty
		/// goal for them.
		/// </summary>
		public static DbGoal GetGoals(DBEnums.GoalType type)
		{
			DbGoal dbGoal = new DbGoal() { GoalTypeId = (byte)type, GoalTrackingStart = System.DateTime.Now };
			try
			{
				var db = new SQLiteConnection(connectionString);
				// Reads only the rows of this type. GetGoalSettings then opens a second, separate
				// connection for the switches while this one stays open.
				var dbGoals = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)type).ToString());
				var goalSettings = GetGoalSettings();
				var enabled = false;
				switch(type)
				{
				case DBEnums.GoalType.Activity:
					enabled = goalSettings.IsActivityGoalOn;
					break;
				case DBEnums.GoalType.Sleep:
					enabled = goalSettings.IsSleepGoalOn;
					break;
				case DBEnums.GoalType.Hydration:
					enabled = goalSettings.IsHydrationGoalOn;
					break;
				case DBEnums.GoalType.Steps:
					enabled = goalSettings.IsStepsGoalOn;
					break;
				case DBEnums.GoalType.Weight:
					enabled = goalSettings.IsWeightGoalOn;
					break;
				case DBEnums.GoalType.CalorieBurn:
					enabled = goalSettings.IsCaloriesGoalOn;
					break;
				}

				// A stored row and an enabled switch are both needed; otherwise the fallback made
				// at the top is returned.
				if (dbGoals.Count > 0 && enabled)
				{
					dbGoal = dbGoals[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dbGoal;
		}



		public static DbGoalValues GetGoalValuesForDate(DateTime date)
		{
			// Fields not reached before an exception keep the defaults of a new DbGoalValues, so a
			// failure part way through returns a partly filled object.
			DbGoalValues goals = new DbGoalValues();

			try
			{
				var db = new SQLiteConnection(connectionString);

				// The transaction only groups the reads; all writes are absent, so Commit changes
				// nothing.
				db.BeginTransaction();

				// DefaultIfEmpty followed by First turns a missing row into a placeholder, so none
				// of these lookups can throw on an empty result. A missing settings row leaves
				// every switch at its type default.
				var settings = db.Query<DbGoalSettings>("SELECT * FROM DbGoalSettings").DefaultIfEmpty(new DbGoalSettings()).First();

				// Each goal type is fetched with its own query. A missing row becomes a
				// placeholder that carries only the type and the current time, so its targets read
				// as their defaults.
				var act = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.Activity).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.Activity, GoalTrackingStart = DateTime.Now }).First();

				var slp = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.Sleep).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.Sleep, GoalTrackingStart = DateTime.Now }).First();

				var cal = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.CalorieBurn).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.CalorieBurn, GoalTrackingStart = DateTime.Now }).First();

				var stp = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.Steps).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.Steps, GoalTrackingStart = DateTime.Now }).First();

				var hyd = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.Hydration).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.Hydration, GoalTrackingStart = DateTime.Now }).First();

				var wgh = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.Weight).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.Weight, GoalTrackingStart = DateTime.Now }).First();

				var grain = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.NutritionGrain).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.NutritionGrain, GoalTrackingStart = DateTime.Now }).First();

				var fruit = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.NutritionFruit).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.NutritionFruit, GoalTrackingStart = DateTime.Now }).First();

				var dairy = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.NutritionDairy).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.NutritionDairy, GoalTrackingStart = DateTime.Now }).First();

				var vegetable = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.NutritionVegetable).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.NutritionVegetable, GoalTrackingStart = DateTime.Now }).First();

				var protein = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((byte)DBEnums.GoalType.NutritionProtein).ToString()).DefaultIfEmpty(new DbGoal { GoalTypeId = (byte)DBEnums.GoalType.NutritionProtein, GoalTrackingStart = DateTime.Now }).First();

				db.Commit();

				// A goal whose switch is off is swapped for an empty goal, so its target reads as
				// 0 and callers skip the percentage.
				var sleepGoal = (settings.IsSleepGoalOn) ? slp : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.Sleep, GoalTrackingStart = DateTime.Now };
				// This array is in DayOfWeek order with Sunday at index 0, so DayOfWeek indexes it
				// directly.
				goals.SleepTimeGoal = (int)(new[] { sleepGoal.SundayValue, sleepGoal.MondayValue, sleepGoal.TuesdayValue, sleepGoal.WednesdayValue, sleepGoal.ThursdayValue, sleepGoal.FridayValue, sleepGoal.SaturdayValue })[(int)date.DayOfWeek];

				var s = (settings.IsStepsGoalOn) ? stp : new DbGoal {  GoalTypeId=(byte)DBEnums.GoalType.Steps, GoalTrackingStart=DateTime.Now };
				// Example for a Wednesday: DayOfWeek is 3, so index 3 picks WednesdayValue. The
				// int cast truncates, so a stored 7500.6 gives 7500.
				goals.StepsGoal = (int)(new[] { s.SundayValue, s.MondayValue, s.TuesdayValue, s.WednesdayValue, s.ThursdayValue, s.FridayValue, s.SaturdayValue })[(int)date.DayOfWeek];

				var c = (settings.IsCaloriesGoalOn) ? cal : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.CalorieBurn, GoalTrackingStart = DateTime.Now };
				goals.CaloriesBurnedGoal = (int)(new[] { c.SundayValue, c.MondayValue, c.TuesdayValue, c.WednesdayValue, c.ThursdayValue, c.FridayValue, c.SaturdayValue })[(int)date.DayOfWeek];

				var h = (settings.IsHydrationGoalOn) ? hyd : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.Hydration, GoalTrackingStart = DateTime.Now };
				goals.HydrationGoal = (int)(new[] { h.SundayValue, h.MondayValue, h.TuesdayValue, h.WednesdayValue, h.ThursdayValue, h.FridayValue, h.SaturdayValue })[(int)date.DayOfWeek];

				var w = (settings.IsWeightGoalOn) ? wgh : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.Weight, GoalTrackingStart = DateTime.Now };
				// Weight and nutrition goals are not day-specific; the single target is kept in
				// MondayValue.
				goals.WeightGoal = w.MondayValue;

				var a = (settings.IsActivityGoalOn) ? act : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.Activity, GoalTrackingStart = DateTime.Now };
				goals.ActivityGoal = (int)(new[] { a.SundayValue, a.MondayValue, a.TuesdayValue, a.WednesdayValue, a.ThursdayValue, a.FridayValue, a.SaturdayValue })[(int)date.DayOfWeek];

				// Nutrition goals are switched by GlobalBundle.IsNutritionGoalsSet rather than by
				// a DbGoalSettings flag, so this part of the result depends on in-memory state.
				var n = (GlobalBundle.IsNutritionGoalsSet) ? grain : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.NutritionGrain, GoalTrackingStart = DateTime.Now };
				goals.NutritionGrainGoal =  n.MondayValue;

				var nf = (GlobalBundle.IsNutritionGoalsSet) ? fruit : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.NutritionFruit, GoalTrackingStart = DateTime.Now };
				goals.NutritionFruitGoal =  nf.MondayValue;

				var nd = (GlobalBundle.IsNutritionGoalsSet) ? dairy : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.NutritionDairy, GoalTrackingStart = DateTime.Now };
				goals.NutritionDairyGoal =  nd.MondayValue;

				var nv = (GlobalBundle.IsNutritionGoalsSet) ? vegetable : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.NutritionVegetable, GoalTrackingStart = DateTime.Now };
				goals.NutritionVegetableGoal =  nv.MondayValue;

				var np = (GlobalBundle.IsNutritionGoalsSet) ? protein : new DbGoal {  GoalTypeId = (byte)DBEnums.GoalType.NutritionProtein, GoalTrackingStart = DateTime.Now };
				goals.NutritionProteinGoal =  np.MondayValue;

				db.Close();
			}
			catch (Exception e)
			{
			}

			return goals;
		}
		/// <summary>
		/// Returns the newest weight synced on the given day. For today only, if there is none, it
		/// falls back to the profile weight. Past days with no reading, and future dates, give 0.
		/// </summary>
		public static DbMeasurement GetLastWeightForDate(DateTime date)
		{
			DbMeasurement newMeasurement = new DbMeasurement
			{
				MeasurementTypeId = (byte)DBEnums.MeasurementType.Weight,
				MeasurementSubtypeId = null,
				SynchronizationTime = date,
				Value = 0
			};
			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?",(int)DBEnums.MeasurementType.Weight);
				// The date.Date <= today test does not depend on the item: for a future date it
				// turns every row away.
				var items = measurements.Where(item => item.SynchronizationTime.Date == date.Date && date.Date <= DateTime.Now.Date).OrderByDescending(item => item.SynchronizationTime).ToList();
				// GetCurrentUser opens its own connection and returns an empty profile rather than
				// null, so a missing profile shows up as Weight 0.
				DBUser currentUser = GetCurrentUser();
				// Branch order: a reading synced on the day wins. Otherwise the profile weight is
				// considered only when date has today's day of year and the profile weight is
				// non-zero. Only the day of year is compared, so the same calendar day in an
				// earlier year also reaches the inner test, which then checks the registration
				// date and today.
				if(items.Count() > 0)
				{
					newMeasurement = items[0];
				}
				else if(date.DayOfYear == DateTime.Now.Date.DayOfYear && currentUser != null && currentUser.Weight != 0)
				{
					// Example: asking for this calendar day one year back, before the registration
					// date, gives 0 even with a profile weight set.
					if(date.Date < currentUser.RegistrationDate.Date || date.Date > DateTime.Now.Date)
					{
						newMeasurement.Value = 0;
					}
					else
					{
						newMeasurement.Value = currentUser.Weight;
					}
				}
				else
				{
					newMeasurement.Value = 0;
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return newMeasurement;
		}

		/// <summary>
		/// Returns the newest weight synced at or before the given moment. If there is none, it
		/// uses the stored initial weight changed to metric units.
		/// </summary>
		public static DbMeasurement GetLastWeightBeforeDate(DateTime date)
		{
			DbMeasurement newMeasurement = new DbMeasurement
			{
				MeasurementTypeId = (byte)DBEnums.MeasurementType.Weight,
				SynchronizationTime = date,
				Value = 0
			};
			try
			{
				var db = new SQLiteConnection(connectionString); 
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?",(int)DBEnums.MeasurementType.Weight);
				// A future date matches no reading, because the second test fails for every row,
				// and so it falls through to the initial weight below. Otherwise readings from any
				// earlier day count, newest sync first.
				var items = measurements.Where(item => item.SynchronizationTime <= date && date.Date <= DateTime.Now.Date).ToList().OrderByDescending(item => item.SynchronizationTime).ToList();
				if(items.Count() > 0)
				{
					newMeasurement = items[0];
				}
				else
				{
					// The initial weight read from user defaults goes to double, then float, then
					// metric through MeasurementsHelper, then decimal. If any step throws, the
					// catch leaves Value at 0.
					newMeasurement.Value = (decimal)MeasurementsHelper.GetMetricWeightNumber((float)Convert.ToDouble(UserDefaultsHelper.GetInitialWeight()));
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return newMeasurement;
		}



		/// <summary>
		/// Copies the matching figure from GetDailyProgress into the day's DBDailyTotal row.
		/// GetDailyProgress opens its own connections, while the insert or update goes through the
		/// caller's db. Failures are only logged, so the caller carries on.
		/// </summary>
		public static void SetDailyTotal(DateTime date, DBEnums.MeasurementType type, SQLiteConnection db)
		{
			try
			{
				
			var total = 0;
			// GetDailyProgress builds the whole day, with every goal and every measurement type,
			// even though only one figure is used here. Each call therefore opens several
			// connections of its own while db stays open.
			var totals = GetDailyProgress (date);
			// Types not in this switch, Weight among them, leave total at 0, and a 0 row is still
			// written below.
			switch (type) {
			case DBEnums.MeasurementType.Steps:
				total = totals.StepsValue;
				break;
			case DBEnums.MeasurementType.Calories:
				total = totals.CaloriesBurnedValue;
				break;
			case DBEnums.MeasurementType.Activity:
				total = totals.ActivityValue;
				break;
			case DBEnums.MeasurementType.Sleep:
				total = totals.SleepTimeValue;
				break;
			case DBEnums.MeasurementType.Hydration:
				total = totals.HydrationValue;
				break;
			}

			// The day key is the date formatted as yyyy-MM-dd and matched against strftime of the
			// stored text date, so the stored time of day is ignored.
			var datefrom = date.Date.ToString("yyyy-MM-dd");

			var dailyTotals = db.Query<DBDailyTotal> ("SELECT * FROM DBDailyTotal Where MeasurementTypeId=? and strftime('%Y-%m-%d',Date)=?", ((byte)type).ToString(), datefrom);

			if (dailyTotals.Count == 0) {
				// Create new entry
				var item = new DBDailyTotal () { DailyTotal = total, Date = date, MeasurementTypeId = (byte)type };
				// The new row's Date keeps the time of day that was passed in; later lookups
				// compare only the day part.
				db.Insert (item, typeof(DBDailyTotal));
			} else {
				// Update existing record
				var item = dailyTotals [0];
				item.DailyTotal = total;
				db.Update (item, typeof(DBDailyTotal));
			}
			} catch (Exception e) {
				System.Diagnostics.Debug.WriteLine(e.Message, "SetDailyTotal");
			}
		}

		/// <summary>
		/// Recomputes DBDailyTotal rows directly from DbMeasurement, without going through
		/// GetDailyProgress, for each day in the range and each type in measureTypes.
		/// </summary>
		public static void SetDailyTotalForTimeSpan(DateTime startDate, DateTime endDate, params DBEnums.MeasurementType[] measureTypes)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// Goes backward one day at a time from endDate to startDate, both included. The
				// endDate parameter is changed as the counter.
				while (endDate >= startDate) {
					// The loop compares full timestamps. Example: startDate Monday 10:00 and
					// endDate Wednesday 09:00 process Wednesday and Tuesday. Monday 09:00 is then
					// earlier than Monday 10:00, the loop stops, and Monday is not written.
					var datefrom = endDate.Date.ToString("yyyy-MM-dd");
					foreach (var type in measureTypes) {
						var measurementType = ((byte)type).ToString ();
						float score = 0;

						// The existing total is read before the score is worked out, so the write
						// below can choose between insert and update.
						var dailyTotals = db.Query<DBDailyTotal> ("SELECT * FROM DBDailyTotal Where MeasurementTypeId=? and strftime('%Y-%m-%d',Date)=?", measurementType, datefrom);

						// Here readings are assigned to a day by MeasurementEnd, while
						// GetDailyCalories and GetDailyHydration use SynchronizationTime. The two
						// can disagree for readings synced on a later day.
						var measurements = db.Query<DbMeasurement> ("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and strftime('%Y-%m-%d',MeasurementEnd)=?",
							measurementType, datefrom);

						switch (type) {
						case DBEnums.MeasurementType.Steps:
							// Steps, hydration and calories are plain sums of the day's Value,
							// cast to float.
							score = (float)measurements.Sum (x => x.Value);
							break;
						case DBEnums.MeasurementType.Hydration:
							score = (float)measurements.Sum (x => x.Value);
							break;
						case DBEnums.MeasurementType.Calories:
							score = (float)measurements.Sum (x => x.Value);
							break;
						case DBEnums.MeasurementType.Sleep:
							// Each sleep reading stands for a 20-minute slot, so minutes = slots *
							// 20. Example: 24 valid slots = 480 minutes. Readings with Value -1
							// are placeholders and are not counted.
							score = measurements.Count(x => x.Value != -1) * (float)20;
							break;
						case DBEnums.MeasurementType.Activity:
							// Activity ignores the readings loaded above for its own type and
							// queries the day's steps readings instead.
							var activityMeasurements = db.Query<DbMeasurement> ("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and strftime('%Y-%m-%d',MeasurementEnd)=?",((byte)DBEnums.MeasurementType.Steps).ToString (), datefrom);
							if (activityMeasurements.Count> 0)
							{
								// Active minutes are the steps epochs whose count reaches
								// MigStepsPerTimeEpoch, times 20. Example: 9 such epochs = 180
								// minutes. The activity total is worked out from steps readings
								// and not from activity readings.
								var count = activityMeasurements.Count(item => item.Value >= GalriVel.Global.MigStepsPerTimeEpoch);

								score = count * (float)20;
							}
							break;
						// All weight readings are reloaded for each day the loop visits, since the
						// filter below depends on the current endDate.
						case DBEnums.MeasurementType.Weight:
							//Get weight with date between startDate and endDate
							//if it is in the period return weight value
							//if it is not in period - get last weight before startDate AND  return value if available
							var weightMeasurements = db.Query<DbMeasurement> ("SELECT * FROM DbMeasurement Where MeasurementTypeId=?",((byte)DBEnums.MeasurementType.Weight).ToString ());
							// The weight for a day is the newest reading synced on or before that
							// day. If there is none, the profile weight is used. Nothing is
							// written for a day later than today.
							var weights = weightMeasurements.Where (
							              	item =>
							              	item.SynchronizationTime.Date <= endDate.Date &&
							              	endDate.Date <= DateTime.Now.Date).OrderByDescending (item => item.SynchronizationTime)
							              .ToList ();
							// GetCurrentUser opens another connection for each weight day and
							// never returns null, so a missing profile shows up as Weight 0 and
							// leaves score at 0.
							var user = GetCurrentUser ();
							if (weights.Any ()) {
								score = (float)weights [0].Value;
							} else if (user != null && user.Weight != 0) {
								// A future day keeps score 0, and the write below still stores
								// that 0 row.
								if (endDate.Date <= DateTime.Now.Date) {
									score = (float)user.Weight;
								} 
							}
							break;
						}

						// Keeps at most one DBDailyTotal row per type and calendar day. The day is
						// matched on strftime('%Y-%m-%d', Date), not on the stored time.
						if (dailyTotals.Count == 0) {
							// Create new entry
							var item = new DBDailyTotal () { DailyTotal = score, Date = endDate, MeasurementTypeId = (byte)type };
							// endDate carries the caller's time of day, so new rows keep that time
							// while matching uses the day part only.
							db.Insert (item, typeof(DBDailyTotal));
						} else {
							// Update existing record
							var item = dailyTotals [0];
							item.DailyTotal = score;
							db.Update (item, typeof(DBDailyTotal));
						}
					}

					// Stepping back by a whole day keeps the time of day, which is what produces
					// the start-day case described above.
					endDate = endDate.Subtract (TimeSpan.FromDays (1));
				}
				db.Close ();
			} catch (Exception e) {
				// Any failure stops the whole range at that point. Days already written stay
				// written, since no transaction wraps the loop.
				System.Diagnostics.Debug.WriteLine(e.Message, "SetDailyTotalForTimeSpan");
			}
		}

		public static void InsertMeasurement(DbMeasurement newMeasurement, bool setDailyScore = false)
		{
			// This check sits outside the try, so an end before the start reaches the caller as an
			// exception, unlike every failure inside the try.
			if (newMeasurement.MeasurementEnd < newMeasurement.MeasurementStart)
				throw new Exception ("Not valid measurement!");

			// A sleep Value of 255 marks no data and is never stored.
			if (newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep && newMeasurement.Value == 255) // Fake sleep measurement - shouldn't be inserted
				return;

			try
			{
				var db = new SQLiteConnection(connectionString);
				// All readings of this type are loaded and matched in memory, so the cost grows
				// with the stored history of the type.
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?",((byte)newMeasurement.MeasurementTypeId).ToString());

				// The first reading of a type is always inserted, even with Value 0, and the
				// steps-to-activity refresh below is skipped for it.
				if (measurements.Count == 0)
				{
					db.Insert(newMeasurement, typeof(DbMeasurement));
				}
				else
				{
					// An existing reading is matched only when its start and end are exactly the
					// same, to the second. Any other time window is a new reading.
					var itemToUpdate = measurements.FirstOrDefault (item => (item.MeasurementStart - newMeasurement.MeasurementStart).TotalSeconds == 0 && (item.MeasurementEnd - newMeasurement.MeasurementEnd).TotalSeconds == 0);
					if (itemToUpdate != null)
					{
						itemToUpdate.Value = newMeasurement.Value;
						itemToUpdate.MeasurementTypeId = newMeasurement.MeasurementTypeId;
						itemToUpdate.MeasurementSubtypeId = newMeasurement.MeasurementSubtypeId;
						itemToUpdate.SynchronizationTime = newMeasurement.SynchronizationTime;
						db.Update(itemToUpdate, typeof(DbMeasurement));
					}
					else if ((itemToUpdate == null && newMeasurement.Value != 0) ||
							 (itemToUpdate == null && newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep))
					{
						// A new window is stored only when Value is non-zero or the reading is
						// sleep. Example: a steps epoch of 0 for a new window is dropped, while a
						// sleep epoch of 0 is kept and counts toward sleep minutes, which count
						// readings rather than sum them.
						db.Insert(newMeasurement, typeof(DbMeasurement));
					}

					// A steps epoch at or above the threshold changes the day's active minutes, so
					// the activity total is recomputed. This only runs when readings of this type
					// already existed.
					if (newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Steps && 
					    newMeasurement.Value >= GalriVel.Global.MigStepsPerTimeEpoch)
					{
						SetDailyTotal(newMeasurement.MeasurementEnd, DBEnums.MeasurementType.Activity, db);
					}

				}

				// Sleep refreshes its daily total on every insert or update, and other types only
				// when setDailyScore is true. The day used is the day of MeasurementEnd.
				if (setDailyScore || newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep)
				{
					SetDailyTotal(newMeasurement.MeasurementEnd, (DBEnums.MeasurementType)(byte)newMeasurement.MeasurementTypeId, db);
				}
				db.Close();
			}
			catch(Exception ex)
			{
			}
		}

		public static void InsertMeasurementWithSubType(DbMeasurement newMeasurement, bool setDailyScore = false)
		{
			if (newMeasurement.MeasurementEnd < newMeasurement.MeasurementStart)
				throw new Exception("Not valid measurement!");

			if (newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep && newMeasurement.Value == 255) // Fake sleep measurement - shouldn't be inserted
				return;

			try
			{
				var db = new SQLiteConnection(connectionString);
				// Binding a null MeasurementSubtypeId makes the test "= NULL", which SQL never
				// treats as true. A reading without a subtype therefore finds no rows and is
				// always inserted.
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", ((byte)newMeasurement.MeasurementTypeId).ToString(), newMeasurement.MeasurementSubtypeId);

				if (measurements.Count == 0)
				{
					db.Insert(newMeasurement, typeof(DbMeasurement));
				}
				else
				{
					// Uses the same exact-window match as InsertMeasurement, but an unmatched
					// reading is inserted even when Value is 0, and no daily total is refreshed
					// here.
					var itemToUpdate = measurements.FirstOrDefault(item => (item.MeasurementStart - newMeasurement.MeasurementStart).TotalSeconds == 0 && (item.MeasurementEnd - newMeasurement.MeasurementEnd).TotalSeconds == 0);
					if (itemToUpdate != null)
					{
						itemToUpdate.Value = newMeasurement.Value;
						itemToUpdate.MeasurementSubtypeId = newMeasurement.MeasurementSubtypeId;
						itemToUpdate.SynchronizationTime = newMeasurement.SynchronizationTime;
						db.Update(itemToUpdate, typeof(DbMeasurement));
					}
					else
						db.Insert(newMeasurement, typeof(DbMeasurement));
				}

				db.Close();
			}
			catch (Exception ex)
			{
			}
		}

		public static void UpdateMeasurement(DbMeasurement newMeasurement, bool setDailyScore = false)
		{
			if (newMeasurement.MeasurementEnd < newMeasurement.MeasurementStart)
				throw new Exception("Not valid measurement!");

			if (newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep && newMeasurement.Value == 255) // Fake sleep measurement - shouldn't be inserted
				return;

			try
			{
				var db = new SQLiteConnection(connectionString);
				if (newMeasurement != null)
				{
					// Update matches on the object's primary key, so newMeasurement must carry the
					// key of a stored row. A key with no matching row changes nothing and raises
					// no error.
					db.Update(newMeasurement, typeof(DbMeasurement));
				}

				// Same follow-up as InsertMeasurement: a steps value at or above the threshold
				// refreshes activity, and sleep or setDailyScore refreshes the reading's own type.
				if (newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Steps && newMeasurement.Value >= GalriVel.Global.MigStepsPerTimeEpoch)
				{
					SetDailyTotal(newMeasurement.MeasurementEnd, DBEnums.MeasurementType.Activity, db);
				}
				if (setDailyScore || newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep)
				{
					SetDailyTotal(newMeasurement.MeasurementEnd, (DBEnums.MeasurementType)(byte)newMeasurement.MeasurementTypeId, db);
				}
				db.Close();
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Stores device epochs as three reading types that share one time window: steps, sleep and
		/// calories. The existing rows are loaded once before the loop. Matches are checked against
		/// that snapshot only, so two items in the same batch with the same window can both be
		/// inserted.
		/// </summary>
		public static void InsertMeasurements(List<EpochData> newMeasurements)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// There is one snapshot per type, taken before the loop and never refreshed. If a
				// snapshot is empty, every item of the batch takes the plain insert branch for
				// that type, zero values included, and for steps the activity refresh never runs
				// in that batch.
				var measurementsSteps = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Steps).ToString());
				var measurementsSleep = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Sleep).ToString());
				var measurementsCalories = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Calories).ToString());
				foreach (var item in newMeasurements)
				{
					// A backward window is skipped silently here, whereas InsertMeasurement throws
					// for the same case.
					if (item.End < item.Start) {
						continue;
					}

					// Each reading gets its own DateTime.Now, so the sync times within one batch
					// can differ slightly.
					var newMeasurementSteps = new DbMeasurement() { MeasurementTypeId = (byte)DBEnums.MeasurementType.Steps, SynchronizationTime = DateTime.Now, Value = item.Steps, MeasurementUnit = (byte)MeasureUnit.Step, MeasurementStart = item.Start, MeasurementEnd = item.End, DeviceCode = item.Identifier };

					if (measurementsSteps.Count == 0) 
					{
						db.Insert (newMeasurementSteps, typeof(DbMeasurement));
					} 
					else 
					{
						var itemToUpdate = measurementsSteps.FirstOrDefault (i => (i.MeasurementStart - newMeasurementSteps.MeasurementStart).TotalSeconds == 0 && (i.MeasurementEnd - newMeasurementSteps.MeasurementEnd).TotalSeconds == 0);
						// Only Value is refreshed on a match; the sync time, unit and device code
						// stay as first stored.
						if (itemToUpdate != null) {
							itemToUpdate.Value = newMeasurementSteps.Value;
							db.Update (itemToUpdate, typeof(DbMeasurement));
						}
						else if (newMeasurementSteps.Value != 0) {
							db.Insert (newMeasurementSteps, typeof(DbMeasurement));
						}

						// Each qualifying epoch reruns SetDailyTotal for activity, so a batch with
						// many active epochs recomputes the same day many times.
						if (newMeasurementSteps.Value >= GalriVel.Global.MigStepsPerTimeEpoch) {
							// Update to current date
							SetDailyTotal (newMeasurementSteps.MeasurementEnd, DBEnums.MeasurementType.Activity, db);
						}
					}
					// Daily totals are rebuilt only on the epoch marked IsEnd, so a sync runs this
					// once and not once per epoch.
					if (item.IsEnd) {
						SetDailyTotal (newMeasurementSteps.MeasurementEnd, (DBEnums.MeasurementType)(byte)newMeasurementSteps.MeasurementTypeId, db);
					}

					// Sleep is written only for 0 to 254, since 255 means no data. Subtype by
					// value: below 10 is Deep, 10 to 49 is Medium, and anything from 50 up keeps
					// Light.
					if (item.Sleep >= 0 && item.Sleep < 255)
					{
						var subType = (int)DBEnums.MeasureSubtype.Light;
						if (item.Sleep < 10) {
							subType = (int)DBEnums.MeasureSubtype.Deep;
						} else if (item.Sleep >= 10 &&
						           item.Sleep < 50) {
							subType = (int)DBEnums.MeasureSubtype.Medium;
						}

						// The same variable is reused for the sleep reading here, and for calories
						// below, so after this point it no longer holds the steps reading.
						newMeasurementSteps = new DbMeasurement() { MeasurementTypeId = (byte)DBEnums.MeasurementType.Sleep, MeasurementSubtypeId = (short)subType, SynchronizationTime = DateTime.Now, Value = item.Sleep, MeasurementUnit = (byte)MeasureUnit.Number, MeasurementStart = item.Start, MeasurementEnd = item.End, DeviceCode = item.Identifier };
						if (measurementsSleep.Count == 0) {
							db.Insert (newMeasurementSteps, typeof(DbMeasurement));
						} else {
							var itemToUpdate = measurementsSleep.FirstOrDefault (i => (i.MeasurementStart - newMeasurementSteps.MeasurementStart).TotalSeconds == 0 && (i.MeasurementEnd - newMeasurementSteps.MeasurementEnd).TotalSeconds == 0);
							if (itemToUpdate != null) {
								itemToUpdate.Value = newMeasurementSteps.Value;
								db.Update (itemToUpdate, typeof(DbMeasurement));
							} else {
								// Unlike steps and calories, an unmatched sleep reading is
								// inserted even when Value is 0.
								db.Insert (newMeasurementSteps, typeof(DbMeasurement));
							}
						}

						// The sleep total is refreshed for every epoch that has sleep data, not
						// only for the one marked IsEnd, and each refresh runs a full
						// GetDailyProgress.
						SetDailyTotal (newMeasurementSteps.MeasurementEnd, (DBEnums.MeasurementType)(byte)newMeasurementSteps.MeasurementTypeId, db);					
					}

					newMeasurementSteps = new DbMeasurement() { MeasurementTypeId = (byte)DBEnums.MeasurementType.Calories, SynchronizationTime = DateTime.Now, MeasurementUnit = (byte)MeasureUnit.Number, Value = item.Calories, MeasurementStart = item.Start, MeasurementEnd = item.End, DeviceCode = item.Identifier };

					if (measurementsCalories.Count == 0)
					{
						db.Insert(newMeasurementSteps, typeof(DbMeasurement));
					}
					else
					{
						var itemToUpdate = measurementsCalories.FirstOrDefault (i => (i.MeasurementStart - newMeasurementSteps.MeasurementStart).TotalSeconds == 0 && (i.MeasurementEnd - newMeasurementSteps.MeasurementEnd).TotalSeconds == 0);
						if (itemToUpdate != null) {
							itemToUpdate.Value = newMeasurementSteps.Value;
							db.Update(itemToUpdate, typeof(DbMeasurement));
						}
						else if (newMeasurementSteps.Value != 0) {
							db.Insert(newMeasurementSteps, typeof(DbMeasurement));
						}
					}
					if (item.IsEnd) {
						// Like steps, calories refresh their daily total only on the epoch marked
						// IsEnd.
						SetDailyTotal(newMeasurementSteps.MeasurementEnd, (DBEnums.MeasurementType)(byte)newMeasurementSteps.MeasurementTypeId, db);
					}
				}
				db.Close();
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Bulk upsert inside one transaction, keyed on type, start and end (and subtype when it is
		/// positive). An existing row is overwritten only if the incoming SynchronizationTime is
		/// newer, so older data cannot replace newer data. Any exception ends the loop before
		/// Commit and returns false.
		/// </summary>
		public static bool  InsertMeasurements(List<DbMeasurement> newMeasurements)
		{
			SQLiteConnection db = null;
			try
			{
				db = new SQLiteConnection(connectionString);
				// One transaction covers the whole batch, so either every row change is committed
				// or, after an exception, none of them is.
				db.BeginTransaction();
				foreach(var newMeasurement in newMeasurements)
				{
					// Fat readings get an extra debug log line and are otherwise handled like any
					// other type.
					if (newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Fat) {
						Android.Util.Log.Debug ("fat", "insert fat");
					}

					// Every reading is also written to the console with its window, sync time and
					// type, once per item in the batch.
					Console.WriteLine("Start : " + newMeasurement.MeasurementStart.ToString() + "End: " + newMeasurement.MeasurementEnd.ToString() + " Sync date: " + newMeasurement.SynchronizationTime.ToString()  + " id " + newMeasurement.MeasurementTypeId);
					if (newMeasurement.MeasurementSubtypeId != null && newMeasurement.MeasurementSubtypeId > 0)
					{
						// DateTime parameters are bound in the same text encoding this connection
						// string uses to store them, so equality on MeasurementStart and
						// MeasurementEnd finds rows written through it.
						var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementStart=? and MeasurementEnd=? and MeasurementSubtypeId=?", newMeasurement.MeasurementTypeId.ToString(), newMeasurement.MeasurementStart, newMeasurement.MeasurementEnd, newMeasurement.MeasurementSubtypeId);

						if (measurements.Count == 0)
						{
							db.Insert(newMeasurement, typeof(DbMeasurement));
						}
						else
						{
							var itemToUpdate = measurements.Where(item => (item.MeasurementStart - newMeasurement.MeasurementStart).TotalSeconds == 0 && (item.MeasurementEnd - newMeasurement.MeasurementEnd).TotalSeconds == 0).FirstOrDefault();
							if (itemToUpdate != null)
							{
								// Example: a stored sync at 10:00 and an incoming one at 09:00
								// keep the stored row. An equal sync time also keeps it.
								if(itemToUpdate.SynchronizationTime < newMeasurement.SynchronizationTime)
								{
									itemToUpdate.Value = newMeasurement.Value;
									itemToUpdate.MeasurementSubtypeId = newMeasurement.MeasurementSubtypeId;
									itemToUpdate.DeviceId = newMeasurement.DeviceId;
									itemToUpdate.SynchronizationTime = newMeasurement.SynchronizationTime;
									db.Update(itemToUpdate, typeof(DbMeasurement));
								}
							}
							else if(newMeasurement.Value != 0 || newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep)
							{
								db.Insert(newMeasurement, typeof(DbMeasurement));
							}
						}
					}
					else 
					{
						// This branch neither matches nor copies the subtype. An incoming reading
						// without a positive subtype therefore updates any row of its type with
						// the same window, and that row keeps its stored subtype.
						var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementStart=? and MeasurementEnd=?", newMeasurement.MeasurementTypeId.ToString(), newMeasurement.MeasurementStart, newMeasurement.MeasurementEnd);

						if(measurements.Count == 0)
						{
							db.Insert(newMeasurement, typeof(DbMeasurement));
						}
						else
						{
							var itemToUpdate = measurements.Where(item => (item.MeasurementStart - newMeasurement.MeasurementStart).TotalSeconds == 0 && (item.MeasurementEnd - newMeasurement.MeasurementEnd).TotalSeconds == 0).FirstOrDefault();

							if (itemToUpdate != null)
							{
								if(itemToUpdate.SynchronizationTime < newMeasurement.SynchronizationTime)
								{
									itemToUpdate.Value = newMeasurement.Value;
									itemToUpdate.DeviceId = newMeasurement.DeviceId;
									itemToUpdate.SynchronizationTime = newMeasurement.SynchronizationTime;
									db.Update(itemToUpdate, typeof(DbMeasurement));
								}
							}
							else if(newMeasurement.Value != 0 || newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep)
							{
								db.Insert(newMeasurement, typeof(DbMeasurement));
							}
						}
					}
				}
				db.Commit();
				db.Close();

				return true;
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				// Closing rolls the failed transaction back, so its locks don't outlive it.
				db?.Close();
			}
			return false;
		}

		public static List<DbMeasurement> GetMeasurementsFromStartDate(DateTime start)
		{
			var measurements = new List<DbMeasurement>();
			try
			{
				var db = new SQLiteConnection(connectionString);
				var query = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementStart>=?", start);
				measurements = query.ToList();
				db.Close();
			}
			catch(Exception e)
			{
			}
			return measurements;
		}

		public static List<DbMeasurement> GetDailySteps(DateTime date)
		{
			List<DbMeasurement> dailySteps = new List<DbMeasurement>();

			try
			{
				var db = new SQLiteConnection(connectionString);

				var type = (int)DBEnums.MeasurementType.Steps;
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", type.ToString());
				// A steps reading belongs to the day of its MeasurementEnd. The whole steps
				// history is read before this filter runs.
				dailySteps = measurements.Where(measurement => measurement.MeasurementEnd.Date == date.Date).ToList();
				db.Close();
			}
			catch(Exception e)
			{
			}
			return dailySteps;
		}

		public static List<DbMeasurement> GetDailyCalories(DateTime date)
		{
			List<DbMeasurement> dailyCalories = new List<DbMeasurement>();

			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Calories).ToString());
				// Calories here are grouped by the day of SynchronizationTime, not of
				// MeasurementEnd, so a reading synced after midnight lands on the sync day.
				dailyCalories = measurements.Where(measurement => measurement.SynchronizationTime.Date == date.Date).ToList();
				db.Close();
			}
			catch(Exception e)
			{
			}
			return dailyCalories;
		}

		public static List<DbMeasurement> GetDailyHydration(DateTime date)
		{
			List<DbMeasurement> dailyHydration = new List<DbMeasurement>();

			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Hydration).ToString());
				// Hydration uses the same sync-day rule as GetDailyCalories.
				dailyHydration = measurements.Where(measurement => measurement.SynchronizationTime.Date == date.Date).ToList();
				db.Close();
			}
			catch(Exception e)
			{
			}
			return dailyHydration;
		}

		public static List<DbMeasurement> GetAllWeightMeasurements()
		{
			List<DbMeasurement> weightMeasurements = new List<DbMeasurement>();

			try
			{
				var db = new SQLiteConnection(connectionString);
				weightMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Weight).ToString());
				db.Close();
			}
			catch(Exception e)
			{
			}
			return weightMeasurements;
		}

		public static void DeleteMeasurement(int id, DBEnums.MeasurementType type, DateTime date)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// The row is looked up by MeasurementId only; type and date are not checked
				// against it.
				var result = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementId=?", id.ToString()).ToList();
				var measurement = result.FirstOrDefault();
				if (measurement != null)
				{
					db.Delete(measurement);
				}
				// The total is refreshed for the type and date the caller gives, even when no row
				// matched. A mismatched pair therefore refreshes a different total from the one
				// the deleted row fed.
				SetDailyTotal(date, type, db);
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void DeleteMeasurementByType(DBEnums.MeasurementType measurementType, DateTime date)
		{
			var currentDate = date.Date;

			try
			{
				var db = new SQLiteConnection(connectionString);
				// Both bounds are the given day, so only that day's readings are deleted.
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and strftime('%Y-%m-%d',MeasurementEnd)>=? and strftime('%Y-%m-%d',MeasurementEnd)<=?",  
					((byte)measurementType).ToString(),currentDate.ToString ("yyyy-MM-dd"), currentDate.ToString ("yyyy-MM-dd")).ToList();
				// Daily totals are not refreshed after this delete. They change only when
				// SetDailyTotal or SetDailyTotalForTimeSpan next runs for that day.
				if (measurements != null)
				{
					foreach (var measurement in measurements)
					{
						db.Delete(measurement);
					}
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static DbMeasurement GetLastWeightMeasurement()
		{
			DbMeasurement weight = new DbMeasurement();
			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Weight).ToString());
				// FirstOrDefault replaces the new object with null when no weight is stored, so
				// callers can get null. Only a failed read keeps the empty DbMeasurement made
				// above.
				weight = measurements.OrderByDescending(item => item.SynchronizationTime).FirstOrDefault();
				db.Close();
			}
			catch (Exception e)
			{
			}
			return weight;
		}

		/// <summary>
		/// Walks sleep readings newest-first and keeps only an unbroken chain of 20-minute slots
		/// counting back from 23:39 (23:39, 23:19, 22:59, 22:39, ...). The chain stops at the first
		/// reading that is off-slot or has Value 255. Example: readings at 23:39, 23:19 and 22:39
		/// keep only the first two, because 22:59 is missing.
		/// </summary>
		private static List<DbDailyMeasurement> GetMidnightSleepMeasurements(List<DbMeasurement> sleepMeasurements)
		{
			// The list is sorted by MeasurementEnd, but each step below tests MeasurementStart
			// against the expected slot.
			sleepMeasurements = sleepMeasurements.OrderByDescending(item => item.MeasurementEnd).ToList();
			List<DbDailyMeasurement> newMeasurements = new List<DbDailyMeasurement>();
			// A full chain holds 71 points: 23:39 and 23:19, then three per hour from 22:59 down
			// to 00:19. After that lastHour becomes -1 and the walk ends.
			int lastHour = 23;
			int lastMinutes = 39;
			if (sleepMeasurements.Count > 0)
			{
				foreach (DbMeasurement measurement in sleepMeasurements)
				{
					// Both else branches end the walk, so one missing or off-slot reading cuts off
					// everything older than it.
					if (measurement.MeasurementStart.Hour == lastHour)
					{
						if (measurement.MeasurementStart.Minute == lastMinutes && measurement.Value < 255)
						{
							var newMeasurement = new DbDailyMeasurement()
							{
								SyncTime = measurement.MeasurementStart,
								Value = (float)measurement.Value,
								MeasurementType = measurement.MeasurementTypeId,
								MeasurementSubtype = measurement.MeasurementSubtypeId
							};
							newMeasurements.Add(newMeasurement);
							// Steps the expected minute 39 -> 19 -> 59 -> 39. The hour drops only
							// on the 19 -> 59 step, so each pass moves back exactly 20 minutes.
							switch (lastMinutes)
							{
								case 39:
									lastMinutes = 19;
									break;
								case 19:
									lastMinutes = 59;
									lastHour--;
									break;
								case 59:
									lastMinutes = 39;
									break;
							}

							if (lastHour < 0) 
							{
								break;
							}
						}
						else
						{
							break;
						}
					}
					else
					{
						break;
					}
				}
			}
	
			// Sorted back into ascending time so the caller can put these before today's readings
			// with AddRange and keep the whole list in time order.
			newMeasurements = newMeasurements.OrderBy(item => item.SyncTime).ToList();
			return newMeasurements;
		}

		/// <summary>
		/// Does the same work as GetSleepMeasurements but without the try/catch, so an exception
		/// reaches the caller.
		/// </summary>
		public static List<DbDailyMeasurement> GetSleepMeasurementsUnguarded(List<DbMeasurement> measurements, List<DbMeasurement> todaysMeasurements, DateTime currentDate, bool useStartTime = true)
		{
			List<DbDailyMeasurement> dailyMeasurements = new List<DbDailyMeasurement>();
			var measurementsToday = todaysMeasurements.OrderBy(item => item.MeasurementEnd).ToList();
			bool measurementDayAfter = false;
			var dayBefore = currentDate.Subtract(TimeSpan.FromDays(1)).Date;
			var yesterdaysMeasurements = measurements.Where(measurement =>
			measurement.MeasurementEnd.Date == dayBefore.Date).ToList();
			foreach (DbMeasurement measurement in measurementsToday)
			{
				// Follows GetSleepMeasurements statement for statement, including the 23:59 start
				// test on the earliest reading.
				if (measurementsToday.IndexOf(measurement) == 0 && measurement.Value < 255)
				{
					if (measurement.MeasurementStart.Hour == 23)
					{
						if (measurement.MeasurementStart.Minute == 59)
						{
							measurementDayAfter = true;
						}
					}
				}
				var newMeasurement = new DbDailyMeasurement()
				{
					MeasurementType = measurement.MeasurementTypeId,
					MeasurementSubtype = measurement.MeasurementSubtypeId,
					SyncTime = measurement.MeasurementEnd,
					Value = (float)measurement.Value
				};
				if (dailyMeasurements.Count == 0 && useStartTime)
				{
					newMeasurement.SyncTime = measurement.MeasurementStart;
				}
				dailyMeasurements.Add(newMeasurement);
			}
			if (measurementDayAfter) 
			{
				var newMeasurements = GetMidnightSleepMeasurements(
					yesterdaysMeasurements);
				newMeasurements.AddRange(dailyMeasurements);
				dailyMeasurements = newMeasurements;
			}
			return dailyMeasurements;
		}

		public static List<DbDailyMeasurement> GetDailyBasedMeasurements(int measurementType, DateTime date)
		{
			// The time of day on date is dropped, so any moment on the day gives the same result.
			var currentDate = date.Date;
			var dayAfter = currentDate.AddDays(1);
			var dayBefore = currentDate.Subtract(TimeSpan.FromDays(1));
			
			var dailyMeasurements = new List<DbDailyMeasurement>();

			try
			{
				var db = new SQLiteConnection(connectionString);
				// Fetches readings that end from the day before to the day after. The wider window
				// is needed so sleep can look one day back and one day ahead.
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and strftime('%Y-%m-%d',MeasurementEnd)>=? and strftime('%Y-%m-%d',MeasurementEnd)<=?",measurementType.ToString(),
					dayBefore.ToString ("yyyy-MM-dd"), dayAfter.ToString ("yyyy-MM-dd"));
				var measurementsForSelectedDay = measurements.Where(measurement =>
				measurement.MeasurementEnd.Date == currentDate).ToList();
				// measurementType is compared with the enum values cast to byte. Any type other
				// than these four falls past both branches and returns an empty list.
				if (measurementType == (byte)DBEnums.MeasurementType.Steps
				    || measurementType == (byte)DBEnums.MeasurementType.Hydration
				    || measurementType == (byte)DBEnums.MeasurementType.Calories)
				{
					// Steps, hydration and calories always come back as exactly 24 hourly buckets,
					// keyed by the hour of MeasurementEnd. Hours with no readings get Value 0.
					for (int hour = 0; hour < 24; hour++)
					{
						var hourlyMeasurements = measurementsForSelectedDay.Where(measuremnt =>
						measuremnt.MeasurementEnd.Hour == hour).ToList();
						float value = 0;
						if (hourlyMeasurements.Count > 0)
						{
							// Values are summed as stored and then cast to float.
							value = (float)hourlyMeasurements.Sum(measurment => measurment.Value);
						}
						var newMeasurement = new DbDailyMeasurement() { Hour = hour, MeasurementType = measurementType, Value = value };
						dailyMeasurements.Add(newMeasurement);
					}
					db.Close();
					// This branch closes the connection and returns early, so the handling below
					// applies only to sleep.
					return dailyMeasurements;
				}
				else if (measurementType == (byte)DBEnums.MeasurementType.Sleep)
				{
					// For sleep, readings that already belong to the next day's series are taken
					// out of this day. One today-point is removed for each next-day point whose
					// time is at most 20 minutes after it. This stops a night that spans two days
					// from being counted twice.
					dailyMeasurements = GetSleepMeasurements(measurements, measurementsForSelectedDay, currentDate);
					var dayAfterMeasurements = measurements.Where(measurement =>
					measurement.MeasurementEnd.Date == dayAfter.Date).ToList();
					// For the next day, useStartTime is false, so every next-day point is stamped
					// at its MeasurementEnd. Its own midnight lookup reaches back into this day,
					// which is where the overlap comes from.
					var measurementsDayAfter = GetSleepMeasurements(measurements, dayAfterMeasurements, dayAfter, false);
					foreach (var measurement in measurementsDayAfter)
					{
						// dailyMeasurements is in ascending time here, so the first match is the
						// earliest point no more than twenty minutes before the next-day point.
						// Example: a next-day point at 00:10 removes the earliest today point at
						// or after 23:50.
						var item = dailyMeasurements.Where(x => x.SyncTime.AddMinutes(20) >= measurement.SyncTime).FirstOrDefault();
						if (item != null)
						{
							dailyMeasurements.Remove(item);
						}
					}
					dailyMeasurements = dailyMeasurements.OrderBy(item => item.SyncTime).ToList();
					var result = new List<DbDailyMeasurement>();
					// Fills gaps between consecutive sleep points with Value -1 placeholders, one
					// for each missing 20-minute slot. Example: points 80 minutes apart give parts
					// = 4, so 3 fillers are added. Callers count only Value != -1 when they add up
					// sleep minutes, so the fillers add 0.
					for (int i = 0; i < dailyMeasurements.Count - 1; i++)
					{
						result.Add(dailyMeasurements[i]);
						// The gap is truncated to whole minutes before dividing, and parts counts
						// whole 20-minute steps. Example: 59 minutes gives parts 2 and one filler;
						// 39 minutes gives parts 1 and no filler.
						var subtract = (int)(dailyMeasurements[i + 1].SyncTime - dailyMeasurements[i].SyncTime).TotalMinutes;
						var parts = subtract / 20;
						if (parts > 1)
						{
							for (int j = 1; j < parts; j++)
							{
								// Each filler copies type, subtype and hour from the point before
								// it and is stamped five minutes after that point, so all fillers
								// of one gap share one timestamp.
								result.Add(new DbDailyMeasurement() 
								                              { 
								                              		MeasurementType = dailyMeasurements[i].MeasurementType,
																	MeasurementSubtype= dailyMeasurements[i].MeasurementSubtype,
																	Hour = dailyMeasurements[i].Hour,
								                              		SyncTime = dailyMeasurements[i].SyncTime.AddMinutes(5),
								                              		Value=-1
								});
							}
						}
					}
					// The loop stops before the last point, which has no following point to fill
					// toward, so that point is added here. A single point still comes out as a
					// one-item list.
					if (dailyMeasurements.Count > 0)
					{
						result.Add(dailyMeasurements.ElementAt(dailyMeasurements.Count-1));
					}
					dailyMeasurements = result;				
				}
				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return dailyMeasurements;
		}

		/// <summary>
		/// Builds all the day's values and percentages against goals. A null goals returns an empty
		/// progress. Steps, activity and nutrition percentages can go past 100;
		/// GetAverageScoreFromDailyProgress caps them.
		/// </summary>
		public static DbDailyProgress GetDailyProgress(DateTime date, DbGoalValues goals, List<DbDailyMeasurement> sleepMoves = null)
		{
			DbDailyProgress progress = new DbDailyProgress();
			if (goals == null)
			{
				return progress;
			}

			// Steps are read once here and reused below for activity.
			var stepsMeasures = GetDailySteps(date);
			var stepsValue = stepsMeasures.Sum(item => item.Value);

			if (goals.StepsGoal != 0)
			{
				// Steps percent is computed in decimal and then truncated. Example: 7,450 steps
				// against a 10,000 goal gives 74.
				var stepsPercent = (stepsValue * 100) / goals.StepsGoal;
				progress.StepsPercent = (int)stepsPercent;
			}
			progress.StepsValue = (int)stepsValue;

			List<DbDailyMeasurement> sleepMoveMeasures = new List<DbDailyMeasurement>();
			if (sleepMoves != null)
			{
				// Passing sleepMoves lets a caller reuse a sleep series it has already built;
				// otherwise the full three-day sleep assembly runs again.
				sleepMoveMeasures = sleepMoves;
			}
			else
			{
				sleepMoveMeasures = GetDailyBasedMeasurements((byte)DBEnums.MeasurementType.Sleep, date);
			}
			int sleepValue = 0;
			if (sleepMoveMeasures != null && sleepMoveMeasures.Count > 0)
			{
				var moveCount = sleepMoveMeasures.Count(item => item.Value != -1);
				sleepValue = moveCount * 20;
			}
			if (goals.SleepTimeGoal != 0)
			{
				// Example: 24 real points give 480 minutes. Against a 420-minute goal that is
				// 114.28, truncated to 114.
				var sleepPercent = (sleepValue * 100d) / goals.SleepTimeGoal;
				progress.SleepTimePercent = (int)sleepPercent;
			}
			progress.SleepTimeValue = sleepValue;

			// The hydration series is 24 hourly buckets grouped by MeasurementEnd, unlike
			// GetDailyHydration, which groups by sync day.
			var hydrationMeasures = GetDailyBasedMeasurements((byte)DBEnums.MeasurementType.Hydration, date);
			if (hydrationMeasures != null)
			{
				var hydrationValue = hydrationMeasures.Sum(item => item.Value);
                if (goals.HydrationGoal != 0)
				{
                    // Both values are changed to imperial units before the ratio is taken, and
                    // then rounded. Example: 1,500 against a 2,000 goal gives 75.
                    var dailyHydration = MeasurementsHelper.GetImperialHydrationNumber(hydrationValue) * 100d / MeasurementsHelper.GetImperialHydrationNumber(goals.HydrationGoal);
                    progress.HydrationPercent = (int)Math.Round(dailyHydration);
				}
				progress.HydrationValue = (int)hydrationValue;
			}
			else
			{
				progress.HydrationValue = 0;
			}

			DBUser user = GetCurrentUser();
			// Used only when there is no user: age 1 and male are the fallback inputs for the
			// built-in nutrition targets.
			int age = 1;
			bool gender = true;
			if (user != null)
			{
				age = user.Age;
				gender = user.Gender == (int)DBEnums.Gender.Male;
			}
			float grainGoal;
			float vegetableGoal;
			float dairyGoal;
			float proteinGoal;  
			float fruitGoal;
			if (GlobalBundle.IsNutritionGoalsSet)
			{
				// When the nutrition flag is set, the five targets come from goals. Those are
				// themselves 0 unless GetGoalValuesForDate saw the same flag set.
				grainGoal = goals.NutritionGrainGoal;
				vegetableGoal = goals.NutritionVegetableGoal;
				dairyGoal = goals.NutritionDairyGoal;
				proteinGoal = goals.NutritionProteinGoal;
                fruitGoal = goals.NutritionFruitGoal;
			}
            else
			{
				// Without set goals, the targets come from CommonBusiness using the profile's
				// gender and age; dairy depends on age alone.
				grainGoal = GalriVel.CommonBusiness.GrainsTarget(gender, age);
				vegetableGoal = GalriVel.CommonBusiness.VegetablesTarget(gender, age);
				dairyGoal = GalriVel.CommonBusiness.DairyTarget(age);
                proteinGoal = GalriVel.CommonBusiness.ProteinsTarget(gender, age);
				fruitGoal = GalriVel.CommonBusiness.FruitsTarget(gender, age);
			}

			// Each food group is summed over the readings synced on this day, through
			// GetDailyNutritionSubtype, which returns an empty list rather than null on failure.
			var grainsMeasures = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Grains);
			float grainsValue = 0;
			if (grainsMeasures != null)
			{
				grainsValue = (float)grainsMeasures.Sum(item => item.Value);
			}

			var fruitsMeasures = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Fruits);
            // Unlike the other nutrition groups, fruits are summed without a null check.
            var fruitsValue = (float)fruitsMeasures.Sum(item => item.Value);
			var dairyMeasures = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Dairy);
			float dairyValue = 0;
			if (dairyMeasures != null)
			{
				dairyValue = (float)dairyMeasures.Sum(item => item.Value);
			}
			var vegetablesMeasures = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Vegetables);
			float vegetablesValue = 0;
			if (vegetablesMeasures != null)
			{
				vegetablesValue = (float)vegetablesMeasures.Sum(item => item.Value);
			}
			var proteinsMeasures = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Proteins);
			float proteinsValue = 0;
			if (proteinsMeasures != null)
			{
				proteinsValue = (float)proteinsMeasures.Sum(item => item.Value);
			}
			// Nutrition is one combined percentage across all five food groups: total servings *
			// 100 / total target. Example: 9 servings against a target of 12 gives 75. Value and
			// Percent hold the same number.
			progress.NutritionValue = (int)Math.Round(((grainsValue + fruitsValue + dairyValue + vegetablesValue + proteinsValue) * 100d) / 
			(grainGoal + fruitGoal + dairyGoal + vegetableGoal + proteinGoal));
			progress.NutritionPercent = progress.NutritionValue;

			// Active minutes come from the steps epochs already loaded, not from a second query.
			var activityMeasurements = stepsMeasures;
			if (activityMeasurements != null && activityMeasurements.Count > 0)
			{
				var activityMeasurementsSum = activityMeasurements.Count (item => item.Value >= GalriVel.Global.MigStepsPerTimeEpoch);
				var activityValue = activityMeasurementsSum * 20;
				if (goals.ActivityGoal != 0) {
					// Example: 9 epochs at or above the threshold give 180 minutes. Against a
					// 150-minute goal that is 120, left uncapped.
					var activityPercent = (activityValue * 100d) / goals.ActivityGoal;
					progress.ActivityPercent = (int)activityPercent;
				}
				progress.ActivityValue = activityValue;
			}

			// Weight is shown as a value only; it never gets a percentage.
			var weightMeasurement = GetLastWeightForDate(date);
			progress.WeightPercent = 0;
			progress.WeightValue = (float)weightMeasurement.Value;

			// Calories come as 24 hourly buckets grouped by MeasurementEnd, the same day rule as
			// steps.
			var caloriesMeasurements = GetDailyBasedMeasurements((byte)DBEnums.MeasurementType.Calories, date);
			if (caloriesMeasurements != null && caloriesMeasurements.Count > 0)
			{
				int caloriesValue = (int)caloriesMeasurements.Sum(item => item.Value);
				if (goals.CaloriesBurnedGoal != 0)
				{
					// Example: 1,800 calories against a 2,400 goal gives 75.
					progress.CaloriesPercent = (int)((caloriesValue * 100d) / goals.CaloriesBurnedGoal);
				}
				progress.CaloriesBurnedValue = caloriesValue;
			}

			return progress;
		}

		/// <summary>
		/// Gets the general daily progress display values.
		/// </summary>
		/// <returns>The general daily progress display values.</returns>
		/// <param name="date">Date.</param>
		public static DbDailyProgress GetDailyProgress(DateTime date)
		{
			// Goals are read fresh from the database on every call, so this overload opens many
			// short connections in turn. SetDailyTotal goes through it.
			var goals = GetGoalValuesForDate (date);

			return GetDailyProgress (date, goals);
		}

		/// <summary>
		/// Builds the Sunday-to-Saturday week that contains date. Days after date are included as
		/// well. Index i holds the day whose DayOfWeek is i.
		/// </summary>
		public static List<DbDailyMeasurement> GetWeeklyProgress(DateTime date, DBEnums.MeasurementType type)
		{
			var dailyPercents = new List<DbDailyMeasurement>();
			try
			{
				// Example for a Wednesday: DayOfWeek is 3, so the first loop adds Sunday to
				// Wednesday and the second adds Thursday to Saturday, seven days in all. Each day
				// keeps date's time of day.
				int currentDayWeekNumber = (int)date.DayOfWeek;

				List<DateTime> weekDays = new List<DateTime>();

				for (int i = 0; i <= currentDayWeekNumber; i++)
				{
					var weekDay = date.AddDays(-(currentDayWeekNumber - i));
					weekDays.Add(weekDay);
				}
				for (int i = 1; i < 7 - currentDayWeekNumber; i++)
				{
					var weekDay = date.AddDays(i);
					weekDays.Add(weekDay);
				}
				foreach (var day in weekDays)
				{
					if (type != DBEnums.MeasurementType.Activity && type != DBEnums.MeasurementType.Weight)
					{
						// Each day goes through the full GetDailyBasedMeasurements, so sleep days
						// also look one day back and one day ahead.
						var dailyValues = GetDailyBasedMeasurements((byte)type, day);
						float sum = 0;
						if (type == DBEnums.MeasurementType.Sleep)
						{
							var movingSum = 0;
							if (dailyValues.Count > 0)
							{
								var moveCount = dailyValues.Count(item => item.Value != -1);
								movingSum = moveCount * 20;
							}
							sum = movingSum;
						}
						else
						{
							// For the hourly types this sums the 24 buckets; ListCurrent keeps the
							// buckets themselves for callers.
							sum = dailyValues.Sum(item => item.Value);
						}
						var dailyProgress = new DbDailyMeasurement()
						{
							Value = sum,
							SyncTime = day,
							MeasurementType = (byte)type,
							ListCurrent = dailyValues,
						};
						dailyPercents.Add(dailyProgress);
					}
					else if (type == DBEnums.MeasurementType.Activity)
					{
						// Activity days are counted from steps epochs at or above the threshold,
						// 20 minutes each, as in GetDailyProgress.
						var dailySteps = GetDailySteps(day);
						var result = 0;
						if (dailySteps.Count > 0)
						{
							var movingValues = dailySteps.Count(item => item.Value >= GalriVel.Global.MigStepsPerTimeEpoch);
							result = (movingValues) * 20;
						}
						var dailyProgress = new DbDailyMeasurement()
						{
							Value = result,
							SyncTime = day,
							MeasurementType = (byte)type
						};
						dailyPercents.Add(dailyProgress);
					}
                    else if (type == DBEnums.MeasurementType.Weight)
					{
						// A weight point's SyncTime comes from the reading itself, so for a day
						// that used a found reading it is that reading's time rather than the day.
						var weight = GetLastWeightForDate(day);
						var dailyProgress = new DbDailyMeasurement()
						{
							Value = (float)weight.Value,
							SyncTime = weight.SynchronizationTime,
							MeasurementType = weight.MeasurementTypeId
						};
						dailyPercents.Add(dailyProgress);
					}


				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return dailyPercents;
		}

		/// <summary>
		/// Divides by the number of days returned, which is 7 unless an exception cut the list
		/// short. An empty list gives NaN.
		/// </summary>
		public static float GetWeeklyAverage(DateTime date, DBEnums.MeasurementType type)
		{
			var progresses = GetWeeklyProgress(date, type);
			var sumOfProgresses = progresses.Sum(item => item.Value);
			// Example: day values 0, 0, 60, 120, 0, 30 and 0 sum to 210, which divided by 7 gives
			// 30.
			return sumOfProgresses / progresses.Count;
		}

		public static decimal GetPersonalAverage(DBEnums.MeasurementType type)
		{
			decimal result = 0;
			try
			{
				var db = new SQLiteConnection(connectionString);
				// Averages every stored daily total of this type, zero days included.
				var query = db.Query<Wrapper>("Select avg(DailyTotal) as 'Value',Count(*) as 'Count' FROM DBDailyTotal Where MeasurementTypeId=?", ((byte)type).ToString());
				// Returns 0 when the query yields no row or fails.
				var measurement = query.FirstOrDefault();
				if (measurement != null)
				{
					result = measurement.Value;
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
			return result;
		}

		/// <summary>
		/// For weight, the best value is the heaviest reading. The profile weight counts as a
		/// reading dated at registration, so a heavier profile weight wins.
		/// </summary>
		public static DBDailyTotal GetPersonalBest(DBEnums.MeasurementType type)
		{
			DBDailyTotal result = new DBDailyTotal { MeasurementTypeId = (byte)type };
			try
			{
				var db = new SQLiteConnection(connectionString);
				if (type != DBEnums.MeasurementType.Weight)
				{
					// SQLite returns the Date of the row that has the max value when the query has
					// a single max().
					var query = db.Query<Wrapper>("Select max(DailyTotal) as 'Value',Date as 'Date' FROM DBDailyTotal Where MeasurementTypeId=?", ((byte)type).ToString());
					var best = query.FirstOrDefault();
					if (best != null)
					{
						result.DailyTotal = (float)best.Value;
						// The stored Date comes back as text and is parsed with
						// Convert.ToDateTime, so it keeps whatever time of day was stored with the
						// row.
						result.Date = Convert.ToDateTime (best.Date);
					}
				}
				else
				{
					var measurements = GetAllWeightMeasurements().ToList();
					// DefaultIfEmpty(0) keeps Max from throwing when there are no weight readings.
					// Ties go to the first matching row in query order.
					var best = measurements.Select(item => item.Value).DefaultIfEmpty(0).Max();
					var wrapper = measurements.Where(item => item.Value == best).FirstOrDefault();
					if (wrapper != null)
					{
						result.DailyTotal = (float)wrapper.Value;
						result.Date = wrapper.MeasurementEnd;
					}
				}

				if (type == DBEnums.MeasurementType.Weight)
				{
					var currentUser = GetCurrentUser();
					// GetCurrentUser returns an empty profile rather than null, so a missing
					// profile has Weight 0 and never replaces a reading.
					if(result.DailyTotal < (float)currentUser.Weight)
					{
						result.DailyTotal = (float)currentUser.Weight;
						result.Date = currentUser.RegistrationDate;
					}
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
			return result;
		}

		public static DBDailyTotal GetPersonalLowestResult(DBEnums.MeasurementType type)
		{
			DBDailyTotal result = new DBDailyTotal { MeasurementTypeId = (byte)type };
			try
			{
				var db = new SQLiteConnection(connectionString);
				if (type != DBEnums.MeasurementType.Weight)
				{
					var query = db.Query<Wrapper>("Select min(DailyTotal) as 'Value',Date as 'Date' FROM DBDailyTotal Where MeasurementTypeId=?", ((byte)type).ToString());
					var best = query.FirstOrDefault();
					if (best != null)
					{
						result.DailyTotal = (float)best.Value;
						result.Date = Convert.ToDateTime (best.Date);
					}
				}
				else
				{
					var measurements = GetAllWeightMeasurements().ToList();
					// With no weight readings, Min gives 0, no row matches, and DailyTotal stays
					// 0.
					var best = measurements.Select(item => item.Value).DefaultIfEmpty(0).Min();
					var wrapper = measurements.Where(item => item.Value == best).FirstOrDefault();
					if (wrapper != null)
					{
						result.DailyTotal = (float)wrapper.Value;
						result.Date = wrapper.MeasurementEnd;
					}
				}

				if (type == DBEnums.MeasurementType.Weight)
				{
					var currentUser = GetCurrentUser();
					// A lighter profile weight replaces the lowest reading. With no readings
					// DailyTotal is 0, so a positive profile weight never replaces it and the
					// result reads 0.
					if(result.DailyTotal > (float)currentUser.Weight)
					{
						result.DailyTotal = (float)currentUser.Weight;
						result.Date = currentUser.RegistrationDate;
					}
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
			return result;
		}

		public static int GetTrackRate(DBEnums.MeasurementType type)
		{
			int result = 0;
			try
			{
				var db = new SQLiteConnection(connectionString);
				// Counts the distinct stored dates that have a positive total. Rows with the same
				// calendar day but different times are counted separately.
				var query = db.Query<Wrapper>("Select Count(*) as 'Count' FROM (Select * FROM DBDailyTotal Where MeasurementTypeId=? and DailyTotal>0 group by Date)", ((byte)type).ToString());
				var count = query.FirstOrDefault();
				if (count != null)
				{
					result = count.Count;
				}

				db.Close();
			}
			catch (Exception e)
			{
			}
			return result;
		}

		/// <summary>
		/// Mean of the enabled goals' percentages, each capped at 100, then rounded. Example: sleep
		/// 120 and steps 50 give (100+50)/2 = 75. With no goals enabled the result is 0.
		/// </summary>
		public static int GetAverageScoreFromDailyProgress(DbDailyProgress dailyProgress, DbGoalSettings goalSettings)
		{
			int totalScore = 0;
			int goalsCount = 0;
			if (goalSettings.IsSleepGoalOn)
			{
				goalsCount++;
				totalScore += dailyProgress.SleepTimePercent <= 100 ? dailyProgress.SleepTimePercent : 100;
			}
			if (goalSettings.IsHydrationGoalOn)
			{
				goalsCount++;
				totalScore += dailyProgress.HydrationPercent <= 100 ? dailyProgress.HydrationPercent : 100;
			}
			if (goalSettings.IsActivityGoalOn)
			{
				goalsCount++;
				totalScore += dailyProgress.ActivityPercent <= 100 ? dailyProgress.ActivityPercent : 100;
			}
			if (goalSettings.IsStepsGoalOn)
			{
				goalsCount++;
				totalScore += dailyProgress.StepsPercent <= 100 ? dailyProgress.StepsPercent : 100;
			}
			if (goalSettings.IsCaloriesGoalOn)
			{
				goalsCount++;
				totalScore += dailyProgress.CaloriesPercent <= 100 ? dailyProgress.CaloriesPercent : 100;
			}
			// Nutrition joins the average when GlobalBundle.IsNutritionGoalsSet is true, not
			// through any flag in goalSettings.
			if (GlobalBundle.IsNutritionGoalsSet) {
				goalsCount++;
				totalScore += dailyProgress.NutritionPercent <= 100 ? dailyProgress.NutritionPercent : 100;
			}
			// Math.Round on decimal rounds halves to the even neighbour. Example: 250 over 4 goals
			// is 62.5, which gives 62; 254 over 4 is 63.5, which gives 64.
			if (goalsCount != 0)
				return (int)Math.Round((decimal)totalScore / goalsCount, 0);
			else return 0;
		}
		#endregion

		#region DbFriend CRUD methods

		/// <summary>
		/// position is the row's index in the order returned by the query, not a key. A position
		/// past the end adds a new row.
		/// </summary>
		public static void InsertOrUpdateFriend(DbFriend newFriend, int position)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var friends = db.Query<DbFriend>("SELECT * FROM DbFriend");

				// Example: with 3 stored friends, positions 0 to 2 update in place, and 3 or more
				// append a row.
				if (friends.Count == 0 || friends.Count <= position)
				{
					db.Insert(newFriend, typeof(DbFriend));
				}
				else
				{
					var dbFriend = friends[position];
					// Four fields are copied, UserId among them, so an update at a position can
					// change which user that row points to.
					dbFriend.ProfileName = newFriend.ProfileName;
					dbFriend.UserPicThumbnail = newFriend.UserPicThumbnail;
					dbFriend.RelationshipToUser = newFriend.RelationshipToUser;
					dbFriend.UserId = newFriend.UserId;
					db.Update(dbFriend, typeof(DbFriend));
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static List<DbFriend> GetFriends()
		{
			var documents = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
			var dbPath = System.IO.Path.Combine (documents, dbName);
			if(!File.Exists(dbPath))
			{
				return null;
			}

			var dbFriends = new List<DbFriend>();
			try
			{
				var db = new SQLiteConnection(connectionString);
				dbFriends = db.Query<DbFriend>("SELECT * FROM DbFriend");
				// Returns null, not an empty list, when the database file is missing; callers must
				// check for it.
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dbFriends;
		}

		public static void DeleteFriendWithServiceId (int id)
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				// Matched on UserId, the service id, and not on the row's local key.
				var result = db.Query<DbFriend>("SELECT * FROM DbFriend WHERE UserId = ?", id.ToString()).ToList();
				// First throws when nothing matches; the catch swallows it, so the delete does
				// nothing.
				var friend = result.First();
				if (friend != null)
				{
					db.Delete(friend);
				}
				db.Close();
			}
			catch(Exception e)
			{
			}
		}

		public static DbFriend GetFriendWithServiceId (int id)
		{
			var f = new DbFriend();
			try{
				var db  = new SQLiteConnection(connectionString);
				var result = db.Query<DbFriend>("SELECT * FROM DbFriend WHERE UserId = ?", id.ToString()).ToList();
				// If nothing matches, the empty DbFriend made above is returned.
				f = result.First();
				db.Close();
			}
			catch(Exception e){
			}
			return f;
		}

		public static void DeleteAndInsertFriendsInDB(List<DbFriend> friends)
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				var friendsFromDb = db.Query<DbFriend>("SELECT * FROM DbFriend");
				// Wipes the table and refills it in two steps. An exception in InsertAll after the
				// wipe leaves the table empty.
				if (friendsFromDb != null)
				{
					db.DeleteAll<DbFriend>();
				}
				db.InsertAll(friends);
				db.Close();
			}
			catch(Exception e){
			}
		}

		public static void InsertFriend (DbFriend newFriend)
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				// Plain insert with no duplicate check on UserId.
				db.Insert(newFriend, typeof(DbFriend));
				db.Close();
			}
			catch(Exception e)
			{
			}
		}

		#endregion

		#region DbTeams CRUD methods

		public static void InsertOrUpdateTeam(DbMiniGroup newTeam, int position)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var teams = db.Query<DbMiniGroup>("SELECT * FROM DbMiniGroup");

				// Same positional rule as InsertOrUpdateFriend: a position at or past the row
				// count appends.
				if (teams.Count == 0 || teams.Count <= position)
				{
					db.Insert(newTeam, typeof(DbMiniGroup));
				}
				else
				{
					var dbTeam = teams[position];
					// Four fields are copied. The stored GroupId stays, so the row keeps its
					// identity.
					dbTeam.Name = newTeam.Name;
					dbTeam.MembersCount = newTeam.MembersCount;
					dbTeam.GroupPicThumbnail = newTeam.GroupPicThumbnail;
					dbTeam.GoalTypes = newTeam.GoalTypes;
					db.Update(dbTeam, typeof(DbMiniGroup));
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void InsertTeams(List<DbMiniGroup> teams)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// Appends to whatever is stored; nothing is cleared first, unlike
				// DeleteAndInsertTeamsInDB.
				db.InsertAll(teams);
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void InsertTeam (DbMiniGroup newTeam)
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				db.Insert(newTeam, typeof(DbMiniGroup));
				db.Close();
			}
			catch(Exception e)
			{
			}
		}

		public static List<DbMiniGroup> GetTeams()
		{
			var documents = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
			var dbPath = System.IO.Path.Combine (documents, dbName);
			// Returns null when the file is missing, the empty list when the read fails, and the
			// stored teams otherwise.
			if(!File.Exists(dbPath))
			{
				return null;
			}

			var dbTeams = new List<DbMiniGroup>();
			try
			{
				var db = new SQLiteConnection(connectionString);
				dbTeams = db.Query<DbMiniGroup>("SELECT * FROM DbMiniGroup");
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dbTeams;
		}

		public static void DeleteTeams ()
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				var resultFordelete = db.Query<DbMiniGroup>("SELECT * FROM DbMiniGroup");
				if (resultFordelete != null)
				{
					db.DeleteAll<DbMiniGroup>();
				}
				db.Close();
			}
			catch(Exception e)
			{
			}
		}

		public static void DeleteTeam (string groupId)
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				var resultFordelete = db.Query<DbMiniGroup>("SELECT * FROM DbMiniGroup WHERE GroupId = ?", groupId).ToList();
				// First throws when no team has this GroupId. The catch swallows it and nothing is
				// deleted.
				var teamToDelete = resultFordelete.First();
				if (teamToDelete != null)
				{
					db.Delete(teamToDelete);
				}
				db.Close();
			}
			catch(Exception e)
			{
			}
		}

		public static void DeleteAndInsertTeamsInDB(List<DbMiniGroup> teams)
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				var teamsFromDb = db.Query<DbMiniGroup>("SELECT * FROM DbMiniGroup");
				if (teamsFromDb != null)
				{
					db.DeleteAll<DbMiniGroup>();
				}
				db.InsertAll(teams);
				db.Close();
			}
			catch(Exception e)
			{
			}
		}

		public static void ReduceTeamMemberCount(int groupId, int numberToReduce)
		{
			var object_to_update = new DbMiniGroup();
			try{
				var db  = new SQLiteConnection(connectionString);
				// groupId is bound as text and matched against GroupId, the same column DeleteTeam
				// matches with a string.
				var result = db.Query<DbMiniGroup>("SELECT * FROM DbMiniGroup WHERE GroupId = ?", groupId.ToString()).ToList();
				object_to_update = result.First();
				if (object_to_update != null)
				{
					// The count can go negative, because nothing stops it at zero.
					object_to_update.MembersCount -= numberToReduce;
					// Update writes the whole row back through its primary key.
					db.Update(object_to_update);
				}
				db.Close();
			}
			catch(Exception e)
			{
			}
		}
		#endregion

		#region DbNotification CRUD methods

		public static void InsertOrUpdateNotification(DbNotification newNotification, int position)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var notifications = db.Query<DbNotification>("SELECT * FROM DbNotification");

				// Same positional rule as the friend and team writers.
				if (notifications.Count == 0 || notifications.Count <= position)
				{
					db.Insert(newNotification, typeof(DbNotification));
				}
				else
				{
					var dbNotification = notifications[position];
					dbNotification.TimeText = newNotification.TimeText;
					// NotificationID is overwritten as well, so updating a position can make that
					// row stand for a different service notification.
					dbNotification.NotificationID = newNotification.NotificationID;
					dbNotification.AddedOn = newNotification.AddedOn;
					dbNotification.Text = newNotification.Text;
					dbNotification.NotificationTypeID = newNotification.NotificationTypeID;
					dbNotification.CallbackParams = newNotification.CallbackParams;
					dbNotification.Thumbnail = newNotification.Thumbnail;
					dbNotification.PosterUserID = newNotification.PosterUserID;
					dbNotification.PosterPopulationID = newNotification.PosterPopulationID;
					dbNotification.PosterPharmacyID = newNotification.PosterPharmacyID;
					dbNotification.TargetUserID = newNotification.TargetUserID;
					dbNotification.TargetPopulationID = newNotification.TargetPopulationID;
					dbNotification.TargetPopulationAdmins = newNotification.TargetPopulationAdmins;
					dbNotification.TargetAll = newNotification.TargetAll;
					dbNotification.TargetApp = newNotification.TargetApp;

					db.Update(dbNotification, typeof(DbNotification));
				}
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void InsertNotification(DbNotification newNotification)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				db.Insert(newNotification, typeof(DbNotification));
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void InsertNotifications(List<DbNotification> notifications)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				db.InsertAll(notifications);
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void DeleteAndInsertNotificationsInDB(List<DbNotification> notifications)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				var notificationsFromDb = db.Query<DbNotification>("SELECT * FROM DbNotification");
				if (notificationsFromDb != null)
				{
					db.DeleteAll<DbNotification>();
				}
				db.InsertAll(notifications);
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static void DeleteNotification(int notifId)
		{
			try{
				var db  = new SQLiteConnection(connectionString);

				// NotifId is the local row id; DeleteNotificationWithServiceId matches on
				// NotificationID, the service's id, instead.
				var result = db.Query<DbNotification>("SELECT * FROM DbNotification WHERE NotifId = ?", notifId.ToString()).ToList();
				var notificationToDelete = result.FirstOrDefault();
				if (notificationToDelete != null)
				{
					db.Delete(notificationToDelete);
				}
				db.Close();
			}
			catch(Exception e)
			{
			}
		}

		public static void DeleteNotificationWithServiceId (long id)
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				DbNotification notificationToDelete = null;
				// Only the first match is deleted; other rows with the same NotificationID stay.
				var result = db.Query<DbNotification>("SELECT * FROM DbNotification WHERE NotificationID = ?", id.ToString()).ToList();
				if (result.Count > 0)
				{
					notificationToDelete = result.First();
				}
				if (notificationToDelete != null)
				{
					db.Delete(notificationToDelete);
				}
				db.Close();
			}
			catch(Exception e)
			{
			}
		}

		public static List<DbNotification> GetNotifications()
		{
			var documents = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal);
			var dbPath = System.IO.Path.Combine (documents, dbName);
			if(!File.Exists(dbPath))
			{
				return null;
			}

			var dbNotifications = new List<DbNotification>();
			try
			{
				var db = new SQLiteConnection(connectionString);
				dbNotifications = db.Query<DbNotification>("SELECT * FROM DbNotification");
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dbNotifications;
		}

		public static void DeleteNotifications ()
		{
			try{
				var db  = new SQLiteConnection(connectionString);

				var result = db.Query<DbNotification>("SELECT * FROM DbNotification");
				// The query only decides whether DeleteAll runs, and any returned list, even an
				// empty one, lets it run.
				if (result != null)
				{
					db.DeleteAll<DbNotification>();
				}
				db.Close();
			}
			catch(Exception e)
			{
			}
		}
		#endregion

		#region Database interact methods

		/// <summary>
		/// Takes the start of the row with the highest MeasurementId, which is the latest inserted
		/// and not necessarily the earliest in time. With no rows, returns defaultResult or now.
		/// </summary>
		public static DateTime GetEarliestMeasurementTime (DateTime? defaultResult = null)
		{
			try
			{
				var db  = new SQLiteConnection(connectionString);
				var result = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement ORDER BY MeasurementId DESC LIMIT 1");
				if (result != null && result.Count != 0)
				{
					db.Close();
					return result.First().MeasurementStart;
				}
				else
				{
					db.Close();
				}
			}
			catch(Exception e)
			{
			}
			// With no rows or a failed read, a null defaultResult gives DateTime.Now at the moment
			// of return.
			return defaultResult.GetValueOrDefault(DateTime.Now);
		}

		#endregion

		#region Weekly data stuff
		/// <summary>
		/// Works out the chosen week and the week before it from one full read of the three tables,
		/// and closes the connection before any calculation. Goal arrays are indexed by day
		/// position, starting with index 0 for startDate.
		/// </summary>
		public static WeeklyDisplayData GetWeeklyDisplayData(DateTime startDate)
		{
			var weeklyData = new WeeklyDisplayData();
			try
			{
				var db = new SQLiteConnection(connectionString);
				// All goals and every stored measurement of every type are read at once, so memory
				// use grows with the whole history.
				var goals = db.Query<DbGoal>("SELECT * FROM DbGoal");
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement");
				var settings = db.Query<DbGoalSettings>("SELECT * FROM DbGoalSettings");
				// The connection is closed before any processing, but GetLastWeightForDate below
				// still opens one connection per day.
				db.Close();

				var goalSettings = settings.Count > 0 ? settings[0] : new DbGoalSettings ();
				// ProcessGoals throws when a goal is switched on but has no DbGoal row. That
				// exception is caught below, the display list stays empty, and the all-zero
				// fallback week is returned.
				var activityGoals = ProcessGoals (goalSettings, goals, DBEnums.GoalType.Activity);
				var caloriesGoals = ProcessGoals (goalSettings, goals, DBEnums.GoalType.CalorieBurn);
				var hydrationGoals = ProcessGoals (goalSettings, goals, DBEnums.GoalType.Hydration);
				var sleepGoals = ProcessGoals (goalSettings, goals, DBEnums.GoalType.Sleep);
				var stepsGoals = ProcessGoals (goalSettings, goals, DBEnums.GoalType.Steps);
				var weightGoals = ProcessGoals (goalSettings, goals, DBEnums.GoalType.Weight);
				// With no readings at all, returns seven zero-valued days starting today, not
				// startDate.
				if (measurements.Count == 0)
				{
					List<DailyDisplayData> displayDatas = new List<DailyDisplayData>();
					for (int i = 0; i < 7; i++)
					{
						// weightGoals holds the same value at every index, so index 0 serves each
						// day.
						displayDatas.Add(
							new DailyDisplayData()
							{
								Activity = new DailyActivity(activityGoals[i], 0),
								Calories = new DailyCalories(caloriesGoals[i], 0),
								dayOfWeek = DateTime.Today.AddDays(i),
								Hydration = new DailyHydration(hydrationGoals[i], 0),
								Sleep = new DailySleep(sleepGoals[i], 0),
								Steps = new DailySteps(stepsGoals[i], 0),
								Weight = new DailyWeight(weightGoals[0], 0)
							}
						);   							
					}
					return new WeeklyDisplayData() { DisplayData = displayDatas };
				}

				var dates = new List<DateTime>();
				for (int i = 0; i < 7; i++)
				{
					var intermediate = startDate.AddDays(i);
					// Each date is the calendar day at midnight, so the time of day on startDate
					// is dropped.
					dates.Add(new DateTime(intermediate.Year, intermediate.Month, intermediate.Day));
				}

				for (int i = 0; i < 7; i++)
				{
					var day = dates[i];
					var newData = new DailyDisplayData(day);
					newData.dayOfWeek = day;
					// A day's readings are those whose MeasurementEnd falls on it, for all types
					// together.
					var currentMeasurements = measurements.Where(item => item.MeasurementEnd.Date == day.Date);
					if (currentMeasurements.Any())
					{
						// Activity is the count of the day's steps epochs at or above the
						// threshold, times 20 minutes.
						newData.Activity = new DailyActivity(
							activityGoals[i],
							currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps).Count(item => item.Value >= GalriVel.Global.MigStepsPerTimeEpoch) * 20f
						);
						newData.Calories = new DailyCalories(
							caloriesGoals[i],
							(float)currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Calories).Select(x => x.Value).Sum()
						);
						newData.Hydration = new DailyHydration(
							hydrationGoals[i],
							(float)currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Hydration).Select(x => x.Value).Sum()
						);
						// Sleep minutes are the day's stored sleep readings other than -1, times
						// 20.
						newData.Sleep = new DailySleep(
							sleepGoals[i],
							currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep &&
							                            item.Value != -1).Count() * 20f
						);
						newData.Steps = new DailySteps(
							stepsGoals[i],
							(float)currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps).Select(x => x.Value).Sum()
						);
					}
					else
					{
						newData.Activity = new DailyActivity(activityGoals[i], 0);
						newData.Calories = new DailyCalories(caloriesGoals[i], 0);
						newData.Hydration = new DailyHydration(hydrationGoals[i], 0);
						newData.Sleep = new DailySleep(sleepGoals[i], 0);
						newData.Steps = new DailySteps(stepsGoals[i], 0);
					}
					// Weight is looked up for every day of the chosen week, whether or not the day
					// has readings.
					var weight = GetLastWeightForDate(day);
					// The reading's subtype, when present, is passed on to DailyWeight; otherwise
					// 0 is passed.
					if (weight.MeasurementSubtypeId != null)
						newData.Weight = new DailyWeight(weightGoals[i], (float)(weight.Value), (int)weight.MeasurementSubtypeId);
					else
						newData.Weight = new DailyWeight(weightGoals[i], (float)(weight.Value), 0);
					weeklyData.DisplayData.Add(newData);
				}
                
				WeeklyDisplayData weekBefore = new WeeklyDisplayData();
				// The previous week's days come from a DatePickerWeek built seven days before
				// startDate, and index i of its days uses the goal values at index i.
				DatePickerWeek dailyDates = new DatePickerWeek(startDate.Subtract(TimeSpan.FromDays(7)));
				for (int i = 0; i < 7; i++)
				{
					var day = dailyDates.days[i];
					var newData = new DailyDisplayData(day);
					newData.dayOfWeek = day;
					var currentMeasurements = measurements.Where(item => item.MeasurementEnd.Date == day.Date);
					if (currentMeasurements.Any())
					{
						newData.Activity = new DailyActivity(
							activityGoals[i], 
							(currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps).Count(item => item.Value >= GalriVel.Global.MigStepsPerTimeEpoch)
							* 20)
						);
						// The previous week casts sums to int while the chosen week keeps floats,
						// so fractional values are dropped only here.
						newData.Calories = new DailyCalories(
							caloriesGoals[i],
							(int)currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Calories).Select(x => x.Value).Sum()
						);
						newData.Hydration = new DailyHydration(
							hydrationGoals[i],
							(int)currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Hydration).Select(x => x.Value).Sum()
						);
						newData.Sleep = new DailySleep(
							sleepGoals[i],
							(currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep &&
							                                item.Value != -1).Count() * 
							 20));
						newData.Steps = new DailySteps(
							stepsGoals[i],
							(int)currentMeasurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps).Select(x => x.Value).Sum() 
						);
						// In the previous week, weight is looked up only on days that have some
						// reading; other days show 0.
						var weight = GetLastWeightForDate(day);
						if (weight.MeasurementSubtypeId != null)
							newData.Weight = new DailyWeight(weightGoals[i], (float)(weight.Value), (int)weight.MeasurementSubtypeId);
						else
							newData.Weight = new DailyWeight(weightGoals[i], (float)(weight.Value), 0);
					}
					else
					{						
						newData.Activity = new DailyActivity(activityGoals[i], 0);
						newData.Calories = new DailyCalories(caloriesGoals[i], 0);
						newData.Hydration = new DailyHydration(hydrationGoals[i], 0);
						newData.Sleep = new DailySleep(sleepGoals[i], 0);
						newData.Steps = new DailySteps(stepsGoals[i], 0);
						newData.Weight = new DailyWeight(weightGoals[i], 0);
					}
					weekBefore.DisplayData.Add(newData);
				}
				// The averages compare the chosen week's values with the previous week built just
				// above.
				weeklyData.UserAverageData = GetUserAverageData(weeklyData, weekBefore);
			}
			catch (Exception e) { }

			// If an exception cleared the list, falls back to seven all-zero days starting today.
			if (weeklyData.DisplayData.Count == 0)
			{
				List<DailyDisplayData> displayDatas = new List<DailyDisplayData>();
				for (int i = 0; i < 7; i++)
				{
					displayDatas.Add(
						new DailyDisplayData()
						{
							Activity = new DailyActivity(0, 0),
							Calories = new DailyCalories(0, 0),
							dayOfWeek = DateTime.Today.AddDays(i),
							Hydration = new DailyHydration(0, 0),
							Sleep = new DailySleep(0, 0),
							Steps = new DailySteps(0, 0),
							Weight = new DailyWeight(0, 0)
						}
					);   							
				}
				return new WeeklyDisplayData() { DisplayData = displayDatas };
			}

			return weeklyData;
		}

		/// <summary>
		/// WeekAverage leaves out zero days, while PersonalAverage divides by all seven. Example:
		/// activity 0, 60 and 120 on three days with 0 on the other four gives WeekAverage 90 and
		/// PersonalAverage 25. VSweekBefore is the previous week's average of its non-zero days.
		/// </summary>
		private static UserAverageData GetUserAverageData(WeeklyDisplayData currentWeek, 
														  WeeklyDisplayData weekBefore)
		{
			var avgData = new UserAverageData();

			// DefaultIfEmpty keeps the list non-empty, so the divisions below never divide by
			// zero.
			var activity = currentWeek.DisplayData.Select (ddd => ddd.Activity.MeasurementValue).ToList().DefaultIfEmpty (0f).ToList ();
			// The non-zero test casts first, so a day between 0 and 1 counts as zero and is left
			// out. Example: 0.5 is dropped.
			avgData.AvgActivity.WeekAverage = (int)activity.Where(item => (int)item != 0).ToList ().DefaultIfEmpty (0f).Average ();
			// The cast applies to the sum before dividing, so this is integer division and the
			// result is truncated.
			avgData.AvgActivity.PersonalAverage = (int)activity.Sum () / activity.Count ();
			avgData.AvgActivity.PersonalBest = (int)activity.DefaultIfEmpty (0f).Max ();

			var calories = currentWeek.DisplayData.Select (ddd => ddd.Calories.MeasurementValue).ToList().DefaultIfEmpty (0f).ToList ();
			avgData.AvgCalories.WeekAverage = (int)calories.Where (item => (int)item != 0).ToList ().DefaultIfEmpty (0f).ToList ().Average ();
			avgData.AvgCalories.PersonalAverage = (int)calories.Sum () / calories.Count ();
			avgData.AvgCalories.PersonalBest = (int)calories.DefaultIfEmpty (0f).Max ();

			var hydration = currentWeek.DisplayData.Select (ddd => ddd.Hydration.MeasurementValue).ToList().DefaultIfEmpty (0f).ToList ();
			avgData.AvgHydration.WeekAverage = (int)hydration.Where(item => (int)item != 0).ToList ().DefaultIfEmpty (0f).Average ();
			avgData.AvgHydration.PersonalAverage = (int)hydration.Sum () / hydration.Count ();
			avgData.AvgHydration.PersonalBest = (int)hydration.DefaultIfEmpty (0f).Max ();

			var steps = currentWeek.DisplayData.Select (ddd => ddd.Steps.MeasurementValue).ToList().DefaultIfEmpty (0f).ToList ();
			avgData.AvgSteps.WeekAverage = (int)steps.Where(item => (int)item != 0).ToList ().DefaultIfEmpty (0f).Average ();
			avgData.AvgSteps.PersonalAverage = (int)steps.Sum () / steps.Count ();
			avgData.AvgSteps.PersonalBest = (int)steps.DefaultIfEmpty (0f).Max ();

			var sleep = currentWeek.DisplayData.Select (ddd => ddd.Sleep.MeasurementValue).ToList().DefaultIfEmpty (0f).ToList ();
			avgData.AvgSleep.WeekAverage = (int)sleep.Where(item => (int)item != 0).ToList ().DefaultIfEmpty (0f).Average ();
			avgData.AvgSleep.PersonalAverage = (int)sleep.Sum () / sleep.Count ();
			avgData.AvgSleep.PersonalBest = (int)sleep.DefaultIfEmpty (0f).Max ();

			var weight = currentWeek.DisplayData.Select (ddd => ddd.Weight.MeasurementValue).ToList().DefaultIfEmpty (0f).ToList ();
			avgData.AvgWeight.WeekAverage = (int)weight.Where(item => (int)item != 0).ToList ().DefaultIfEmpty (0f).Average ();
			avgData.AvgWeight.PersonalAverage = (int)weight.Sum () / weight.Count ();
			avgData.AvgWeight.PersonalBest = (int)weight.DefaultIfEmpty (0f).Max ();

			// Here the test is an exact != 0f, so a day of 0.5 stays in, unlike in the week
			// average above.
			avgData.AvgActivity.VSweekBefore = (int)weekBefore.DisplayData.Select (ddd => ddd.Activity.MeasurementValue).Where (d => d != 0f).DefaultIfEmpty (0f).ToList ().Average ();
			avgData.AvgCalories.VSweekBefore = (int)weekBefore.DisplayData.Select (ddd => ddd.Calories.MeasurementValue).Where (d => d != 0f).DefaultIfEmpty (0f).ToList ().Average ();
			avgData.AvgHydration.VSweekBefore = (int)weekBefore.DisplayData.Select (ddd => ddd.Hydration.MeasurementValue).Where (d => d != 0f).DefaultIfEmpty (0f).ToList ().Average ();
			avgData.AvgSleep.VSweekBefore = (int)weekBefore.DisplayData.Select (ddd => ddd.Sleep.MeasurementValue).Where (d => d != 0f).DefaultIfEmpty (0f).ToList ().Average ();
			avgData.AvgSteps.VSweekBefore = (int)weekBefore.DisplayData.Select (ddd => ddd.Steps.MeasurementValue).Where (d => d != 0f).DefaultIfEmpty (0f).ToList ().Average ();
			avgData.AvgWeight.VSweekBefore = (int)weekBefore.DisplayData.Select (ddd => ddd.Weight.MeasurementValue).Where (d => d != 0f).DefaultIfEmpty (0f).ToList ().Average ();

			return avgData;

		}

		/// <summary>
		/// Returns seven daily targets with Sunday at index 0. When day-specific mode is off, every
		/// day uses MondayValue. A goal that is switched on but has no DbGoal row makes First
		/// throw. A weight goal that is off leaves all seven at 0.
		/// </summary>
		public static float[] ProcessGoals(DbGoalSettings dbGoalSettings, List<DbGoal> goals, DBEnums.GoalType goalType)
		{
			// A new array starts all zero, which is what a weight goal that is switched off
			// returns.
			var array = new float[7];
			bool goalOn = false;
			bool daySpecific = false;
			int goalTypeId = (int)goalType;

			switch (goalType)
			{
			case DBEnums.GoalType.Activity:
				goalOn = dbGoalSettings.IsActivityGoalOn;
				daySpecific = dbGoalSettings.IsActivityDaySpecific;
				break;
			case DBEnums.GoalType.Steps:
				goalOn = dbGoalSettings.IsStepsGoalOn;
				daySpecific = dbGoalSettings.IsStepsDaySpecific;
				break;
			case DBEnums.GoalType.Sleep:
				goalOn = dbGoalSettings.IsSleepGoalOn;
				daySpecific = dbGoalSettings.IsSleepDaySpecific;
				break;
			case DBEnums.GoalType.Hydration:
				goalOn = dbGoalSettings.IsHydrationGoalOn;
				daySpecific = dbGoalSettings.IsHydrationDaySpecific;
				break;
			case DBEnums.GoalType.CalorieBurn:
				goalOn = dbGoalSettings.IsCaloriesGoalOn;
				daySpecific = dbGoalSettings.IsCaloriesDaySpecific;
				break;
			case DBEnums.GoalType.Weight:
				goalOn = dbGoalSettings.IsWeightGoalOn;
				daySpecific = false;
				break;
			}

			// This static switch overrides the user's per-day settings and forces one value for
			// the whole week.
			if (!enable_daily_specific_goal) {
				daySpecific = false;
			}


			if (goalType != DBEnums.GoalType.Weight)
			{
				if (goalOn)
				{
					// First, not FirstOrDefault: a goal that is switched on must have a DbGoal row
					// of its type, or this throws.
					var goal = goals.First(item => item.GoalTypeId == goalTypeId);
					if (!daySpecific)
					{
						// Example: a steps goal switched on with MondayValue 8000 and day-specific
						// off gives 8000 at all seven indexes.
						for (int i = 0; i < 7; i++)
						{
							array[i] = goal.MondayValue;
						}
					}
					else
					{
						// Index 0 is Sunday, the same order as DayOfWeek.
						array[0] = goal.SundayValue;
						array[1] = goal.MondayValue;
						array[2] = goal.TuesdayValue;
						array[3] = goal.WednesdayValue;
						array[4] = goal.ThursdayValue;
						array[5] = goal.FridayValue;
						array[6] = goal.SaturdayValue;
					}
				}
				else
				{
					for (int i = 0; i < 7; i++)
					{
						array[i] = 0;
					}
				}
			}
			else
			{
				if (goalOn)
				{
					var goal = goals.First(item => item.GoalTypeId == goalTypeId);
					for (int i = 0; i < 7; i++)
					{
						array[i] = goal.MondayValue;
					}
				}
			}
			return array;
		}
		#endregion

		public static void InsertOrUpdateStepEntry(DbStepEntry item)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// Inserts on every call without a lookup by date. Two calls for one day leave two
				// rows, and GetStepEntry then returns an empty entry for that day.
				db.Insert(item, typeof(DbStepEntry));
				db.Close();
			}
			catch (Exception e)
			{
			}
		}

		public static DbStepEntry GetStepEntry(DateTime date)
		{
			var result = new List<DbStepEntry>();

			try
			{
				var db = new SQLiteConnection(connectionString);
				// The date is matched by day through strftime on the stored text, so the time of
				// day is ignored.
				result = db.Query<DbStepEntry>("SELECT * FROM DbStepEntry WHERE strftime('%Y-%m-%d',Date)=?", date.ToString("yyyy-MM-dd"));
				db.Close();
			}
			catch (Exception e)
			{
			}

			// Anything other than exactly one entry, including duplicates, gives an empty
			// DbStepEntry.
			if (result.Count == 1)
				return result[0];
			else return new DbStepEntry();
		}

		public static List<DbStepEntry> GetAllStepEntriesForDate(DateTime date)
		{
			var result = new List<DbStepEntry>();

			try
			{
				var db = new SQLiteConnection(connectionString);
				// The month/day/year string is built with the invariant culture so it matches
				// strftime's output for the same day. Any time of day is ignored, as in
				// GetStepEntry.
				result = db.Query<DbStepEntry>("SELECT * FROM DbStepEntry WHERE strftime('%m/%d/%Y',Date)=?", date.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture));
				db.Close();
			}
			catch (Exception e)
			{
			}

			// Returns null rather than an empty list when nothing matches or the read fails.
			if (result != null && result.Count > 0)
				return result;
			else return null;
		}

		/// <summary>
		/// Returns "Not set" unless the activity switch is on and the date's weekday is enabled,
		/// either by the every-day switch or by its own switch.
		/// </summary>
		public static string GetActivityAlarmTimeForDate(DateTime date)
		{
			var alarmString = "Not set";

			try
			{
				var db = new SQLiteConnection(connectionString);
				// Both readers open their own connections. With no settings row, every switch is
				// off, which gives "Not set".
				var settings = GetCurrentLifeTrackerSettings();
				// tracker is null when no tracker row exists. With the switches on, the
				// dereference below then throws, and the catch leaves "Not set".
				var tracker = GetCurrentLifeTracker();
				var switchesOn = false;
				if (settings.ActiveSwitchOn)
				{
					switch (date.DayOfWeek)
					{
					case DayOfWeek.Monday:
						if (settings.ActiveEveryDaySwitchOn || settings.ActiveMondaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Tuesday:
						if (settings.ActiveEveryDaySwitchOn || settings.ActiveTuesdaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Wednesday:
						if (settings.ActiveEveryDaySwitchOn || settings.ActiveWednesdaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Thursday:
						if (settings.ActiveEveryDaySwitchOn || settings.ActiveThursdaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Friday:
						if (settings.ActiveEveryDaySwitchOn || settings.ActiveFridaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Saturday:
						if (settings.ActiveEveryDaySwitchOn || settings.ActiveSaturdaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Sunday:
						if (settings.ActiveEveryDaySwitchOn || settings.ActiveSundaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					}
				}
				if (switchesOn)
				{
					string startTT = "AM";
					string endTT = "AM";
					// Changes the loaded tracker to 12-hour time for display only; it is not
					// saved. An hour of 12 becomes 0 PM.
					if (tracker.ActiveAlarmStartHour >= 12)
					{
						startTT = "PM";
						tracker.ActiveAlarmStartHour %= 12;
                    }
					if (tracker.ActiveAlarmEndHour >= 12)
					{
						endTT = "PM";
						tracker.ActiveAlarmEndHour %= 12;
					}
					// Example: start hour 14 and end hour 18 give "Activity reminder\n
					// from2PM-6PM", with no space after "from".
					alarmString = "Activity reminder\n from" + tracker.ActiveAlarmStartHour.ToString("0") + startTT + "-" + tracker.ActiveAlarmEndHour.ToString("0") + endTT;				
				}
				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return alarmString;
		}

		public static string GetAlarmTimeForDate(DateTime date)
		{
			var alarmString = "Not set";

			try
			{
				var db = new SQLiteConnection(connectionString);

				// Same fallbacks as GetActivityAlarmTimeForDate, but driven by the wake-up
				// switches and the alarm hour and minute.
				var settings = GetCurrentLifeTrackerSettings();
				var tracker = GetCurrentLifeTracker();
				var switchesOn = false;
				if (settings.WakeUpSwitchOn)
				{
					switch (date.DayOfWeek)
					{
					case DayOfWeek.Monday:
						if (settings.WakeUpEveryDaySwitchOn || settings.WakeUpMondaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Tuesday:
						if (settings.WakeUpEveryDaySwitchOn || settings.WakeUpTuesdaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Wednesday:
						if (settings.WakeUpEveryDaySwitchOn || settings.WakeUpWednesdaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Thursday:
						if (settings.WakeUpEveryDaySwitchOn || settings.WakeUpThursdaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Friday:
						if (settings.WakeUpEveryDaySwitchOn || settings.WakeUpFridaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Saturday:
						if (settings.WakeUpEveryDaySwitchOn || settings.WakeUpSaturdaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					case DayOfWeek.Sunday:
						if (settings.WakeUpEveryDaySwitchOn || settings.WakeUpSundaySwitchOn)
						{
							switchesOn = true;
						}
						break;
					}
				}
				if (switchesOn)
				{
					// The hour is shown as stored, on the 24-hour clock, and the minute is
					// zero-padded. Example: 7 and 5 give "7:05".
					alarmString = tracker.AlarmHour.ToString("0") + ":" + tracker.AlarmMinute.ToString("00");	
				}

				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return alarmString;
		}

		public static string GetMeasurementsLastSynceDateFromDate(DateTime date)
		{
			var dateS = new DateTime (date.Year, date.Month, date.Day, 0, 0, 0);
			var dateE = dateS.AddDays (1);
			try {
				var db = new SQLiteConnection (connectionString);
				// The window is the local day, midnight to midnight, on MeasurementEnd, across
				// every type. The newest sync time found in it is returned.
				var query = db.Query<DbMeasurement> ("SELECT * FROM DbMeasurement Where MeasurementEnd>=? And MeasurementEnd<?", dateS, dateE);
				var measurements = query.ToList ();

				if (measurements.Count > 0) {
					var orederedItems = measurements.OrderByDescending (x => x.SynchronizationTime);
					var m = orederedItems.First ();
					dateS = m.SynchronizationTime;
				}

				db.Close ();
			} catch (Exception e) {
			}

			// If there is no reading for the day, this returns local midnight of that day.
			return dateS.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER);
		}

		public static void DeleteGoal (long id)
		{
			try{
				var db  = new SQLiteConnection(connectionString);
				// GoalId is the row key, unlike InsertOrUpdateGoal, which matches by GoalTypeId.
				var resultDeleteGoal = db.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalId = ?", id.ToString()).ToList();
				var goalToDelete = resultDeleteGoal.FirstOrDefault();
				if (goalToDelete != null)
				{
					db.Delete(goalToDelete);
				}
				db.Close();
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		public static DbMeasurement GetLastFatForDate(DateTime date)
		{        
			var fat = new DbMeasurement
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Fat,
				SynchronizationTime = date,
				Value = 0
			};

			// The connection is opened before the try, so a failure to open reaches the caller. On
			// every other path the finally closes it.
			var db = new SQLiteConnection(connectionString);
			try
			{  
				var fatMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?",(int)DBEnums.MeasurementType.Fat); 
				// Only readings synced on the day itself count; unlike the nutrition readers
				// below, an earlier reading is not carried forward.
				var queriedfat = fatMeasurements.Where(p => p.SynchronizationTime.Date == date.Date).OrderByDescending (p => p.SynchronizationTime).FirstOrDefault();
				if (queriedfat != null)
				{
					fat = queriedfat;
				} 
			} 
			catch (Exception ex)
			{  
				Console.WriteLine(ex.ToString());
			} finally
			{
				db.Close();
			}
			return fat;
		}

		public static DbMeasurement GetLastGrainForDate(DateTime date)
		{
			var grain = new DbMeasurement
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
				MeasurementSubtypeId = (int)DBEnums.MeasureSubtype.Grains,
				SynchronizationTime = date,
				Value = 0
			};
			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", (int)DBEnums.MeasurementType.Nutrition, (int)DBEnums.MeasureSubtype.Grains);
				// Gives the newest grain reading synced on or before the date, so a day with no
				// entry carries the last one forward. The fruit, dairy, vegetable and protein
				// methods below work the same way.
				var items = measurements.Where(item => item.SynchronizationTime.Date <= date.Date && date.Date <= DateTime.Now.Date).OrderByDescending(item => item.SynchronizationTime).ToList();
				if (items.Count > 0)
				{
					grain = items[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return grain;
		}

		public static DbMeasurement GetLastFruitForDate(DateTime date)
		{
			var fruit = new DbMeasurement
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
				MeasurementSubtypeId = (int)DBEnums.MeasureSubtype.Fruits,
				SynchronizationTime = date,
				Value = 0
			};
			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", (int)DBEnums.MeasurementType.Nutrition, (int)DBEnums.MeasureSubtype.Fruits);
				var items = measurements.Where(item => item.SynchronizationTime.Date <= date.Date && date.Date <= DateTime.Now.Date).OrderByDescending(item => item.SynchronizationTime).ToList();
				if (items.Count > 0)
				{
					fruit = items[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return fruit;
		}

		public static DbMeasurement GetLastDairyForDate(DateTime date)
		{
			var dairy = new DbMeasurement
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
				MeasurementSubtypeId = (int)DBEnums.MeasureSubtype.Dairy,
				SynchronizationTime = date,
				Value = 0
			};
			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", (int)DBEnums.MeasurementType.Nutrition, (int)DBEnums.MeasureSubtype.Dairy);
				var items = measurements.Where(item => item.SynchronizationTime.Date <= date.Date && date.Date <= DateTime.Now.Date).OrderByDescending(item => item.SynchronizationTime).ToList();
				if (items.Count > 0)
				{
					dairy = items[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return dairy;
		}

		public static DbMeasurement GetLastVegetablesForDate(DateTime date)
		{
			var vegetables = new DbMeasurement
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
				MeasurementSubtypeId = (int)DBEnums.MeasureSubtype.Vegetables,
				SynchronizationTime = date,
				Value = 0
			};
			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", (int)DBEnums.MeasurementType.Nutrition, (int)DBEnums.MeasureSubtype.Vegetables);
				var items = measurements.Where(item => item.SynchronizationTime.Date <= date.Date && date.Date <= DateTime.Now.Date).OrderByDescending(item => item.SynchronizationTime).ToList();
				if (items.Count > 0)
				{
					vegetables = items[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return vegetables;
		}

		public static DbMeasurement GetLastProteinForDate(DateTime date)
		{
			var protein = new DbMeasurement
			{
				MeasurementTypeId = (int)DBEnums.MeasurementType.Nutrition,
				MeasurementSubtypeId = (int)DBEnums.MeasureSubtype.Proteins,
				SynchronizationTime = date,
				Value = 0
			};
			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", (int)DBEnums.MeasurementType.Nutrition, (int)DBEnums.MeasureSubtype.Proteins);
				var items = measurements.Where(item => item.SynchronizationTime.Date <= date.Date && date.Date <= DateTime.Now.Date).OrderByDescending(item => item.SynchronizationTime).ToList();
				if (items.Count > 0)
				{
					protein = items[0];
				}
				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return protein;
		}

		public static List<DbMeasurement> GetDailyNutritionSubtype(DateTime date, DBEnums.MeasureSubtype subtype)
		{
			List<DbMeasurement> dailyMeasurements = new List<DbMeasurement>();

			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", ((int)DBEnums.MeasurementType.Nutrition).ToString(), ((byte)subtype).ToString());
				// Readings are grouped by the day of SynchronizationTime, and GetDailyProgress
				// sums each group.
				dailyMeasurements = measurements.Where(measurement => measurement.SynchronizationTime.Date == date.Date).ToList();
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dailyMeasurements;
		}

		public static List<DbMeasurement> GetDailyNutritionSubtypeInPeriod(DateTime date, DBEnums.MeasureSubtype subtype, DateTime startTime, DateTime endTime)
		{
			List<DbMeasurement> dailyMeasurements = new List<DbMeasurement>();

			try
			{
				var db = new SQLiteConnection(connectionString);
				var measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", ((int)DBEnums.MeasurementType.Nutrition).ToString(), ((byte)subtype).ToString());
				// The reading must sit fully inside the window: it starts at or after startTime
				// and ends before endTime.
				dailyMeasurements = measurements.Where(measurement => measurement.SynchronizationTime.Date == date.Date &&
				measurement.MeasurementStart >= startTime && measurement.MeasurementEnd < endTime).ToList();
				db.Close();
			}
			catch (Exception e)
			{
			}
			return dailyMeasurements;
		}

		public static int DeleteMeasurementsBySyncDate(DateTime synchronizationTime)
		{
			try
			{
				var db = new SQLiteConnection(connectionString);
				// Only rows whose SynchronizationTime equals the bound value exactly are deleted,
				// and daily totals are not refreshed.
				var i = db.Execute("DELETE  FROM DbMeasurement Where SynchronizationTime=?",
								      synchronizationTime);
				db.Close();
				// Execute returns the number of rows deleted. A failure returns 0, the same result
				// as deleting nothing.
				return i;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return 0;
			}
		}

		/// <summary>
		/// Turns one day's sleep readings into display points, each stamped at its MeasurementEnd.
		/// When useStartTime is true, the first point is stamped at its MeasurementStart instead,
		/// so the night's start shows. If the earliest reading of the day started at 23:59 with
		/// Value below 255, yesterday's late readings from GetMidnightSleepMeasurements are put in
		/// front.
		/// </summary>
		public static List<DbDailyMeasurement> GetSleepMeasurements(List<DbMeasurement> measurements, 
																	 List<DbMeasurement> todaysMeasurements, 
																	 DateTime currentDate, bool useStartTime = true)
		{
			List<DbDailyMeasurement> dailyMeasurements = new List<DbDailyMeasurement>();

			try
			{
				var measurementsToday = todaysMeasurements.OrderBy(item => item.MeasurementEnd).ToList();
				bool measurementDayAfter = false;
				var dayBefore = currentDate.Subtract(TimeSpan.FromDays(1)).Date;
				// Yesterday's readings are taken from measurements, not from todaysMeasurements,
				// so the caller must pass a list that reaches back one day.
				// GetDailyBasedMeasurements passes its three-day window.
				var yesterdaysMeasurements = measurements.Where(measurement =>
				measurement.MeasurementEnd.Date == dayBefore.Date).ToList();
				foreach (DbMeasurement measurement in measurementsToday)
				{
					// Only the earliest reading of the day can mark a sleep that carried on from
					// the previous day. IndexOf uses reference equality here, so this test holds
					// just for the first element.
					if (measurementsToday.IndexOf(measurement) == 0 && measurement.Value < 255)
					{
						if (measurement.MeasurementStart.Hour == 23)
						{
							if (measurement.MeasurementStart.Minute == 59)
							{
								measurementDayAfter = true;
							}
						}
					}
					var newMeasurement = new DbDailyMeasurement()
					{
						MeasurementType = measurement.MeasurementTypeId,
						MeasurementSubtype = measurement.MeasurementSubtypeId,
						SyncTime = measurement.MeasurementEnd,
						Value = (float)measurement.Value
					};
					// With useStartTime, only the first point takes its start time. Example: a
					// first reading from 22:40 to 23:00 is stamped 22:40, and the rest at their
					// ends.
					if (dailyMeasurements.Count == 0 && useStartTime)
					{
						newMeasurement.SyncTime = measurement.MeasurementStart;
					}
					dailyMeasurements.Add(newMeasurement);
				}
				if (measurementDayAfter)
				{
					var newMeasurements = GetMidnightSleepMeasurements(yesterdaysMeasurements);
					// Yesterday's chain goes first, in ascending time, so the combined list stays
					// in time order.
					newMeasurements.AddRange(dailyMeasurements);
					dailyMeasurements = newMeasurements;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return dailyMeasurements;
		}

		#region Notification messages

		public static List<DbNotificationMessage> GetNotificationMessages()
		{
			var dbNotifications = new List<DbNotificationMessage>();
			try
			{
				// Returns null, not an empty list, when the database file does not exist yet.
				if(!File.Exists(connectionString.DatabasePath))
				{
					return null;
				}

				// The table check runs before the shared connection queries the table.
				CreateTableNotificationMessageIfNotExists();
                             
				// Uses the shared connection and leaves it open.
				var db = DbConnection;
                                     
				// Rows marked deleted are hidden rather than removed, and the newest
				// NotificationID comes first.
				dbNotifications = db.Query<DbNotificationMessage>("SELECT [NotificationID], [NotificationTypeID], [Title], [Text], [AddedOn], [IsRead] FROM DbNotificationMessage WHERE IsDeleted = '0' order by [NotificationID] desc");
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return dbNotifications;
		}
	
		public static void InsertNotificationMessages(List<DbNotificationMessage> messages)
		{
			try
			{
				CreateTableNotificationMessageIfNotExists();

				// Each message goes through InsertNotificationMessage, with one query and at most
				// one insert apiece. A null list throws here and is logged.
				messages.ForEach(InsertNotificationMessage);

			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
	
		public static void InsertNotificationMessage(DbNotificationMessage message)
		{
			try
			{
				// Does not check for the table itself. Called alone before the table exists, the
				// query throws and the error is only logged.
				var db = DbConnection;
				var messages = db.Query<DbNotificationMessage>("SELECT [NotificationID] FROM DbNotificationMessage WHERE NotificationID = ?", message.NotificationID);

				// Inserts are de-duplicated on NotificationID, so messages already held keep their
				// read and deleted flags.
				if(!messages.Any())
				{
					// The incoming read and deleted flags are reset, so a newly stored message
					// always starts unread and visible.
					message.IsDeleted = false;
					message.IsRead = false;

					db.Insert(message, typeof(DbNotificationMessage));
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		public static void UpdateNotificationMessage(long? notificationID, bool isRead)
		{
			try
			{
				CreateTableNotificationMessageIfNotExists();
                    
				var db = DbConnection;
                      
				// isRead is written as 1 or 0. The column is spelled isRead here and IsRead
				// elsewhere, which SQLite treats as the same column.
				var read = isRead ? 1 : 0;
				db.Execute("UPDATE DbNotificationMessage SET isRead = ? WHERE NotificationID = ?", read, notificationID);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		public static void UpdateNotificationMessages(List<long?> notificationIDs, bool isRead)
		{
			try
			{

				CreateTableNotificationMessageIfNotExists();

				// Each id runs its own UPDATE and repeats the table check. A null list throws and
				// is logged.
				notificationIDs.ForEach(
                notificationID =>
				{
					UpdateNotificationMessage(notificationID, isRead); 
				});
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
	
		public static void DeleteNotificationMessage(long? notificationID)
		{
			try
			{
				CreateTableNotificationMessageIfNotExists();

                var db = DbConnection;

				// Soft delete: the row stays, and GetNotificationMessages filters it out by
				// IsDeleted.
				db.Execute("UPDATE DbNotificationMessage SET IsDeleted = '1' WHERE NotificationID = ?", notificationID);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		public static void MarkReadNotificationMessage(long? notificationID)
		{
			try
			{
				CreateTableNotificationMessageIfNotExists();

				var db = DbConnection;

				// Has the same effect as UpdateNotificationMessage with isRead true, but binds '1'
				// as text.
				db.Execute("UPDATE DbNotificationMessage SET IsRead = '1' WHERE NotificationID = ?", notificationID);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		public static void DeleteNotificationMessages()
		{
			try
			{
				// Only rows not yet deleted come back, so each visible message is soft-deleted
				// with its own UPDATE. If the file is missing, messages is null and ForEach throws
				// into the catch.
				var messages = GetNotificationMessages();

				messages.ForEach(message =>
				{
					DatabaseHelper.DeleteNotificationMessage(message.NotificationID);
				});
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
		public static void CreateTableNotificationMessageIfNotExists()
		{
			try
			{
				// CHECK IF TABLE ALREADY EXISTS
				var db = DbConnection;
				// Checks sqlite_master so CreateTable is only run when the table is missing.
				var res = db.ExecuteScalar<int>("SELECT COUNT(*) AS QtRecords FROM sqlite_master WHERE type = 'table' AND name = 'DbNotificationMessage'");

				if (res == 0)
				{
					// CREATE TABLE
					using (var newDb = new SQLiteConnection(connectionString))
					{
						// The table is created through a separate short-lived connection on the
						// same file; the shared connection sees it from its next statement on.
						newDb.CreateTable<DbNotificationMessage>();
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
		#endregion

		#region New measurement readings


		/// <summary>
		/// Gets the last weight on date time for since last sync. Takes the last two weight readings since our last sync.
		/// </summary>
		/// <returns>The last weight on date time for since last sync.</returns>
		/// <param name="date">Date.</param>
		public static List<DbMeasurement> GetLastWeightOnDateTimeForSinceLastSync(DateTime date)
		{
			var measurements = new List<DbMeasurement>();
			try
			{
				var db = new SQLiteConnection(connectionString);
				// Type 5 is weight. Returns at most the two newest readings synced at or before
				// date, newest first.
				measurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=5 and SynchronizationTime <= ? ORDER BY SynchronizationTime DESC LIMIT 2", date);
				db.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return measurements;
		}
		#endregion

        /// <summary>
        /// Read only by ProcessGoals. While it is false, every goal in GetWeeklyDisplayData uses
        /// MondayValue for all seven days. GetGoalValuesForDate does not read it and still picks
        /// the per-day value.
        /// </summary>
        public static bool enable_daily_specific_goal = false;
    }
}
