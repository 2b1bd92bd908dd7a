/*
 * Four fragments form consecutive pages of a weight detail overlay, and each inflates its own
 * layout, OverlayWeightDetailLayout1 to 4. When a page's menu is made visible while it is
 * attached, the page updates controls owned by its host activity: which of four status dots is
 * lit, the title text (Weight, Body Fat, BMR, BMI) and the Next button. The host's controls
 * therefore show whichever page last received SetMenuVisibility(true). Only the fourth page hides
 * Next. The host must be an OverlayWeightDetailActivity, because every page casts Activity to that
 * type.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using DalveTia.Helpers;
using GalriVel;

namespace DalveTia.Activities
{
    public class OverlayWeightDetailFragment1:Android.Support.V4.App.Fragment
    {
        public OverlayWeightDetailFragment1()
        {
        }

        /// <summary>
        /// Passing container with attachToRoot false gives the inflated root its layout params from
        /// the parent without adding it, since the fragment manager adds the returned view itself.
        /// </summary>
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
             return inflater.Inflate(Resource.Layout.OverlayWeightDetailLayout1, container, false);
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
            // SetMenuVisibility can be called while the fragment is detached and Activity is null,
            // so the host is touched only when it exists and the menu is being shown, not hidden.
            if (menuVisible && this.Activity != null)
            {
                ((OverlayWeightDetailActivity)this.Activity).SetDotSatusIndicator(true, false, false, false);
                ((OverlayWeightDetailActivity)this.Activity).Title.Text = "Weight";
                ((OverlayWeightDetailActivity)this.Activity).NextButton.Visibility = Android.Views.ViewStates.Visible;
            }
        }
    }
}

namespace DalveTia.Activities
{
    public class OverlayWeightDetailFragment2:Android.Support.V4.App.Fragment
    {
        public OverlayWeightDetailFragment2()
        {
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.OverlayWeightDetailLayout2, container, false);
        }

        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
            if (menuVisible && this.Activity != null)
            {
                ((OverlayWeightDetailActivity)this.Activity).SetDotSatusIndicator(false, true, false, false);
                ((OverlayWeightDetailActivity)this.Activity).Title.Text = "Body Fat";
                ((OverlayWeightDetailActivity)this.Activity).NextButton.Visibility = Android.Views.ViewStates.Visible;
            }
        }
    }
}

namespace DalveTia.Activities
{
    public class OverlayWeightDetailFragment3:Android.Support.V4.App.Fragment
    {
        public OverlayWeightDetailFragment3()
        {
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.OverlayWeightDetailLayout3, container, false);
        }
        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
            if (menuVisible && this.Activity != null)
            {
                ((OverlayWeightDetailActivity)this.Activity).SetDotSatusIndicator(false, false, true, false);
                ((OverlayWeightDetailActivity)this.Activity).Title.Text = "BMR";
                ((OverlayWeightDetailActivity)this.Activity).NextButton.Visibility = Android.Views.ViewStates.Visible;
            }
        }
    }
}

namespace DalveTia.Activities
{
    public class OverlayWeightDetailFragment4:Android.Support.V4.App.Fragment
    {
        public OverlayWeightDetailFragment4()
        {
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.OverlayWeightDetailLayout4, container, false);
        }
       
        public override void SetMenuVisibility(bool menuVisible)
        {
            base.SetMenuVisibility(menuVisible);
            if (menuVisible && this.Activity != null)
            {
                ((OverlayWeightDetailActivity)this.Activity).SetDotSatusIndicator(false, false, false, true);
                ((OverlayWeightDetailActivity)this.Activity).Title.Text = "BMI";
                ((OverlayWeightDetailActivity)this.Activity).NextButton.Visibility = Android.Views.ViewStates.Invisible;
            }
        }
    }
}
