/*
 * Shows a two-page introductory overlay in a ViewPager fed by AboutAdapterMain. Each page fragment
 * treats SetMenuVisibility(true) as the sign that it has become the current page;
 * FragmentPagerAdapter makes that call on the primary item. On that signal the fragment casts its
 * host to OverlayMainScreenActivity and sets the activity's public dot images and button
 * visibility for its page. Next and Back move the pager by one page, and Done and the close button
 * both finish the activity.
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
    [Activity(Label = "OverlayMainScreenActivity", Theme = "@style/NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OverlayMainScreenActivity : FragmentActivity
    {
        private ViewPager viewPager;

        /// <summary>
        /// These are public so the page fragments can show or hide them. Each page sets the
        /// visibility of all four buttons, so none of them keeps a state left over from the other
        /// page.
        /// </summary>
        public Button BackToDashBoardButton, NextButton, BackButton, DoneButton;
        public ImageView Dot1, Dot2; 
       
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.OverlayMainScreenView);

            viewPager = FindViewById<ViewPager>(Resource.Id.pager);
            viewPager.Adapter = new AboutAdapterMain(this.SupportFragmentManager);
            Dot1 = FindViewById<ImageView>(Resource.Id.dotImage1);
            Dot2 = FindViewById<ImageView>(Resource.Id.dotImage2);

            BackToDashBoardButton = FindViewById<Button>(Resource.Id.btnClose);
            NextButton = FindViewById<Button>(Resource.Id.btnNext);
            BackButton = FindViewById<Button>(Resource.Id.btnBack);
            DoneButton = FindViewById<Button>(Resource.Id.btnDone);

            BackToDashBoardButton.Click += OnBackToDashBoardClick;
            NextButton.Click += OnNextClick;
            DoneButton.Click += OnDoneClick;
            BackButton.Click += OnBackClick;
        }

        /// <summary>
        /// Back is visible only on the second page, so in practice this moves from page 1 to page
        /// 0, with animation.
        /// </summary>
        void OnBackClick(object sender, EventArgs e)
        {
            var current = viewPager.CurrentItem;
            int next = current - 1;

            viewPager.SetCurrentItem(next, true); 
        }

        /// <summary>
        /// Done finishes the overlay, just as the close button does.
        /// </summary>
        void OnDoneClick(object sender, EventArgs e)
        {
            this.Finish();
        }

        /// <summary>
        /// Next is visible only on the first page, so this moves from page 0 to page 1.
        /// </summary>
        void OnNextClick(object sender, EventArgs e)
        {
            var current = viewPager.CurrentItem;
            int next = current + 1;

            viewPager.SetCurrentItem(next, true);
        }

        void OnBackToDashBoardClick(object sender, EventArgs e)
        {
            this.Finish(); 
        }



        /// <summary>
        /// Each dot gets the selected drawable when its flag is true and the unselected one
        /// otherwise. Because the flags default to false, a call such as (false, true) highlights
        /// the second dot and clears the first.
        /// </summary>
        public void SetDotSatusIndicator(bool satusDot1 = false, bool satusDot2 = false, bool satusDot3 = false)
        {
            Dot1.SetBackgroundResource(satusDot1 ? Resource.Drawable.ic_pagination_selected : Resource.Drawable.ic_pagination_unselected);
            Dot2.SetBackgroundResource(satusDot2 ? Resource.Drawable.ic_pagination_selected : Resource.Drawable.ic_pagination_unselected);
        }

    }


    /// <summary>
    /// Supplies a fixed count of two pages to the main-screen overlay pager.
    /// </summary>
    public class AboutAdapterMain : FragmentPagerAdapter
    {
        public AboutAdapterMain(Android.Support.V4.App.FragmentManager fm)
            : base(fm)
        { }

        public override int Count
        {
            get { return 2; }
        }

        /// <summary>
        /// Position 0 maps to the first fragment, and any other position maps to the second.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return new OverlayMainScreenFragment1();
                default:
                    return new OverlayMainScreenFragment2();
            }
        }
    }



    public class OverlayMainScreenFragment1 : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Android needs a public parameterless constructor so it can recreate the fragment after a
        /// configuration or process change.
        /// </summary>
        public OverlayMainScreenFragment1() { }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate (Resource.Layout.OverlayMainScreenView1, container, false);
        }

        /// <summary>
        /// Used as the hook for "this page became current". For the first page it highlights dot 1,
        /// shows Next and close, and hides Back and Done. The cast means this fragment can only be
        /// hosted by OverlayMainScreenActivity.
        /// </summary>
        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
            // Activity is null while the fragment is not attached, so the UI update is skipped in
            // that case.
            if (menuVisible && Activity != null)
            {
                ((OverlayMainScreenActivity)this.Activity).SetDotSatusIndicator(true, false);
                ((OverlayMainScreenActivity)this.Activity).BackButton.Visibility = ViewStates.Invisible;
                ((OverlayMainScreenActivity)this.Activity).NextButton.Visibility = ViewStates.Visible;
                ((OverlayMainScreenActivity)this.Activity).DoneButton.Visibility = ViewStates.Invisible;

                ((OverlayMainScreenActivity)this.Activity).BackToDashBoardButton.Visibility = ViewStates.Visible;
            }
        }
    }

    public class OverlayMainScreenFragment2 : Android.Support.V4.App.Fragment
    {
        public OverlayMainScreenFragment2() { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.OverlayMainScreenView2, container, false);
        }

        /// <summary>
        /// This mirrors the first page: it highlights dot 2, shows Back and Done, and hides Next
        /// and close, so on the last page the only exits are Back and Done.
        /// </summary>
        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);

            if (menuVisible && Activity != null)
            {
                ((OverlayMainScreenActivity)this.Activity).SetDotSatusIndicator(false, true);
                ((OverlayMainScreenActivity)this.Activity).NextButton.Visibility = ViewStates.Invisible;
                ((OverlayMainScreenActivity)this.Activity).BackButton.Visibility = ViewStates.Visible;
                ((OverlayMainScreenActivity)this.Activity).DoneButton.Visibility = ViewStates.Visible;

                ((OverlayMainScreenActivity)this.Activity).BackToDashBoardButton.Visibility = ViewStates.Invisible;
            }
        }
    }


}
