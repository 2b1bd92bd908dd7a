using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using GalriVel;

namespace DalveTia
{
	/// <summary>
	/// The app's settings store: strings kept in the "ObbeTec" preferences file, the same file in
	/// which DroidDeviceBluetooth reads a band's address under its device code. Every getter gives
	/// string.Empty for a key that was never set. Also holds the app's constants and validators.
	/// </summary>
	public static partial class UserDefaultsHelper
	{
		const string PreferencesName = "ObbeTec";

		/// <summary>
		/// Dates go to and come from the server in one sortable form, without a "T" (the client
		/// re-reads JSON, which would rewrite ISO strings). The server's own dates are in whole
		/// seconds; dates sent keep their milliseconds (none when zero), as the local database
		/// keeps them, so a measurement's times come back as the phone has them.
		/// </summary>
		public const string DATE_FORMAT_FROM_SERVER = "yyyy-MM-dd HH:mm:ss";
		public const string DATE_FORMAT_TO_SERVER = "yyyy-MM-dd HH:mm:ss.FFF";
		/// <summary>
		/// The other forms a stored date string may have: day first, and the month-first form of
		/// DateTime.ToString() in en-US.
		/// </summary>
		public const string DATE_FORMAT_SAVE_TO_LOCAL_DB1 = "dd/MM/yyyy HH:mm:ss";
		public const string DATE_FORMAT_SAVE_TO_LOCAL_DB2 = "M/d/yyyy h:mm:ss tt";
		public const string DATE_FORMAT_SHORT_VIEW_LOCAL = "MMM dd";
		public const string HOUR_FORMAT_SHORT_VIEW_LOCAL = "hh:mm tt";
		/// <summary>
		/// The last-sync date is kept in this form and read back with DateTime.Parse.
		/// </summary>
		public const string DATA_FORMAT_IN_DASHBOADD = "yyyy-MM-dd HH:mm:ss";

		public const string NeedToShowActivityDialog = "NeedToShowActivityDialog";
		public const string NeedToShowBandDialog = "NeedToShowBandDialog";
		public const string NeedToShowScaleDialog = "NeedToShowScaleDialog";
		public const string NeedToShowSleepDialog = "NeedToShowSleepDialog";
		public const string NeedToShowWeightDialog = "NeedToShowWeightDialog";
		/// <summary>
		/// Followed by the user id; the value lists the ids of the notifications the user dismissed.
		/// </summary>
		public const string Delete_Notifications_Key = "Delete_Notifications_Key_";

		/// <summary>
		/// Extra of the sync broadcasts: empty, or the message to show when the sync failed.
		/// </summary>
		public const string MessageLoadDataNotification = "MessageLoadDataNotification";
		public const string UIFinishSyncingNotification = "DalveTia.UIFinishSyncingNotification";
		public const string UIServiceSyncStartedNotification = "DalveTia.UIServiceSyncStartedNotification";
		public const string UIServiceSyncEndedNotification = "DalveTia.UIServiceSyncEndedNotification";
		public const string UIServiceUpdateDataEndedNotification = "DalveTia.UIServiceUpdateDataEndedNotification";

		public const string SCANNING_FOR_DEVICE = "Scanning for device...";
		public const string COULD_NOT_CONNECT_TO_DEVICE = "Could not connect to the device. Please make sure it is near and try again.";
		public const string BUY_BAND_DESCRIPTION = "<b>No band paired.</b><br/>Pair a band in the device manager to track your activity, steps, calories and sleep.";
		public const string BUY_SCALE_DESCRIPTION = "<b>No scale paired.</b><br/>Pair a scale in the device manager to track your weight.";

		public const int BLUETOOTH_RESTART_MAX_TRY_COUNT = 3;
		/// <summary>
		/// From this many measurements on, a sync to the server shows its loading indicator.
		/// </summary>
		public const int MEASUREMENTS_LENGHT = 100;
		/// <summary>
		/// Measurements go to the server in chunks of this size.
		/// </summary>
		public const int NUMBER_ITEMS_IN_CHUNK = 100;
		/// <summary>
		/// A progress circle is full at this angle.
		/// </summary>
		public const int CIRCLE_DEGREE = 360;
		/// <summary>
		/// When set, data is loaded from the server in the background.
		/// </summary>
		public static bool enableLoadBackground = true;

		/// <summary>
		/// The daily reminder fires at this hour.
		/// </summary>
		const int NotificationHour = 20;

