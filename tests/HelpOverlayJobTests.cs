using System;
using Android.App;
using DalveTia;
using Xunit;

[Collection("Android host")]
public class HelpOverlayJobTests
{
	/// <summary>Runs the host commands in turn and returns the last screen.</summary>
	static string Run(params string[] commands)
	{
		string screen = null;
		foreach (var command in commands)
			screen = HostShell.Execute(command);
		return screen;
	}

	// J16: the flower's help pages forward and back and closes with Done; nutrition's help closes with Done;
	// the weight chart's help pages to its last page (no Next there) and closes.
	[Fact]
	public void HelpOverlaysPageThroughAndClose()
	{
		AppDriver.SignInAsNewUser();
		HostShell.Settle();
		Assert.Contains("page=1/2", Run("tap helpButton", "tap btnNext"));
		Assert.Contains("page=0/2", Run("tap btnBack"));
		Assert.Contains("screen: MainScreenActivity", Run("tap btnNext", "tap btnDone"));

		// The nutrition petal is the view the flower looks up under the hydration id.
		Assert.Contains("screen: OverlayNutritionActivity", Run("tap progressBarHydration", "tap imgHelp"));
		Assert.Contains("screen: NutritionActivity", Run("tap btnDone"));

		// The first weight chart of a user with no scale offers one; the user cancels it.
		var last = Run("back", "tap progressBarWeight", "tap cancelTextview", "tap weightOverlayHelpButton", "tap btnNext", "tap btnNext", "tap btnNext");
		Assert.Contains("page=3/4", last);
		Assert.DoesNotContain("#btnNext", last);
		Assert.Contains("screen: ChartActivity", Run("tap btnClose"));
		HostShell.Settle();
		AppDriver.AssertNoCrashes();
	}
}
