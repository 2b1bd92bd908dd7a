using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using DalveTia;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class PasswordTests
{
	static string TemporaryPassword(string email) =>
		ServerLog.Lines.Select(l => Regex.Match(l, "^Mail to " + Regex.Escape(email) + ": your temporary password is (\\w+)$")).Last(m => m.Success).Groups[1].Value;

	// J3: Login -> Forgot password: a malformed email is refused on the screen, an unknown one by the server;
	// for a registered one the server mails (logs) a temporary password and the screen closes.
	[Fact]
	public void ForgotPasswordMailsATemporaryPassword()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		Host.StartMain();
		AppDriver.WaitFor<MainActivity>();
		AppDriver.Tap(Id.buttonLogin);
		AppDriver.WaitFor<LoginActivity>();
		AppDriver.Tap(Id.loginForgotPasswordButton);
		AppDriver.WaitFor<ForgotPasswordActivity>();

		AppDriver.Type(Id.emailAddress, "anna@mail");
		AppDriver.Tap(Id.sendButton);
		Assert.Equal("Please enter a valid e-mail address!", AppDriver.WaitForDialog());
		Host.PressDialogButton("OK");
		AppDriver.Type(Id.emailAddress, "nobody." + user.Email);
		AppDriver.Tap(Id.sendButton);
		Assert.StartsWith("We were unable to complete your request.", AppDriver.WaitForDialog());
		Host.PressDialogButton("OK");

		AppDriver.Type(Id.emailAddress, user.Email);
		AppDriver.Tap(Id.sendButton);
		AppDriver.WaitFor<LoginActivity>();
		Assert.NotEmpty(TemporaryPassword(user.Email));
		AppDriver.AssertNoCrashes();
	}

	// J4: logging in with the temporary password opens ResetPasswordActivity; the new password is saved on
	// the server, the user's data is loaded and the dashboard opens.
	[Fact]
	public void TemporaryPasswordLeadsToResetAndTheDashboard()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		Assert.True(ServiceHandler.Instance.ResetPasswordViaMail(user.Email, "2"));
		AppDriver.LogIn(user.Email, TemporaryPassword(user.Email));
		AppDriver.WaitFor<ResetPasswordActivity>();
		AppDriver.Type(Id.newPasswordEditText, "newsecret");
		AppDriver.Type(Id.newPassword2EditText, "newsecret");
		AppDriver.Tap(Id.resetButton);
		Assert.Equal("Reset password successful!", AppDriver.WaitForDialog());
		Host.PressDialogButton("OK");
		AppDriver.WaitFor<MainScreenActivity>();
		AppDriver.Settle();
		Assert.Single(Host.Activities.OfType<MainScreenActivity>());

		Assert.Equal(user.Email, DatabaseHelper.GetCurrentUser().Email);
		Assert.Equal(user.UserId, ServiceHandler.Instance.Login(new Login(user.Email, "newsecret", "1", 2)).User.UserId);
		AppDriver.AssertNoCrashes();
	}
}
