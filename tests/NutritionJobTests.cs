using System;
using System.Linq;
using Android.App;
using Android.Views;
using DalveTia;
using DalveTia.Activities;
using Xunit;
using Id = DalveTia.Resource.Id;

[Collection("Android host")]
public class NutritionJobTests
{
	/// <summary>The user drags a food group's ruler from its handle by that many pixels and lets go.</summary>
	static void DragRuler(int groupLayout, int ruler, float pixels)
	{
		Host.RunOnUi(() => {
			var view = Host.Current.FindViewById(groupLayout).FindViewById(ruler);
			long now = Environment.TickCount64;
			view.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, 10, 0, 0));
			view.DispatchTouchEvent(MotionEvent.Obtain(now, now + 100, MotionEventActions.Move, 10 + pixels, 0, 0));
			view.DispatchTouchEvent(MotionEvent.Obtain(now, now + 200, MotionEventActions.Up, 10 + pixels, 0, 0));
		});
		HostShell.Settle();
	}

	// J15: the nutrition petal opens the food-group rulers; each drag stores that group's servings for now,
	// the rings and the day's time-of-day bars follow, and History lists them by time, then by type.
	[Fact]
	public void FoodGroupRulersStoreServingsThatRingsChartAndHistoryShow()
	{
		AppDriver.SignInAsNewUser();
		HostShell.Settle();
		// The nutrition petal is the view the flower looks up under the hydration id.
		HostShell.Execute("tap progressBarHydration");
		Assert.True(Host.WaitFor(() => Host.Current?.GetType().Name == "NutritionActivity", AppDriver.Timeout), Host.Describe());
		DragRuler(Id.grain_layout, Id.NutHorizontalScrollView, 500);
		DragRuler(Id.fruit_layout, Id.NutHorizontalScrollView, 300);
		DragRuler(Id.dairy_layout, Id.NutHorizontalScrollView, 200);
		DragRuler(Id.vegetable_layout, Id.scroller, 400);
		DragRuler(Id.protein_layout, Id.scroller, 300);

		var groups = new[] { DBEnums.MeasureSubtype.Grains, DBEnums.MeasureSubtype.Fruits, DBEnums.MeasureSubtype.Dairy, DBEnums.MeasureSubtype.Vegetables, DBEnums.MeasureSubtype.Proteins };
		Assert.Equal(new[] { 3.5m, 1.5m, 1m, 2.5m, 1.5m }, groups.Select(g => DatabaseHelper.GetDailyNutritionSubtype(DateTime.Today, g).Sum(m => m.Value)));
		var screen = HostShell.Screen();
		Assert.Contains("#value_nutation_grain \"3½ / 6\"", screen);
		Assert.Contains("#value_nutation_dairy \"1 / 3\"", screen);
		int hour = DateTime.Now.Hour, band = hour < 4 ? 0 : hour < 11 ? 1 : hour < 17 ? 2 : hour < 22 ? 3 : 4;
		var bars = Host.RunOnUi(() => Host.Current.FindViewById<BarChart.BarChartView>(Id.barChartView_nutrition).ItemsSource.Select(b => b.Value).ToArray());
		Assert.Equal(new[] { 3.5f, 1.5f, 1f, 2.5f, 1.5f }, bars.Skip(band * 5).Take(5));

		Assert.Contains("items=6", HostShell.Execute("tap btnHistory"));
		Assert.Contains("items=10", HostShell.Execute("tap btnType"));
		HostShell.Settle();
		AppDriver.AssertNoCrashes();
	}
}