		public static readonly IEnumerable<string> stateList = new[] {
			"Alabama", "Alaska", "Arizona", "Arkansas", "California", "Colorado", "Connecticut", "Delaware",
			"District of Columbia", "Florida", "Georgia", "Hawaii", "Idaho", "Illinois", "Indiana", "Iowa",
			"Kansas", "Kentucky", "Louisiana", "Maine", "Maryland", "Massachusetts", "Michigan", "Minnesota",
			"Mississippi", "Missouri", "Montana", "Nebraska", "Nevada", "New Hampshire", "New Jersey",
			"New Mexico", "New York", "North Carolina", "North Dakota", "Ohio", "Oklahoma", "Oregon",
			"Pennsylvania", "Rhode Island", "South Carolina", "South Dakota", "Tennessee", "Texas", "Utah",
			"Vermont", "Virginia", "Washington", "West Virginia", "Wisconsin", "Wyoming"
		};

		public enum CircleType
		{
			Activity,
			Calories,
			Hydration,
			Nutrition,
			Sleep,
			Steps,
			Weight,
			MyResult
		}

		/// <summary>
		/// Push message types that are not server notification types (GlobalConverter).
		/// </summary>
		public enum NotificationType
		{
			UnknownUserEvent = 0,
			res_plan_reminder = 34,
			UpdateApplication = 35
		}

		#region Store
		public static string GetStringForKey(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}
			ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
			return sharedPref.GetString(key, string.Empty);
		}

		/// <summary>
		/// Nothing is stored when the key or the value is null.
		/// </summary>
		public static void SetStringForKey(string key, string value)
		{
			if (key == null || value == null)
			{
				return;
			}
			ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
			ISharedPreferencesEditor editor = sharedPref.Edit();
			editor.PutString(key, value);
			editor.Commit();
		}

		public static string GetDeviceToken() { return GetStringForKey("DeviceToken"); }
		public static void SetDeviceToken(string value) { SetStringForKey("DeviceToken", value); }

		public static string GetInitialWeight() { return GetStringForKey("InitialWeight"); }
		public static void SetInitialWeight(string value) { SetStringForKey("InitialWeight", value); }

		public static string GetBatteryLevel() { return GetStringForKey("BatteryLevel"); }
		public static void SetBatteryLevel(string value) { SetStringForKey("BatteryLevel", value); }

		public static string GetUserEmail() { return GetStringForKey("UserEmail"); }
		public static void SetUserEmail(string value) { SetStringForKey("UserEmail", value); }

		public static string GetUserPassword() { return GetStringForKey("UserPassword"); }
		public static void SetUserPassword(string value) { SetStringForKey("UserPassword", value); }

		/// <summary>
		/// "Imperial" or "Metric"; empty until chosen.
		/// </summary>
		public static string GetMeasurementUnit() { return GetStringForKey("MeasurementUnit"); }
		public static void SetMeasurementUnit(string value) { SetStringForKey("MeasurementUnit", value); }

		/// <summary>
		/// "True" once all the user's measurements were loaded from the server.
		/// </summary>
		public static string GetMeasurementSyncStatus() { return GetStringForKey("MeasurementSyncStatus"); }
		public static void SetMeasurementSyncStatus(string value) { SetStringForKey("MeasurementSyncStatus", value); }

		public static void SetMeasurementSyncOffset(string value) { SetStringForKey("MeasurementSyncOffset", value); }

		public static string GetServiceSyncDate() { return GetStringForKey("ServiceSyncDate"); }
		public static void SetServiceSyncDate(string value) { SetStringForKey("ServiceSyncDate", value); }

		/// <summary>
		/// A sync date saved by an automatic sync that had no screen to show it on.
		/// </summary>
		public static string GetAutoServiceSyncDate() { return GetStringForKey("AutoServiceSyncDate"); }
		public static void SetAutoServiceSyncDate(string value) { SetStringForKey("AutoServiceSyncDate", value); }

		public static void SetLastSyncTimeZone(string value) { SetStringForKey("LastSyncTimeZone", value); }

		/// <summary>
		/// The id of the daily reminder (GlobalStrings.NotificationOption) as a number string.
		/// </summary>
		public static string GetNotificationOption() { return GetStringForKey("NotificationOption"); }
		public static void SetNotificationOption(string value) { SetStringForKey("NotificationOption", value); }

		/// <summary>
		/// The notification flags hold "true" or "false".
		/// </summary>
		public static string GetIsFirstNotification() { return GetStringForKey("IsFirstNotification"); }
		public static void SetIsFirstNotification(string value) { SetStringForKey("IsFirstNotification", value); }

		public static string GetIsCoachingNotification() { return GetStringForKey("IsCoachingNotification"); }
		public static void SetIsCoachingNotification(string value) { SetStringForKey("IsCoachingNotification", value); }

		public static string GetIsDailyHydrationNotification() { return GetStringForKey("IsDailyHydrationNotification"); }
		public static void SetIsDailyHydrationNotification(string value) { SetStringForKey("IsDailyHydrationNotification", value); }

