/*
 * Shows the vegetable total for the shared selected date, its percentage of a target, and a
 * horizontal slider whose view holds a reference back to this fragment. The host must be a
 * NutritionActivity: OnAttach stores it, OnCreateView binds the views and loads the goal records
 * for dyOfWeek, and OnResume or resetValues reloads the totals from the database. SetCurrentValue
 * adds an amount at once, stores it on a background task, and then refreshes the activity's
 * vegetable progress, its nutrition progress and its bar chart. UpdateTextViewOnly changes the
 * labels without storing anything.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalriVel;
using DalveTia.Fragments;
using DalveTia.Helpers;
using System.Threading.Tasks;
using System.Globalization;
using Android.Provider;





namespace DalveTia
{
	public class FragmentVegatables : Fragment,ISliderUpdatable
    {
		DateTime dyOfWeek;
		public FlowerProgress progress;
        DatePickerFragment fragment;
		TextView dummyTextView;
		TextView _vegetableValue;
		private TextView veggyPercentage;
		MyHorizontalScrollView myScrollView;
		Android.Views.View root;
		float initialX;
		float oldX;
		int first;
		double currentValue;
		string measureUnit;
		Android.App.Activity mActivity;
		DbGoalValues goals;
        DbDailyProgress dailyProgress;
		DbGoalSettings goalSettings;
		DateTime startTemp;
		DateTime endTemp;
        private int age;

        private bool isMale;

        private float targetVeggy;

        private bool toClick = true;
        private int valueToAdd = 1;
        private bool isLeftToRight = true;

		public FragmentVegatables ()
		{ 		
		}

		public static FragmentVegatables NewInstance (DateTime day, FlowerProgress prog,DatePickerFragment frag)
        {
			return new FragmentVegatables () { 
				dyOfWeek = day,				
				progress = prog,
				fragment = frag
			};
		}
        
		public void resetValues (DateTime day, FlowerProgress prog,DatePickerFragment frag)
		{
            // Ignored until the fragment is attached and has a progress object, because SetValues
            // needs the bound views.
            if (!IsAdded || progress == null)
			{
				return;
			}
            dyOfWeek = day;
			progress = prog;
            fragment = frag;
			SetValues ();
			SetScrollView ();
			myScrollView.SetVariables();
		}

		public void SetFlowerProgress (FlowerProgress progress)
		{
			this.progress = progress;
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);		
			
			// Retained across configuration changes, so the fields set by NewInstance survive a
			// rotation.
			RetainInstance = true;
		}

		public override void OnResume ()
		{
			base.OnResume ();
		    CultureInfo.CurrentCulture.ClearCachedData ();
			SetValues ();
			SetScrollView ();
		    myScrollView.SetVariables();
		}

		public override void OnAttach (Activity activity)
		{
			base.OnAttach (activity);
		    mActivity = activity;
		}

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Android.Views.View view = inflater.Inflate (Resource.Layout.Veggies, container, false);
			// A year of 1 means dyOfWeek was never set (DateTime's default), so today is used.
			if (dyOfWeek.Year == 1) {
				dyOfWeek = DateTime.Now;
			}
			_vegetableValue = (TextView)view.FindViewById (Resource.Id.VeggyValuetxtView);
			veggyPercentage= (TextView)view.FindViewById (Resource.Id.txt_veggy_percentage);
			dummyTextView = (TextView)view.FindViewById (Resource.Id.veggies_dummy_text);
			myScrollView = (MyHorizontalScrollView)view.FindViewById (Resource.Id.scroller);

            this.myScrollView.TextViewToChange = dummyTextView;
            this.myScrollView.RootFragment = this;
			// The slider is set up for a non-grain measurement, unlike the protein fragment.
			this.myScrollView.IsGrain = false;

			this.myScrollView.IsToday = System.DateTime.Now.Date == dyOfWeek.Date;
			// Goal values are read for dyOfWeek, which is the day given at creation and not the
			// shared selected date.
			goals = DatabaseHelper.GetGoalValuesForDate (dyOfWeek);
			goalSettings = DatabaseHelper.GetGoalSettings ();

			root = view;
			
			SetDimensions ();
			return view;
		}
		

		public void SetValues ()
		{
            // Totals come from the shared selected date, while dyOfWeek only decides whether the
            // temp indicator shows.
            var vegetable = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Vegetables);

            currentValue = (float)vegetable.Sum(item => item.Value);


            // Formatted with the C display helper, where protein uses the Oz one.
            _vegetableValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);

            age = DatabaseHelper.GetCurrentUser().Age;
            isMale = DatabaseHelper.GetCurrentUser().Gender == (int)DBEnums.Gender.Male ? true : false;

            DbGoal goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionVegetable);
            // Without user-set goals the target comes from sex and age. Otherwise the stored
            // vegetable goal's MondayValue is used for every day.
            if (!GlobalBundle.IsNutritionGoalsSet) {
                targetVeggy = CommonBusiness.VegetablesTarget(isMale, age);
            } else {
                targetVeggy = goal.MondayValue;
            }
		    
            // The percentage is truncated to a whole number. For example, 1.5 toward a target of
            // 2.5 shows 60%.
            veggyPercentage.Text = (int)(currentValue * 100.0 / targetVeggy) + "%";
			if (System.DateTime.Now.Date != dyOfWeek.Date) {
				root.FindViewById<View> (Resource.Id.veggies_temp_indicator).Visibility = Android.Views.ViewStates.Gone;
			} else {
				root.FindViewById<View> (Resource.Id.veggies_temp_indicator).Visibility = Android.Views.ViewStates.Visible;
			}
			// Recomputed from the selected date, which can differ from the dyOfWeek used when the
			// view was created.
			this.myScrollView.IsToday =System.DateTime.Now.Date == MeasurementsHelper.selectingDate.Date;
		}

	public void SetCurrentValue (double value)
        {

            var addedValue = value;
            // The total goes up before the insert so the labels show the new amount at once.
            currentValue = currentValue + addedValue;

    		var start = DateTime.Now;
    		var end = DateTime.Now;
    		// The entry is stored as a single moment at the current time, with a user id of 0.
    		var userId = 0;
        
    		// The insert runs off the UI thread, and the label and activity updates are posted
    		// back to it afterwards.
    		Task.Factory.StartNew (() => {
    		    MeasurementsHelper.InsertVegetables ((decimal)addedValue, start, end, userId ,null);
				mActivity.RunOnUiThread (() => {
					_vegetableValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);
                    veggyPercentage.Text = (int)(currentValue * 100.0 / targetVeggy) + "%";
    				
					((DalveTia.Activities.NutritionActivity)this.mActivity).SetVegetableProgressValue((float)currentValue);
                    ((DalveTia.Activities.NutritionActivity)this.mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);
                    ((DalveTia.Activities.NutritionActivity)this.mActivity).SetupDataForBarChart();
				});
    		});
		}

		public void UpdateTextViewOnly(double value)
		{
			// Shows a value, such as one being picked on the slider, without changing currentValue
			// or storing it.
			this.mActivity.RunOnUiThread(()=>{
                _vegetableValue.Text =NutritionHelper.GetDisplayValueToC(value);

                veggyPercentage.Text = (int)(value * 100.0 / targetVeggy) + "%";
			});
		}  

		public void SetScrollView ()
		{
			// Posting waits until the view has been laid out, so the full scroll to the right end
			// has a width to scroll.
			this.myScrollView.Post (new Java.Lang.Runnable (() => {
				myScrollView.FullScroll (Android.Views.FocusSearchDirection.Right);
			}));
		}

	private void SetDimensions ()
	{
		DisplayMetrics dm = Resources.DisplayMetrics;
		RelativeLayout relative = root.FindViewById<RelativeLayout> (Resource.Id.nutritionLayout);
		// Sets the layout to exactly one screen width.
		relative.LayoutParameters.Width = dm.WidthPixels;
	}
	}

}
