/*
 * Follows a registered user through a password reset and then a restart. It checks that the app
 * brings down a water measurement placed on the service 30 days back, and later a first name
 * changed on the service. The temporary password is read from the service replacement's log, and
 * logging in with it must land on ResetPasswordActivity with CommunicationService running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using DalveTia;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class CommunicationServiceJobTests
{
	// B1: ResetPasswordActivity starts and binds CommunicationService, whose GetMeasurements loads the user's
	// measurements from the server, older ones too (the dashboard's own sync reaches back two weeks only);
	// after a restart the launcher's login goes through the service's Login, which stores the server's user.
	[Fact]
	public void ServiceLoadsTheMeasurementsAndTheUser()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		var day = DateTime.Today.AddDays(-30).AddHours(9);
		var session = ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2)).Session.SessionId;
		ServiceHandler.Instance.RegisterMultipleMeasurements(session, new List<Measurement> { new Measurement {
			UserId = user.UserId, MeasurementTypeId = 2, ValueMetric = 500, ValueImperial = 17,
			MeasurementStart = day.ToString(PivotalService.Store.DateFormat), MeasurementEnd = day.ToString(PivotalService.Store.DateFormat) } });
		Assert.True(ServiceHandler.Instance.ResetPasswordViaMail(user.Email, "2"));
		// Last takes this user's newest matching mail if the log holds several.
		string temp = ServerLog.Lines.Select(l => Regex.Match(l, "^Mail to " + Regex.Escape(user.Email) + ": your temporary password is (\\w+)$")).Last(m => m.Success).Groups[1].Value;

		AppDriver.LogIn(user.Email, temp);
		AppDriver.WaitFor<ResetPasswordActivity>();
		Assert.Contains(Host.Services, s => s is CommunicationService);
		AppDriver.Type(Id.newPasswordEditText, "newsecret");
		AppDriver.Type(Id.newPassword2EditText, "newsecret");
		AppDriver.Tap(Id.resetButton);
		Assert.Equal("Reset password successful!", AppDriver.WaitForDialog());
		Host.PressDialogButton("OK");
		AppDriver.WaitFor<MainScreenActivity>();
		Assert.True(Host.WaitFor(() => DatabaseHelper.GetMeasurementsFromStartDate(day.AddDays(-1)).Any(m => m.MeasurementTypeId == 2 && m.Value == 500), AppDriver.Timeout));

		var changed = ServiceHandler.Instance.GetUser(GlobalBundle.session.SessionId);
		changed.FirstName = "Berta";
		ServiceHandler.Instance.UpdateProfile(GlobalBundle.session.SessionId, changed);
		// Resets the host and drops the in-memory session but keeps the database and preferences,
		// unlike FreshDevice, so the launcher signs in again as after a restart.
		Host.Reset();
		GlobalBundle.session = null;
		Host.StartMain();
		AppDriver.WaitFor<MainScreenActivity>();
		// Passes only once that login has stored the server's user, with the changed name,
		// locally.
		Assert.True(Host.WaitFor(() => DatabaseHelper.GetCurrentUser().FirstName == "Berta", AppDriver.Timeout));
		AppDriver.AssertNoCrashes();
	}
}
