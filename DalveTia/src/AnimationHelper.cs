/*
 * Plays one view animation loaded from a resource, with its length set to one second, on a single
 * view or on each bar layout of a chart. The chart overloads only walk their collections and pass
 * each layout to AnimateFromBottomToTop, so each bar gets its own Animation object and all bars
 * start together.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;
using System.Collections.Generic;
using Java.Util;

namespace DalveTia
{
    public static class AnimationHelper
    {
        public static void AnimateFromBottomToTop(Context context, View view)
        {
            Animation animation = AnimationUtils.LoadAnimation(context, Resource.Animation.map_marker);
            // Overrides any duration the resource defines; the value is in milliseconds, so 1000
            // is one second.
            animation.Duration = 1000;
            view.Animation = animation;
            view.Animate();
            animation.Start();
        }
        public static void AnimateBarCharts(Context context, Dictionary<RelativeLayout, LinearLayout> chartLines)
        {
            // Only the dictionary values are animated; the RelativeLayout keys are not touched.
            foreach (var item in chartLines)
            {
                LinearLayout linearLayout = item.Value;
                AnimateFromBottomToTop(context, linearLayout);
            }
        }
        public static void AnimateBarCharts(Context context, BarChart barChart)
        {
            // Each entry's PercentageLayout is the view that moves, not the whole chart.
            foreach (var item in barChart.BarCharts)
            {
                AnimateFromBottomToTop(context, item.PercentageLayout);
            }
        }
        public static void AnimateSmallBarCharts(Context context, SmallBarChart barChart)
        {
            foreach (var item in barChart.BarCharts)
            {
                AnimateFromBottomToTop(context, item.PercentageLayout);
            }
        }
    }
}
