/*
 * Checks the app's static helpers on a loaded Android host: input validators, reminder trigger
 * times, which preferences ResetAllDefaults keeps, conversion of measurements and users to and
 * from the server contract, and the database's daily totals and per-weekday goals. The classes in
 * the "Android host" collection call AppHost.Start first. ConverterTests runs without the host.
 * xUnit runs no two tests of one collection in parallel, so those tests never overlap on the
 * shared preferences and database.
 */
using System;
using System.Globalization;
using System.IO;
using DalveTia;
using GalriVel;
using Xunit;

[Collection("Android host")]
public class UserDefaultsHelperTests
{
	public UserDefaultsHelperTests()
	{
		// AppHost.Start is empty. Calling it only forces AppHost's static constructor to run, so
		// the host is loaded once, whatever the number of test instances.
		AppHost.Start();
	}

	[Fact]
	public void Validators()
	{
		Assert.True(UserDefaultsHelper.IsEmailAddress("anna.smith+fit@mail.example.com"));
		Assert.False(UserDefaultsHelper.IsEmailAddress("anna@mail"));
		Assert.False(UserDefaultsHelper.IsEmailAddress("anna smith@mail.com"));
		Assert.True(UserDefaultsHelper.CheckValidName("Mary-Ann O'Neil"));
		Assert.False(UserDefaultsHelper.CheckValidName("Jo$h"));
		Assert.False(UserDefaultsHelper.CheckValidName(""));
		Assert.True(UserDefaultsHelper.CheckIsNetworkNotification(12));
		Assert.False(UserDefaultsHelper.CheckIsNetworkNotification(33));
	}

	[Fact]
	public void ReminderIsTodayAndTomorrowAtTheSameTime()
	{
		// Both triggers are epoch milliseconds turned into local time, so they are compared with
		// the machine's own today and tomorrow.
		var today = DateTimeOffset.FromUnixTimeMilliseconds(UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis).LocalDateTime;
		var tomorrow = DateTimeOffset.FromUnixTimeMilliseconds(UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis).LocalDateTime;
		Assert.Equal(DateTime.Today, today.Date);
		Assert.Equal(DateTime.Today.AddDays(1), tomorrow.Date);
		Assert.Equal(today.TimeOfDay, tomorrow.TimeOfDay);
	}

	[Fact]
	public void ResetKeepsLoginAndBandAddressesAndRearmsDialogs()
	{
		UserDefaultsHelper.SetUserEmail("anna@mail.example.com");
		UserDefaultsHelper.SetStringForKey("band-code-1", "00:11:22:33:44:55");
		UserDefaultsHelper.SetServiceSyncDate("2026-12-01 10:00:00");
		UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(2);
		UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowBandDialog, "false");

		// ResetAllDefaults must keep the login email and the band address key. It must empty the
		// sync date, zero the Bluetooth restart count and set the band dialog flag back to "true".
		UserDefaultsHelper.ResetAllDefaults();

		Assert.Equal("anna@mail.example.com", UserDefaultsHelper.GetUserEmail());
		Assert.Equal("00:11:22:33:44:55", UserDefaultsHelper.GetStringForKey("band-code-1"));
		Assert.Equal(string.Empty, UserDefaultsHelper.GetServiceSyncDate());
		Assert.Equal(0, UserDefaultsHelper.GetRestartBluetoothCountRegisterUser());
		Assert.Equal("true", UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowBandDialog));
	}
}

public class ConverterTests
{
	[Fact]
	public void MeasurementRoundTripsThroughTheServerContract()
	{
		var local = new DbMeasurement {
			MeasurementTypeId = (short)DBEnums.MeasurementType.Sleep,
			MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Medium,
			MeasurementStart = new DateTime(2026, 3, 4, 23, 40, 0, 350),
			MeasurementEnd = new DateTime(2026, 3, 5, 0, 0, 0),
			SynchronizationTime = new DateTime(2026, 3, 5, 7, 15, 42),
			Value = 12
		};

		var server = local.ToServiceContract();
		Assert.Equal("2026-03-05 07:15:42", server.SynchronizationTime);
		// The start's 350 milliseconds appear as ".35", while the whole-second sync time has no
		// fraction. The server string drops the fraction's trailing zeros, and the round trip
		// below must still restore the milliseconds exactly.
		Assert.Equal("2026-03-04 23:40:00.35", server.MeasurementStart);
		var back = server.ToDBContract();

		Assert.Equal(local.MeasurementTypeId, back.MeasurementTypeId);
		Assert.Equal(local.MeasurementSubtypeId, back.MeasurementSubtypeId);
		Assert.Equal(local.MeasurementStart, back.MeasurementStart);
		Assert.Equal(local.MeasurementEnd, back.MeasurementEnd);
		Assert.Equal(local.SynchronizationTime, back.SynchronizationTime);
		Assert.Equal(12m, back.Value);
	}

