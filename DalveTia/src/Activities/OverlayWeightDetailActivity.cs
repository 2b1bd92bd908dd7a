/*
 * Shows a four-page weight-detail overlay in a ViewPager fed by AboutAdapter. There is no Back
 * button: the only controls are Next, which advances one page, and a close image that finishes the
 * activity. The dots, title and buttons are public fields, so code outside the activity can update
 * them.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;

namespace DalveTia.Activities
{
    [Activity(Label = "OverlayWeightDetailActivity", Theme = "@style/NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OverlayWeightDetailActivity : FragmentActivity
    {
        private ViewPager viewPager;

        public ImageView CloseButton;
        public Button NextButton;
        public TextView Title;
        /// <summary>
        /// There is one indicator dot per page; SetDotSatusIndicator chooses which of them are
        /// highlighted.
        /// </summary>
        public ImageView  Dot1, Dot2, Dot3, Dot4;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.OverlayWeightDetailView);

            viewPager = FindViewById<ViewPager>(Resource.Id.pager);
            viewPager.Adapter = new AboutAdapter(this.SupportFragmentManager);
            Dot1 = FindViewById<ImageView>(Resource.Id.dotImage1);
            Dot2 = FindViewById<ImageView>(Resource.Id.dotImage2);
            Dot3 = FindViewById<ImageView>(Resource.Id.dotImage3);
            Dot4 = FindViewById<ImageView>(Resource.Id.dotImage4);
            // The title view is only located here; nothing in this class changes its text.
            Title = FindViewById<TextView>(Resource.Id.topicTitleText);

            CloseButton = FindViewById<ImageView>(Resource.Id.btnClose);
            NextButton = FindViewById<Button>(Resource.Id.btnNext);

            CloseButton.Click += OnCancelButtonClick;
            NextButton.Click += OnNextButtonClick;
        }

        /// <summary>
        /// This moves forward one page with animation. On the last page (index 3) it asks for index
        /// 4, which is beyond Count, and ViewPager clamps that back to the last page.
        /// </summary>
        void OnNextButtonClick (object sender, EventArgs e)
        {
            var current = viewPager.CurrentItem; 
            int next = current + 1; 

            viewPager.SetCurrentItem(next, true); 
        }

        void OnCancelButtonClick(object sender, EventArgs e)
        {
            this.Finish();
        }


        /// <summary>
        /// Each dot gets the selected drawable when its flag is true and the unselected one
        /// otherwise. Because all flags default to false, a call such as (false, false, true)
        /// highlights only the third dot.
        /// </summary>
        public void SetDotSatusIndicator(bool satusDot1 = false, bool satusDot2 = false, bool satusDot3 = false, bool satusDot4 = false)
        {
            Dot1.SetBackgroundResource(satusDot1 ? Resource.Drawable.ic_pagination_selected : Resource.Drawable.ic_pagination_unselected);
            Dot2.SetBackgroundResource(satusDot2 ? Resource.Drawable.ic_pagination_selected :Resource.Drawable.ic_pagination_unselected);
            Dot3.SetBackgroundResource(satusDot3 ? Resource.Drawable.ic_pagination_selected : Resource.Drawable.ic_pagination_unselected);
            Dot4.SetBackgroundResource(satusDot4 ? Resource.Drawable.ic_pagination_selected : Resource.Drawable.ic_pagination_unselected);
        }
    }



    /// <summary>
    /// Supplies a fixed count of four pages to the weight-detail overlay pager.
    /// </summary>
    public class AboutAdapter : FragmentPagerAdapter
    {
        public AboutAdapter(Android.Support.V4.App.FragmentManager fm)
            : base(fm)
        {
        }

        public override int Count
        {
            get { return 4; }
        }

        /// <summary>
        /// Positions 0–2 map one-to-one to the first three fragments, and the default branch serves
        /// position 3.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return new OverlayWeightDetailFragment1();
                case 1:
                    return new OverlayWeightDetailFragment2();
                case 2:
                    return new OverlayWeightDetailFragment3();
                default:
                    return new OverlayWeightDetailFragment4();
            }
        }
    }
}
