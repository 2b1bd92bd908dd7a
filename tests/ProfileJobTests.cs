using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Widget;
using DalveTia;
using DalveTia.Activities;
using GalriVel;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class ProfileJobTests
{
	// A 1x1 PNG: the photo the user picks in the gallery.
	static readonly byte[] Photo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

	/// <summary>A registered user whose profile on the server has a town, an about text and a photo, signed in.</summary>
	static User SignInWithProfile()
	{
		AppDriver.FreshDevice();
		var user = AppDriver.RegisterUser();
		var back = ServiceHandler.Instance.Login(new Login(user.Email, user.Password, "1", 2));
		ServiceHandler.Instance.SetPicture(back.Session.SessionId, Photo);
		back.User.City = "Salem";
		back.User.State = "Oregon";
		back.User.About = "Runs every morning";
		back.User.IsPublic = true;
		ServiceHandler.Instance.UpdateProfile(back.Session.SessionId, back.User);
		AppDriver.LogIn(user.Email, user.Password);
		AppDriver.WaitFor<MainScreenActivity>();
		return ServiceHandler.Instance.GetUser(GlobalBundle.session.SessionId);
	}

	static string Text(int id) => Host.RunOnUi(() => Host.Current.FindViewById<TextView>(id).Text);

	// J22: the Profile tab shows the user's name, town, about text, photo and the version; its links open
	// Goals, Edit profile, Settings and the privacy page.
	/// <summary>The profile's picture view shows the bitmap the image loader fetched from the picture's address.</summary>
	static void AssertShowsPicture(string picture)
	{
		var cache = UniversalImageLoader.Core.ImageLoader.Instance.MemoryCache;
		// The loader fetches in the background; the view shows what it had until the new bitmap is set (a bitmap the
		// weak cache has let go matches nothing).
		Host.WaitFor(() => cache.Keys().Where(key => key.Contains(picture)).Select(cache.Get).Where(bitmap => bitmap != null)
			.Contains((Host.Current.FindViewById<ImageView>(Id.imageViewUserPicture).Drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap), AppDriver.Timeout);
		string address = Assert.Single(cache.Keys(), key => key.Contains(picture));
		Assert.Same(cache.Get(address), Host.RunOnUi(() => ((Android.Graphics.Drawables.BitmapDrawable)Host.Current.FindViewById<ImageView>(Id.imageViewUserPicture).Drawable).Bitmap));
	}

	[Fact]
	public void ProfileTabShowsTheUserAndOpensItsLinks()
	{
		var user = SignInWithProfile();
		HostShell.Execute("tap profileButton");
		Assert.Equal(user.ProfileName, Text(Id.UserFullName));
		Assert.Equal("Salem, Oregon", Text(Id.UserLocation));
		Assert.Equal("Runs every morning", Text(Id.UserAbout));
		Assert.Equal("Public", Text(Id.UserPrivacy));
		Assert.Equal(UserDefaultsHelper.GetVersionNumber(), Text(Id.versionNumberInProfile));
		AssertShowsPicture(user.UserPic);

		HostShell.Execute("tap goalSettingsBtn");
		AppDriver.WaitFor<GoalSettingsActivity>();
		HostShell.Execute("back");
		HostShell.Execute("tap EditProfileButton");
		AppDriver.WaitFor<EditProfileActivity>();
		HostShell.Execute("back");
		HostShell.Execute("tap settingsButton");
		AppDriver.WaitFor<SettingsActivity>();
		HostShell.Execute("back");
		HostShell.Execute("tap privacyPolicyButton");
		Assert.Equal("http://app.example/privacy-policy.html", Host.BrowserHistory.Last());

		AppDriver.AssertNoCrashes();
	}

	// J23: Profile -> Edit profile -> a new user name and photo -> save: UpdateProfile and SetPicture reach the
	// server, and the Profile tab shows the new name and photo.
	[Fact]
	public void EditProfileSavesNameAndPhoto()
	{
		var user = SignInWithProfile();
		HostShell.Execute("tap profileButton");
		HostShell.Execute("tap EditProfileButton");
		AppDriver.WaitFor<EditProfileActivity>();
		string name = "n" + Guid.NewGuid().ToString("N").Substring(0, 10);
		HostShell.Execute("type editProfileUsername " + name);
		HostShell.Execute("tap editProfilePicture");
		string photo = Path.Combine(Host.DataDirectory, "photo.png");
		File.WriteAllBytes(photo, Photo);
		HostShell.Execute("pick " + photo);
		HostShell.Execute("check editProfilePublic off");
		HostShell.Execute("menu menu_actions_save");
		AppDriver.WaitFor<MainScreenActivity>();

		var server = ServiceHandler.Instance.GetUser(GlobalBundle.session.SessionId);
		Assert.Equal(name, server.ProfileName);
		Assert.Equal("Salem", server.City);
		Assert.NotEqual(user.UserPic, server.UserPic);
		Assert.Equal(name, Text(Id.UserFullName));
		Assert.NotEqual("Public", Text(Id.UserPrivacy));
		AssertShowsPicture(server.UserPic);
		AppDriver.AssertNoCrashes();
	}

	// J25: the drawer's Support item opens the browser at the support address (the Profile tab's privacy link
	// is in J22).
	[Fact]
	public void SupportLinkOpensTheBrowser()
	{
		AppDriver.SignInAsNewUser();
		HostShell.Execute("tap icDrawer");
		var screen = HostShell.Execute("tap left_drawer[5]");
		Assert.Contains("browser: " + Global.ObbeTecSupportLink, screen);
		Assert.Equal(Global.ObbeTecSupportLink, Host.BrowserHistory.Last());
		AppDriver.AssertNoCrashes();
	}
}
