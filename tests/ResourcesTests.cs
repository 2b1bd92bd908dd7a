using System;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;
using Xunit;

public class ResourcesTests
{
	// The build step's Resource class and the resource table read from the copied Resources/ agree:
	// MainActivity's layout holds its login button, of the type it is looked up as.
	[Fact]
	public void MainLayoutAndItsLoginButton()
	{
		AppResources.Load(typeof(DalveTia.Resource).Assembly, AppContext.BaseDirectory);
		Assert.Equal(DalveTia.Resource.Layout.Main, AppResources.IdOf("layout", "Main"));
		Assert.Equal(("id", "buttonLogin"), AppResources.NameOf(DalveTia.Resource.Id.buttonLogin));
		XNamespace android = "http://schemas.android.com/apk/res/android";
		var button = AppResources.Xml(DalveTia.Resource.Layout.Main).Descendants()
			.Single(e => (string)e.Attribute(android + "id") == "@+id/buttonLogin");
		Assert.Equal("Button", button.Name.LocalName);
		Assert.Equal(DalveTia.Resource.Id.buttonLogin, int.Parse(AppResources.Resolve("@+id/buttonLogin")));
		Assert.Equal(5, DalveTia.Resource.Styleable.ProgressCircle_wheelBarWidth);
	}
}
