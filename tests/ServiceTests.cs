/*
 * Exercises the service handler directly, without the app's screens; the constructor starts the
 * local service and takes the shared handler instance. The tests cover registration and login with
 * their error messages, refusal of an unknown session through the error event, and storing
 * measurements before reading them back by filter and by sync date.
 */
using System;
using System.Collections.Generic;
using GalriVel;
using Xunit;
using static GalriVel.Filters;

public class ServiceTests
{
	readonly ServiceHandler service;

	public ServiceTests()
	{
		LocalService.Start();
		service = ServiceHandler.Instance;
	}

	LoginReturn NewUser(string email)
	{
		return service.RegisterUserDevice(new User { Email = email, Password = "secret", ProfileName = email.Split('@')[0] }, CallerApps.ObbeTec);
	}

	[Fact]
	public void RegisterThenLogIn()
	{
		// A fresh GUID-based address keeps the email unused, so the first IsEmailTaken check is
		// false.
		string email = Guid.NewGuid().ToString("N") + "@test.local";
		Assert.False(service.IsEmailTaken(email, CallerApps.ObbeTec));
		LoginReturn registered = NewUser(email);
		Assert.True(service.IsEmailTaken(email, CallerApps.ObbeTec));
		// Registering an email that is already taken returns null rather than throwing.
		Assert.Null(NewUser(email));

		LoginReturn login = service.Login(new Login(email, "secret", "1", 2));
		Assert.Equal(registered.User.UserId, login.User.UserId);
		Assert.Equal(login.User.UserId, login.Session.UserId);
		Assert.False(login.IsSucessWithTempPassword);
		Assert.Equal(email, service.GetUser(login.Session.SessionId).Email);

		Assert.Equal("The password you entered is invalid", Assert.Throws<Exception>(() => service.Login(new Login(email, "wrong", "1", 2))).Message);
		Assert.Equal("The email you entered is not registered or invalid", Assert.Throws<Exception>(() => service.Login(new Login("x" + email, "secret", "1", 2))).Message);
	}

	[Fact]
	public void UnknownSessionIsRefusedAndReported()
	{
		int raised = 0;
		EventHandler count = (s, e) => raised++;
		// The handler instance is shared across tests, so the counter is detached in finally;
		// otherwise it would keep counting errors raised by later tests.
		service.ErrorHandeler += count;
		try
		{
			Assert.Null(service.GetUser("nosuchsession"));
			Assert.Equal(403, service.UpdateProfile("nosuchsession", new User()));
			// The unknown-session lookup and the refused update each raise the event once, giving
			// 2.
			Assert.Equal(2, raised);
		}
		finally
		{
			service.ErrorHandeler -= count;
		}
	}

	[Fact]
	public void MeasurementsAreStoredAndReadBackByFilter()
	{
		string sid = NewUser(Guid.NewGuid().ToString("N") + "@test.local").Session.SessionId;
		Measurement Steps(string day, short type, decimal value) => new Measurement { MeasurementStart = day + " 08:00:00", MeasurementEnd = day + " 09:00:00", MeasurementTypeId = type, ValueMetric = value };
		Assert.True(service.RegisterMultipleMeasurements(sid, new List<Measurement> { Steps("2026-03-01", 4, 1200), Steps("2026-03-02", 4, 800), Steps("2026-03-01", 2, 500) }));

		// Of the three stored measurements, only the type 4 entry dated 2026-03-01 matches both
		// the day window and the type, so exactly one comes back, carrying 1200.
		var steps = service.GetFilteredMeasurements(sid, new MeasurementsFilter { StartDate = "2026-03-01 00:00:00", EndDate = "2026-03-01 23:59:59", MeasurementType = 4 });
		Assert.Equal(1200, Assert.Single(steps).ValueMetric);

		var day = service.GetMeasurementsLastSynceDateFromDate(sid, new List<SyncDate> { new SyncDate("2026-03-01 00:00:00", "2026-03-01 00:00:00") });
		// Two of the three stored measurements are expected back for the 2026-03-01 sync date.
		Assert.Equal(2, day.Count);
	}
}
