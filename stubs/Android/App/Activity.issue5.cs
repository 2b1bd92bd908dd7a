// Stand-in for Android.App.Activity.RunOnUiThread (Xamarin.Android).
using System;

namespace Android.App
{
	public partial class Activity
	{
		public void RunOnUiThread(Action action)
		{
			action();
		}
	}
}
