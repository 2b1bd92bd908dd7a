/*
 * Drives a full sign-up through the app's screens on the Android host, then checks what reached
 * the service. A simulated scale is put in Bluetooth range with a weight on it before the app
 * starts, so the account screen can add it and read from it. An already registered user supplies a
 * taken email to bring up the refusal dialog. After registration, the test logs in on the service
 * as the new user and checks the device, the picture and the single weight measurement.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Widget;
using DalveTia;
using DalveTia.Activities;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class SignUpTests
{
	// A 1x1 PNG: the photo the user picks in the gallery.
	static readonly byte[] Photo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

	// J6: new account -> the simulated scale added and read -> email (a taken one refused) -> stats ->
	// profile with photo -> registered on the server with the scale, its weight and the picture -> dashboard.
	[Fact]
	public void SignUpWithTheScaleRegistersTheUser()
	{
		AppDriver.FreshDevice();
		var scale = new SimulatedScale();
		BluetoothAdapter.DefaultAdapter.SetDevicesInRange(scale);
		// The weight is set before the scan, so the scale has a reading when it is added; the
		// final range check is built around this 72.5.
		HostShell.Execute("stand 72.5");
		var taken = AppDriver.RegisterUser();

		Host.StartMain();
		AppDriver.WaitFor<MainActivity>();
		AppDriver.Tap(Id.buttonNewAccount);
		AppDriver.WaitFor<CreateAccountActivity>();
		AppDriver.Tap(Id.btnAdd);
		Assert.Contains("bluetooth icon", AppDriver.WaitForDialog());
		Host.PressDialogButton("Yes");
		Assert.True(Host.WaitFor(() => Host.Current.FindViewById(Id.stateScaleAdded).Visibility == Android.Views.ViewStates.Visible, AppDriver.Timeout), Host.Describe());
		AppDriver.Tap(Id.imgNext);

		AppDriver.WaitFor<CreateProfileActivity>();
		AppDriver.Type(Id.emailTextView, taken.Email);
		AppDriver.Type(Id.retypeEmailTextView, taken.Email);
		AppDriver.Tap(Id.nextButton);
		Assert.Equal(Host.RunOnUi(() => Host.Current.GetString(Resource.String.EmailAddressExistsMessage)), AppDriver.WaitForDialog());
		Host.PressDialogButton("OK");
		// A random 10-character suffix keeps the name and email unused across runs, and the same
		// name is typed later as the username.
		string name = "n" + Guid.NewGuid().ToString("N").Substring(0, 10);
		string email = name + "@test.example.com";
		AppDriver.Type(Id.emailTextView, email);
		AppDriver.Type(Id.retypeEmailTextView, email);
		AppDriver.Tap(Id.nextButton);

		AppDriver.WaitFor<SaveUserActivity>();
		// Both seek bars are moved inside one UI-thread call because they are live views of the
		// current activity.
		Host.RunOnUi(() => {
			Host.Current.FindViewById<SeekBar>(Id.ageSeekBar).SeekByUser(30);
			Host.Current.FindViewById<SeekBar>(Id.heightSeekBar).SeekByUser(70);
		});
		AppDriver.Menu(Id.save);

		AppDriver.WaitFor<CreateProfileDataActivity>();
		AppDriver.Type(Id.usernameEditText, name);
		AppDriver.Type(Id.createProfileDataPassword, "secret1");
		AppDriver.Type(Id.createProfileDataRetype, "secret1");
		AppDriver.Type(Id.firstNameProfileDataEditText, "Anna");
		AppDriver.Type(Id.lastNameProfileDataEditText, "Smith");
		Host.RunOnUi(() => Host.Current.FindViewById<RadioButton>(Id.createProfileDataFemaleRadioButton).Checked = true);
		AppDriver.Tap(Id.ImageViewProfilePicture);
		// The picture is written to the host's data directory first, because the content pick
		// hands the app that file's path.
		string photo = Path.Combine(Host.DataDirectory, "photo.png");
		File.WriteAllBytes(photo, Photo);
		Host.PickContent(photo);
		AppDriver.Menu(Id.menu_actions_save);

		AppDriver.WaitFor<RegistrationDoneActivity>();
		AppDriver.Tap(Id.br_ok_button);
		AppDriver.WaitFor<MainScreenActivity>();
		AppDriver.Settle();

		Assert.Equal(email, DatabaseHelper.GetCurrentUser().Email);
		var server = ServiceHandler.Instance.Login(new Login(email, "secret1", "1", 2));
		Assert.Equal(scale.Address, Assert.Single(server.User.Devices).DeviceCode);
		Assert.False(string.IsNullOrEmpty(server.User.UserPic));
		// The weight goes up with type 0: Converter.ToMeasurementType has no case for weight.
		var sent = ServiceHandler.Instance.GetFilteredMeasurements(server.Session.SessionId, new Filters.MeasurementsFilter { NoWindowFilter = true });
		// The range leaves room around the 72.5 stood on the scale rather than demanding that
		// exact value.
		Assert.InRange(Assert.Single(sent).ValueMetric.Value, 72.4m, 72.7m);
		// The subtype, not the type, is what marks the measurement as coming from the scale.
		Assert.Equal((short)DBEnums.MeasureSubtype.Scale, sent[0].MeasurementSubtypeId);
		AppDriver.AssertNoCrashes();
	}
}
