/*
 * Shows the protein total for the shared selected date, its percentage of a target, and a
 * horizontal slider whose view holds a reference back to this fragment. The host must be a
 * NutritionActivity: OnAttach stores it, OnCreateView binds the views, and OnResume or resetValues
 * reloads the totals from the database. SetCurrentValue adds an amount at once, stores it on a
 * background task, and then refreshes the activity's protein progress, its nutrition progress and
 * its bar chart. UpdateTextViewOnly changes the labels without storing anything.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Views;
using GalriVel;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Android.Provider;
using DalveTia.Fragments;
using DalveTia.Helpers;

namespace DalveTia
{
	public class FragmentProtein : Fragment, ISliderUpdatable
    {
		DateTime dyOfWeek;
		public FlowerProgress progress;
		DatePickerFragment fragment;
		TextView dummyTextView;
		TextView _proteinValue;
		private TextView proteinPercentage;
		MyHorizontalScrollView myScrollView;
		Android.Views.View root;
		float initialX;
		float oldX;
		int first;
		double currentValue;
		string measureUnit;
        Android.App.Activity mActivity;


        private bool toClick = true;
        private int valueToAdd = 1;
        private bool isLeftToRight = true;

        private int age;
        private bool isMale;

        private float targetProtein;

		public FragmentProtein ()
		{ 
		}

		public static FragmentProtein NewInstance (DateTime day,FlowerProgress prog,DatePickerFragment frag)
        {
			return new FragmentProtein () { 
				dyOfWeek = day,
				progress = prog,
				fragment = frag				
			};
		}
		public void resetValues (DateTime day,FlowerProgress prog,DatePickerFragment frag)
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
			Android.Views.View view = inflater.Inflate (Resource.Layout.Protein, container, false);
			// A year of 1 means dyOfWeek was never set (DateTime's default), so today is used.
			if (dyOfWeek.Year == 1) {
				dyOfWeek = DateTime.Now;
			}
			_proteinValue = (TextView)view.FindViewById (Resource.Id.ProtValuetxtView);
			proteinPercentage = (TextView)view.FindViewById (Resource.Id.txt_protein_percentage);
			dummyTextView = (TextView)view.FindViewById (Resource.Id.protein_dummy_text);
			myScrollView = (MyHorizontalScrollView)view.FindViewById (Resource.Id.scroller);

            this.myScrollView.TextViewToChange = dummyTextView;
            this.myScrollView.RootFragment = this;
			// This true flag is what the vegetables fragment sets to false.
			this.myScrollView.IsGrain = true;
			this.myScrollView.IsToday = System.DateTime.Now.Date == dyOfWeek.Date;

			root = view;
			SetDimensions ();
			return view;
		}
		

		public void SetValues ()
        {
		    
		   // Totals come from the shared selected date, while dyOfWeek only decides whether the
		   // temp indicator shows.
		   var protein = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Proteins);

           currentValue = (float)protein.Sum(item => item.Value);
           _proteinValue.Text = NutritionHelper.GetDisplayValueToOz(currentValue);

            // The user record is fetched twice, once for age and once for gender.
            age = DatabaseHelper.GetCurrentUser().Age;
            isMale = DatabaseHelper.GetCurrentUser().Gender == (int)DBEnums.Gender.Male ? true : false;

            DbGoal goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionProtein);
            // Without user-set goals the target comes from sex and age. Otherwise the stored
            // protein goal's MondayValue is used for every day.
            if (!GlobalBundle.IsNutritionGoalsSet) {
                targetProtein = CommonBusiness.ProteinsTarget(isMale, age);
            } else {
                targetProtein = goal.MondayValue;
            }
		    
            // The percentage is truncated to a whole number. For example, 30 toward a target of 56
            // shows 53%.
            proteinPercentage.Text = (int)(currentValue * 100.0 / targetProtein) + "%";
			if (System.DateTime.Now.Date != dyOfWeek.Date) {
				root.FindViewById<View>(Resource.Id.protein_temp_indicator).Visibility = Android.Views.ViewStates.Gone;
			} else {
				root.FindViewById<View>(Resource.Id.protein_temp_indicator).Visibility = Android.Views.ViewStates.Visible;
			}
			// Recomputed from the selected date, which can differ from the dyOfWeek used when the
			// view was created.
			this.myScrollView.IsToday =System.DateTime.Now.Date == MeasurementsHelper.selectingDate.Date;
		}

		public void SetCurrentValue (double value)
		{
           
			double addedValue = value;
			// The total goes up before the insert so the labels show the new amount at once.
			currentValue = currentValue + addedValue;

			var start = DateTime.Now;
			var end = DateTime.Now;
			// The entry is stored as a single moment at the current time, with a user id of 0.
			var userId = 0;

			// The insert runs off the UI thread, and the label and activity updates are posted
			// back to it afterwards.
			Task.Factory.StartNew (() => {
				MeasurementsHelper.InsertProtein ((decimal)addedValue, start, end, userId, null);

                mActivity.RunOnUiThread (() => {
					_proteinValue.Text = NutritionHelper.GetDisplayValueToOz(currentValue);
                    proteinPercentage.Text = (int)(currentValue * 100.0 / targetProtein) + "%";
					
					((DalveTia.Activities.NutritionActivity)this.mActivity).SetProteinProgressValue ((float)currentValue);
                    ((DalveTia.Activities.NutritionActivity)this.mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);
                    ((DalveTia.Activities.NutritionActivity)this.mActivity).SetupDataForBarChart();
				});
			});
		}

		public void UpdateTextViewOnly(double value)
		{
			this.mActivity.RunOnUiThread(()=>{
                _proteinValue.Text = NutritionHelper.GetDisplayValueToOz(value);
                proteinPercentage.Text = (int)(value * 100.0 / targetProtein) + "%";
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
			RelativeLayout relative=root.FindViewById<RelativeLayout> (Resource.Id.nutritionLayout);
			// Sets the layout to exactly one screen width.
			relative.LayoutParameters.Width = dm.WidthPixels;
		}
	}

}
