/*
 * Displays a single-screen nutrition overlay whose Done button finishes the activity and returns
 * to the screen below it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
 

namespace DalveTia.Activities
{
    [Activity(Label = "OverlayNutritionActivity", Theme = "@style/NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OverlayNutritionActivity : Android.App.Activity
    {
        private Button doneButton; 

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.OverlayNutritionView);

            doneButton = FindViewById<Button>(Resource.Id.btnDone);
            doneButton.Click += BackToDashboardClick;
        }

        void BackToDashboardClick (object sender, EventArgs e)
        {
            Finish(); 
        }
    }
}