		public static string GetIsDailyWeightNotification() { return GetStringForKey("IsDailyWeightNotification"); }
		public static void SetIsDailyWeightNotification(string value) { SetStringForKey("IsDailyWeightNotification", value); }

		public static string GetIsSyncSaveNotification() { return GetStringForKey("IsSyncSaveNotification"); }
		public static void SetIsSyncSaveNotification(string value) { SetStringForKey("IsSyncSaveNotification", value); }

		/// <summary>
		/// How often Bluetooth was restarted to reach the band; 0 when never set.
		/// </summary>
		public static int GetRestartBluetoothCountRegisterUser()
		{
			int count;
			int.TryParse(GetStringForKey("RestartBluetoothCountRegisterUser"), out count);
			return count;
		}

		public static void SetRestartBluetoothCountRegisterUser(int count)
		{
			SetStringForKey("RestartBluetoothCountRegisterUser", count.ToString());
		}

		/// <summary>
		/// Clears what belongs to the data of the account (sync state, battery, initial weight,
		/// Bluetooth retries) and shows the first-use dialogs again. The login, the device token,
		/// the unit, the notification choices and the band addresses stay.
		/// </summary>
		public static void ResetAllDefaults()
		{
			ISharedPreferences sharedPref = Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
			ISharedPreferencesEditor editor = sharedPref.Edit();
			foreach (var key in new[] { "ServiceSyncDate", "AutoServiceSyncDate", "MeasurementSyncStatus", "MeasurementSyncOffset", "LastSyncTimeZone", "InitialWeight", "BatteryLevel", "RestartBluetoothCountRegisterUser" })
			{
				editor.Remove(key);
			}
			foreach (var key in new[] { NeedToShowActivityDialog, NeedToShowBandDialog, NeedToShowScaleDialog, NeedToShowSleepDialog, NeedToShowWeightDialog })
			{
				editor.PutString(key, "true");
			}
			editor.Commit();
		}
		#endregion

		#region Dates
		public static DateTime GetCurrentDateTime()
		{
			return DateTime.Now;
		}

		/// <summary>
		/// Today's reminder time, even when it has passed.
		/// </summary>
		public static Java.Util.Calendar GetTriggerTimeNotification()
		{
			return ToCalendar(GetCurrentDateTime().Date.AddHours(NotificationHour));
		}

		/// <summary>
		/// Tomorrow's reminder time.
		/// </summary>
		public static Java.Util.Calendar GetTriggerTimeNextDayNotification()
		{
			return ToCalendar(GetCurrentDateTime().Date.AddDays(1).AddHours(NotificationHour));
		}

		static Java.Util.Calendar ToCalendar(DateTime localTime)
		{
			var calendar = Java.Util.Calendar.Instance;
			calendar.TimeInMillis = new DateTimeOffset(localTime).ToUnixTimeMilliseconds();
			return calendar;
		}
		#endregion

		public static string GetVersionNumber()
		{
			var assembly = typeof(UserDefaultsHelper).Assembly;
			var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
			return version != null ? version.InformationalVersion.Split('+')[0] : assembly.GetName().Version.ToString();
		}

		public static bool IsEmailAddress(string email)
		{
			return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9.\-]+\.[A-Za-z]{2,}$");
		}

		/// <summary>
		/// A name is letters, with spaces, hyphens, apostrophes or dots between them; special
		/// characters such as $, %, " or @ are refused.
		/// </summary>
		public static bool CheckValidName(string name)
		{
			return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^\p{L}+([ '\-.]+\p{L}+)*\.?$");
		}

		/// <summary>
		/// True for the notification types about friends and teams (GlobalConverter's 6, 9 to 23
		/// and 26 to 32), which open the networking screen.
		/// </summary>
		public static bool CheckIsNetworkNotification(int notificationTypeId)
		{
			return notificationTypeId == 6
				|| (notificationTypeId >= 9 && notificationTypeId <= 23)
				|| (notificationTypeId >= 26 && notificationTypeId <= 32);
		}

		/// <summary>
		/// Replaces the stored notifications with all of the logged-in user's notifications on the
		/// server. Runs on a worker thread: without a session, or when the server fails, the
		/// stored ones stay.
		/// </summary>
		public static void GetNotificationsFromServer()
		{
			var session = GlobalBundle.session;
			if (session == null)
			{
				return;
			}
			try
			{
				var filter = new Filters.NotificationsFilter { CallerApp = (byte)CallerApps.ObbeTec, UserId = session.UserId, NoWindowFilter = true };
				var list = ServiceHandler.Instance.GetFilteredNotifications(session.SessionId, filter);
				if (list != null)
				{
					DatabaseHelper.DeleteAndInsertNotificationsInDB(list.Select(n => n.ToDbContract()).ToList());
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}
	}
}