	[Fact]
	public void UserFromTheServerKeepsItsDatesAndMetricUnit()
	{
		var user = new User { DateOfBirth = "1990-05-17 00:00:00", RegistrationDate = "2026-01-02 03:04:05", WeightMetric = 70.5m, Gender = false };

		var dbUser = user.ToDBContract();

		Assert.Equal(new DateTime(1990, 5, 17), dbUser.BirthDate);
		Assert.Equal(DateTime.ParseExact(user.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture), dbUser.RegistrationDate);
		// With only WeightMetric set, the local row is expected to get measurement unit 1, and
		// Gender false maps to Female.
		Assert.Equal(1, dbUser.MeasurementUnit);
		Assert.Equal((int)DBEnums.Gender.Female, dbUser.Gender);
	}
}

[Collection("Android host")]
public class DatabaseHelperTests
{
	public DatabaseHelperTests()
	{
		AppHost.Start();
		DatabaseHelper.CreateDatabase();
	}

	[Fact]
	public void DailyTotalsAddUpTheDay()
	{
		var day = new DateTime(2026, 2, 10);
		foreach (var (hour, steps) in new[] { (8, 1200), (9, 300), (23, 500) })
		{
			var start = day.AddHours(hour);
			DatabaseHelper.InsertMeasurement(new DbMeasurement { MeasurementTypeId = (short)DBEnums.MeasurementType.Steps, Value = steps, MeasurementStart = start, MeasurementEnd = start.AddMinutes(20), SynchronizationTime = start });
		}
		// This 9999-step row is synchronized on the day but starts at midnight of the next day.
		// The expected 1200 + 300 + 500 = 2000 therefore shows that days follow MeasurementStart,
		// and the 23:00 row still counts.
		DatabaseHelper.InsertMeasurement(new DbMeasurement { MeasurementTypeId = (short)DBEnums.MeasurementType.Steps, Value = 9999, MeasurementStart = day.AddDays(1), MeasurementEnd = day.AddDays(1).AddMinutes(20), SynchronizationTime = day });
		// Six 20-minute sleep slots pass the values 0, 20, …, 100. The expected sleep total is 6 *
		// 20 = 120, the slots' length, not the values' sum of 300.
		for (int slot = 0; slot < 6; slot++)
			MeasurementsHelper.InsertSleepMovements(slot * 20, day.AddMinutes(slot * 20), day.AddMinutes(slot * 20 + 20));

		DatabaseHelper.SetDailyTotalForTimeSpan(day, day, DBEnums.MeasurementType.Steps, DBEnums.MeasurementType.Sleep);

		var best = DatabaseHelper.GetPersonalBest(DBEnums.MeasurementType.Steps);
		Assert.Equal(2000, best.DailyTotal);
		Assert.Equal(day, best.Date.Date);
		Assert.Equal(6 * 20, DatabaseHelper.GetPersonalBest(DBEnums.MeasurementType.Sleep).DailyTotal);
	}

	[Fact]
	public void GoalValuesForADateAreThatWeekdaysValuesOfTheGoalsSwitchedOn()
	{
		DatabaseHelper.InsertOrUpdateGoalSettings(new DbGoalSettings { IsStepsGoalOn = true, IsSleepGoalOn = false });
		DatabaseHelper.InsertOrUpdateGoal(new DbGoal { GoalTypeId = (int)DBEnums.GoalType.Steps, GoalTrackingStart = DateTime.Now, MondayValue = 8000, TuesdayValue = 9000, SundayValue = 4000 });
		DatabaseHelper.InsertOrUpdateGoal(new DbGoal { GoalTypeId = (int)DBEnums.GoalType.Sleep, GoalTrackingStart = DateTime.Now, TuesdayValue = 480 });

		var tuesday = DatabaseHelper.GetGoalValuesForDate(new DateTime(2026, 2, 10));
		var sunday = DatabaseHelper.GetGoalValuesForDate(new DateTime(2026, 2, 15));

		Assert.Equal(9000, tuesday.StepsGoal);
		// 10 February 2026 is a Tuesday and 15 February a Sunday. The sleep goal has a Tuesday
		// value of 480 but is switched off, so it reads 0.
		Assert.Equal(0, tuesday.SleepTimeGoal);
		Assert.Equal(4000, sunday.StepsGoal);
	}
}
