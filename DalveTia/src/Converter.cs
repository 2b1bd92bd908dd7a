/*
 * Converts objects between the service-side models (User, Device, Measurement, Notification,
 * NotificationMessage, Goal, MiniGroup) and the local database records, mostly as extension
 * methods named ToDBContract/ToDbContract for one direction and ToServiceContract for the other.
 * Each converter builds a new object from the fields of its input. The measurement converters also
 * translate type and subtype ids through paired switch tables: ToDBMeasurementType and
 * ToDBMeasurementSubType go toward the database, and ToMeasurementType and ToMeasurementSubType go
 * back. Service-side dates travel as strings, which are parsed by HelperMethods or DateTime.Parse
 * and formatted back with UserDefaultsHelper.DATE_FORMAT_TO_SERVER. When a measurement carries a
 * device id, converting it to a record reads the shared GlobalBundle.localUser.
 */
using GalriVel;
using ObbeTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalveTia
{
	/// <summary>
	/// Use this class for every conversion between the business layer and the local database.
	/// </summary>
	public static class Converter
	{
		/// <summary>
		/// A null user returns null; every other field is read from user, so it must be non-null
		/// past that check.
		/// </summary>
		public static DBUser ToDBContract (this User user)
		{
			if (user == null)
				return null;
			DateTime birthDate = HelperMethods.StringToDateTime(user.DateOfBirth);
			// Age is whole years before today: the year difference, less one when this year's
			// birthday is still ahead. For example, a difference of 30 with the birthday not yet
			// reached gives 29.
			int age = DateTime.Today.Year - birthDate.Year;
			if (birthDate.Date.AddYears(age) > DateTime.Today)
				age--;
			// Gender true maps to Male, and false or null maps to Female; IsPublic treats null as
			// false. MeasurementUnit starts as Imperial and may be switched below.
			DBUser dBser = new DBUser {
				MeasurementUnit = (int)DBEnums.MeasurementUnit.Imperial,										//currently the UserHeigth and Weight is sent in imperial system from the Web API.
				Age = age,
				Email = user.Email,
				FirstName = user.FirstName,
				LastName = user.LastName,
				BirthDate = birthDate,
				ProfileName = user.ProfileName,
				Gender = (user.Gender != null ? (bool)(user.Gender) : false) ? (int)DBEnums.Gender.Male : (int)DBEnums.Gender.Female,
				State = user.State,
				City = user.City,
				RegistrationDate = HelperMethods.StringToDateTime(user.RegistrationDate),
				IsPublic = user.IsPublic != null ? (bool)user.IsPublic : false,
				About = user.About,
				ProfilePicture = user.UserPic,
				Password = user.Password
			};
			// Weight and Height are filled only from the metric fields, and either one being
			// present switches the unit to Metric. With neither present, both keep DBUser's
			// defaults and the unit stays Imperial.
			if (user.WeightMetric != null) {
				dBser.Weight = (user.WeightMetric != null) ? (decimal)user.WeightMetric : 0;
				dBser.MeasurementUnit = (int)DBEnums.MeasurementUnit.Metric;
			}
			if (user.HeightMetric != null) {
				dBser.Height = (user.HeightMetric != null) ? (decimal)user.HeightMetric : 0;
				dBser.MeasurementUnit = (int)DBEnums.MeasurementUnit.Metric;
			}
			return dBser;
		}

		/// <summary>
		/// Copies only the device code, type id and active flag; the device id is not carried into
		/// the record.
		/// </summary>
		public static DbDevice ToDBContract (this Device device)
		{
			return new DbDevice () {
				DeviceCode = device.DeviceCode,
				DeviceTypeId = device.DeviceTypeId,
				IsActive = device.IsActive
			};
		}

		// Measurements
		public static short ToDBMeasurementType (int measurementTypeId)
		{
			// Ids with no case of their own (weight, activity, sleep movement, nutrition) are the
			// same number on both sides and pass through unchanged.
			int mt = measurementTypeId;
			// Each case compares the incoming id with the byte value of a service enum member, and
			// only these seven types are renumbered to the database's MeasurementType values.
			switch (measurementTypeId) {
				case (byte)Measurement.MeasurementTypeEnum.SleepTime:
					mt = (int)MeasurementType.MS_SLEEP;
					break;
				case (byte)Measurement.MeasurementTypeEnum.Steps:
					mt = (int)MeasurementType.MS_STEPS;
					break;
				case (byte)Measurement.MeasurementTypeEnum.Calories:
					mt = (int)MeasurementType.MS_CALORIES;
					break;
				case (byte)Measurement.MeasurementTypeEnum.Water:
					mt = (int)MeasurementType.MS_WATER;
					break;
				case (byte)Measurement.MeasurementTypeEnum.Fat:
					mt = (int)MeasurementType.MS_FAT;
					break;
				case (byte)Measurement.MeasurementTypeEnum.BPSystolic:
					mt = (int)MeasurementType.MS_BP_SISTOLIC;
					break;
				case (byte)Measurement.MeasurementTypeEnum.BPPulse:
					mt = (int)MeasurementType.MS_BP_PULSE;
					break;
			}
			return (short)mt;
		}

		/// <summary>
		/// Maps a service subtype id to the database subtype. Unlike the type mapping, any id
		/// without a case here returns 0 rather than passing through.
		/// </summary>
		public static short ToDBMeasurementSubType (int measurementSubTypeId)
		{
			int mst = 0;
			switch (measurementSubTypeId) {
				case (int)Measurement.MeasurementSubtypeEnum.AAC:
					mst = (short)MeasurementSubType.MST_AAC;
					break;
				case (int)Measurement.MeasurementSubtypeEnum.BP:
					mst = (short)MeasurementSubType.MST_BP;
					break;
				case (int)Measurement.MeasurementSubtypeEnum.Bioelectric:
					mst = (short)MeasurementSubType.MST_BIOELECTRICAL;
					break;
				case (int)Measurement.MeasurementSubtypeEnum.Eatino:
					mst = (short)MeasurementSubType.MST_NUTRITION;
					break;
				case (int)Measurement.MeasurementSubtypeEnum.Fitness:
					mst = (short)MeasurementSubType.MST_SLEEP_STEP_CAL;
					break;
				case (int)Measurement.MeasurementSubtypeEnum.Manual:
					mst = (short)MeasurementSubType.MST_MANUAL;
					break;
				case (int)Measurement.MeasurementSubtypeEnum.MiCoach:
					mst = (short)MeasurementSubType.MST_MCOACH;
					break;
				case (int)Measurement.MeasurementSubtypeEnum.Omron:
					mst = (short)MeasurementSubType.MST_OMRON;
					break;
				case (int)Measurement.MeasurementSubtypeEnum.SPO2:
					mst = (short)MeasurementSubType.MST_SPO2;
					break;
			}
			return (short)mst;
		}

		public static DbMeasurement ToDBContract (this Measurement measurement)
		{
			// Missing type or subtype ids become 0 before mapping. 0 has no case in either table and stays
			// 0; an unknown subtype id also maps to 0, while an unknown type id passes through unchanged.
			int mt = (measurement.MeasurementTypeId != null) ? (int)measurement.MeasurementTypeId : 0;
			int mst = (measurement.MeasurementSubtypeId != null) ? (int)measurement.MeasurementSubtypeId : 0;
			// Value takes the metric value when present, otherwise the imperial value, otherwise
			// 0; the record does not keep which unit system it came from. The three timestamps are
			// parsed from service strings.
			DbMeasurement m = new DbMeasurement {
				GPSLatitude = measurement.GPSLatitude,
				GPSLongitute = measurement.GPSLongitute,
				MeasurementTypeId = ToDBMeasurementType (mt),
				MeasurementSubtypeId = ToDBMeasurementSubType (mst),
				MeasurementEnd = HelperMethods.StringToDateTime(measurement.MeasurementEnd),
				MeasurementStart = HelperMethods.StringToDateTime(measurement.MeasurementStart),
				SynchronizationTime = HelperMethods.StringToDateTime(measurement.SynchronizationTime),
				Timezone = measurement.Timezone,
				Value = (measurement.ValueMetric != null) ? (decimal)measurement.ValueMetric : ((measurement.ValueImperial != null) ? (decimal)measurement.ValueImperial : 0)
			};
			// When the measurement names a device, its code is looked up in
			// GlobalBundle.localUser.Devices, which must then be set. The first device with a
			// matching id wins, and with no match DeviceCode is left unset.
			if (measurement.DeviceId != null) {
				Device d = GlobalBundle.localUser.Devices.Where (i => i.DeviceId == measurement.DeviceId.Value).FirstOrDefault ();
				if (d != null) {
					m.DeviceCode = d.DeviceCode;
				}
			}
			return m;
		}

		/// <summary>
		/// Measurements return values
		/// </summary>
		public static short ToMeasurementType (int measurementTypeId)
		{
			// Reverse of ToDBMeasurementType: the seven database types go back to their service
			// enum values, and every other id is returned unchanged.
			int mt = measurementTypeId;
			switch (measurementTypeId) {
				case (int)MeasurementType.MS_SLEEP:
					mt = (byte)Measurement.MeasurementTypeEnum.SleepTime;
					break;
				case (int)MeasurementType.MS_STEPS:
					mt = (byte)Measurement.MeasurementTypeEnum.Steps;
					break;
				case (int)MeasurementType.MS_CALORIES:
					mt = (byte)Measurement.MeasurementTypeEnum.Calories;
					break;
				case (int)MeasurementType.MS_WATER:
					mt = (byte)Measurement.MeasurementTypeEnum.Water;
					break;
				case (int)MeasurementType.MS_FAT:
					mt = (byte)Measurement.MeasurementTypeEnum.Fat;
					break;
				case (int)MeasurementType.MS_BP_SISTOLIC:
					mt = (byte)Measurement.MeasurementTypeEnum.BPSystolic;
					break;
				case (int)MeasurementType.MS_BP_PULSE:
					mt = (byte)Measurement.MeasurementTypeEnum.BPPulse;
					break;
			}
			return (short)mt;
		}

		public static short ToMeasurementSubType (int measurementSubTypeId)
		{
			// Reverse of ToDBMeasurementSubType; a database subtype without a case comes back as
			// 0.
			int mst = 0;
			switch (measurementSubTypeId) {
				case (int)MeasurementSubType.MST_AAC:
					mst = (byte)Measurement.MeasurementSubtypeEnum.AAC;
					break;
				case (int)MeasurementSubType.MST_BP:
					mst = (byte)Measurement.MeasurementSubtypeEnum.BP;
					break;
				case (int)MeasurementSubType.MST_BIOELECTRICAL:
					mst = (byte)Measurement.MeasurementSubtypeEnum.Bioelectric;
					break;
				case (int)MeasurementSubType.MST_NUTRITION:
					mst = (byte)Measurement.MeasurementSubtypeEnum.Eatino;
					break;
				case (int)MeasurementSubType.MST_SLEEP_STEP_CAL:
					mst = (byte)Measurement.MeasurementSubtypeEnum.Fitness;
					break;
				case (int)MeasurementSubType.MST_MANUAL:
					mst = (byte)Measurement.MeasurementSubtypeEnum.Manual;
					break;
				case (int)MeasurementSubType.MST_MCOACH:
					mst = (byte)Measurement.MeasurementSubtypeEnum.MiCoach;
					break;
				case (int)MeasurementSubType.MST_OMRON:
					mst = (byte)Measurement.MeasurementSubtypeEnum.Omron;
					break;
				case (int)MeasurementSubType.MST_SPO2:
					mst = (byte)Measurement.MeasurementSubtypeEnum.SPO2;
					break;
			}
			return (short)mst;
		}

		/// <summary>
		/// ValueMetric and ValueImperial both receive the one stored Value, since the record holds
		/// a single number with no unit. Timezone and DeviceCode are not copied back, and a null
		/// stored subtype is mapped as 0.
		/// </summary>
		public static Measurement ToServiceContract (this DbMeasurement measurement)
		{
			return new Measurement {
				GPSLatitude = measurement.GPSLatitude,
				GPSLongitute = measurement.GPSLongitute,
				MeasurementEnd = measurement.MeasurementEnd.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
				MeasurementStart = measurement.MeasurementStart.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
				SynchronizationTime = measurement.SynchronizationTime.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
				MeasurementTypeId = ToMeasurementType (measurement.MeasurementTypeId),
				MeasurementSubtypeId = ToMeasurementSubType ((measurement.MeasurementSubtypeId != null ? (int)measurement.MeasurementSubtypeId : 0)),
				ValueMetric = measurement.Value,
				ValueImperial = measurement.Value,
			};
		}

		public static Measurement ToFatServiceContract (this DbMeasurement measurement)
		{
			Measurement m = new Measurement {
				GPSLatitude = measurement.GPSLatitude,
				GPSLongitute = measurement.GPSLongitute,
				MeasurementEnd = measurement.MeasurementEnd.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
				MeasurementStart = measurement.MeasurementStart.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
				SynchronizationTime = measurement.SynchronizationTime.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
				MeasurementTypeId = ToMeasurementType (measurement.MeasurementTypeId)
			};
			// Unlike ToServiceContract, a null stored subtype leaves MeasurementSubtypeId at the
			// Measurement default instead of mapping 0.
			if (measurement.MeasurementSubtypeId != null)
				m.MeasurementSubtypeId = ToMeasurementSubType ((int)measurement.MeasurementSubtypeId);
			m.ValueMetric = measurement.Value;
			m.ValueImperial = measurement.Value;

			return m;
		}

		/// <summary>
		/// Copies the same fifteen fields that ToDbContract(Notification) writes, so the two
		/// methods mirror each other over these fields.
		/// </summary>
		public static Notification ToServiceContract (this DbNotification not)
		{
			return new Notification {
				TimeText = not.TimeText,
				NotificationID = not.NotificationID,
				AddedOn = not.AddedOn,
				Text = not.Text,
				NotificationTypeID = not.NotificationTypeID,
				CallbackParams = not.CallbackParams,
				Thumbnail = not.Thumbnail,
				PosterUserID = not.PosterUserID,
				PosterPopulationID = not.PosterPopulationID,
				PosterPharmacyID = not.PosterPharmacyID,
				TargetUserID = not.TargetUserID,
				TargetPopulationID = not.TargetPopulationID,
				TargetPopulationAdmins = not.TargetPopulationAdmins,
				TargetAll = not.TargetAll,
				TargetApp = not.TargetApp
			};
		}

		/// <summary>
		/// Today's midnight and 15:00, taken from DateTime.Now once, when the class is first
		/// initialized. They keep that day's date for the life of the process.
		/// </summary>
		static DateTime morningDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
		static DateTime afternoonDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 15, 0, 0);

		public static DbNotification ToDbContract (this Notification not)
		{
			return new DbNotification {
				TimeText = not.TimeText,
				NotificationID = not.NotificationID,
				AddedOn = not.AddedOn,
				Text = not.Text,
				NotificationTypeID = not.NotificationTypeID,
				CallbackParams = not.CallbackParams,
				Thumbnail = not.Thumbnail,
				PosterUserID = not.PosterUserID,
				PosterPopulationID = not.PosterPopulationID,
				PosterPharmacyID = not.PosterPharmacyID,
				TargetUserID = not.TargetUserID,
				TargetPopulationID = not.TargetPopulationID,
				TargetPopulationAdmins = not.TargetPopulationAdmins,
				TargetAll = not.TargetAll,
				TargetApp = not.TargetApp
			};
		}

		/// <summary>
		/// Builds exactly the same record as ToDbContract(Notification).
		/// </summary>
		public static DbNotification ToDbNotification (this Notification not)
		{
			return new DbNotification {
				TimeText = not.TimeText,
				NotificationID = not.NotificationID,
				AddedOn = not.AddedOn,
				Text = not.Text,
				NotificationTypeID = not.NotificationTypeID,
				CallbackParams = not.CallbackParams,
				Thumbnail = not.Thumbnail,
				PosterUserID = not.PosterUserID,
				PosterPopulationID = not.PosterPopulationID,
				PosterPharmacyID = not.PosterPharmacyID,
				TargetUserID = not.TargetUserID,
				TargetPopulationID = not.TargetPopulationID,
				TargetPopulationAdmins = not.TargetPopulationAdmins,
				TargetAll = not.TargetAll,
				TargetApp = not.TargetApp				
			};
		}

		/// <summary>
		/// Copies the fifteen notification fields plus Title and IsRead;
		/// ToServiceContract(DbNotificationMessage) below copies the same set back.
		/// </summary>
		public static DbNotificationMessage ToDbContract (this NotificationMessage message)
		{
			return new DbNotificationMessage {
				TimeText = message.TimeText,
				NotificationID = message.NotificationID,
				AddedOn = message.AddedOn,
				Text = message.Text,
				NotificationTypeID = message.NotificationTypeID,
				CallbackParams = message.CallbackParams,
				Thumbnail = message.Thumbnail,
				PosterUserID = message.PosterUserID,
				PosterPopulationID = message.PosterPopulationID,
				PosterPharmacyID = message.PosterPharmacyID,
				TargetUserID = message.TargetUserID,
				TargetPopulationID = message.TargetPopulationID,
				TargetPopulationAdmins = message.TargetPopulationAdmins,
				TargetAll = message.TargetAll,
				TargetApp = message.TargetApp,
				Title = message.Title,
				IsRead = message.IsRead	
			};
		}
		
		public static NotificationMessage ToServiceContract (this DbNotificationMessage message)
		{
			return new NotificationMessage {
				TimeText = message.TimeText,
				NotificationID = message.NotificationID,
				AddedOn = message.AddedOn,
				Text = message.Text,
				NotificationTypeID = message.NotificationTypeID,
				CallbackParams = message.CallbackParams,
				Thumbnail = message.Thumbnail,
				PosterUserID = message.PosterUserID,
				PosterPopulationID = message.PosterPopulationID,
				PosterPharmacyID = message.PosterPharmacyID,
				TargetUserID = message.TargetUserID,
				TargetPopulationID = message.TargetPopulationID,
				TargetPopulationAdmins = message.TargetPopulationAdmins,
				TargetAll = message.TargetAll,
				TargetApp = message.TargetApp,
				Title = message.Title,
				IsRead = message.IsRead	
			};
		}

		public static DbGoal ToDbContract (this Goal goal)
		{
			// The DbGoal constructor receives the goal value as a float taken from ValueImperial,
			// with null giving 0. GoalSubtypeId is always set to 0.
			return new DbGoal ((float)(goal.ValueImperial != null ? (decimal)goal.ValueImperial : 0)) {
				// There is no fallback here, unlike parseDateTimeFromString below, so a null or
				// unparseable GoalTrackingStart makes DateTime.Parse throw.
				GoalTrackingStart = DateTime.Parse (goal.GoalTrackingStart),
				GoalId = (int)goal.GoalId,
				GoalSubtypeId = 0,
				GoalTypeId = goal.GoalTypeId
			};
		}

		public static DbMiniGroup ToDbContract (this MiniGroup team)
		{
			// Goal types are stored as one comma-separated string. Each byte is appended with a
			// comma and the last comma is cut off, so [1, 4, 7] gives "1,4,7" and an empty list
			// stays an empty string.
			string goalTypes = string.Empty;

			foreach (byte goal in team.GoalTypes) {
				goalTypes += goal.ToString () + ",";
			}

			if (goalTypes != string.Empty) {
				goalTypes = goalTypes.Substring (0, goalTypes.Length - 1);
			}
			// AdminId is read from the leader's user id, so team.Leader must be set.
			return new DbMiniGroup {
				GroupId = team.GroupId,
				Name = team.Name,
				MembersCount = team.MembersCount,
				GroupPicThumbnail = team.GroupPicThumbnail,
				GoalTypes = goalTypes,
				IsMsgBoardLocked = team.MsgBoardLocked,
				AdminId = team.Leader.UserId
			};
		}

		/// <summary>
		/// Returns DateTime.Now (the current date and time) when the string is null or cannot be
		/// parsed. A parse failure is only written to the console.
		/// </summary>
		public static DateTime parseDateTimeFromString (string stringDate)
		{
			DateTime returnDate = DateTime.Now;
			if (stringDate != null) {
				try {
					returnDate = DateTime.Parse (stringDate);
				} catch (Exception e) {
					Console.WriteLine (e.ToString ());
				}
			}

			return returnDate;
		}

		/// <summary>
		/// A null string gives the current moment, as in parseDateTimeFromString. An unparseable
		/// string instead gives today's midnight.
		/// </summary>
		public static DateTime parseDateTimeForSync (string stringDate)
		{
			DateTime returnDate = DateTime.Now;
			if (stringDate != null) {
				try {
					returnDate = DateTime.Parse (stringDate);
				} catch (Exception e) {
					returnDate = new DateTime (returnDate.Year, returnDate.Month, returnDate.Day, 0, 0, 0);
					Console.WriteLine (e.ToString ());
				}
			}

			return returnDate;
		}

		public static MiniGroup ToServiceContract (this DbMiniGroup miniGroup)
		{
			// Reverses the comma join in ToDbContract(DbMiniGroup): empty pieces are skipped, so
			// "" yields an empty list and "1,4,7" yields [1, 4, 7]. Convert.ToByte throws on a
			// piece that is not a whole number from 0 to 255.
			string[] types = miniGroup.GoalTypes.Split (new char[] { ',' });
			List<byte> goals = new List<byte> ();
			foreach (string goalType in types) {
				if (goalType != string.Empty) {
					goals.Add (Convert.ToByte (goalType));
				}
			}
			// Leader is not restored from AdminId, so the returned group has no leader set.
			return new MiniGroup {
				GroupId = miniGroup.GroupId,
				Name = miniGroup.Name,
				MembersCount = miniGroup.MembersCount,
				GroupPicThumbnail = miniGroup.GroupPicThumbnail,
				GoalTypes = goals,
				MsgBoardLocked = miniGroup.IsMsgBoardLocked
			};
		}
	}
}
