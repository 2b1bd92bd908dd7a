/*
 * A ScrollView that passes each scroll position change to one registered listener after the base
 * class has handled it.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace DalveTia.Views
{
    public class CustomScrollView : ScrollView
    {
        /// <summary>
        /// Receives the view itself plus the new and old horizontal and vertical scroll offsets.
        /// </summary>
        public interface ScrollViewListener
        {
            void OnScrollChanged(CustomScrollView v, int l, int t, int oldl, int oldt);
        }

        private ScrollViewListener scrollViewListener = null;

        public CustomScrollView(Context context) : base(context)
        {
        }

        public CustomScrollView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public CustomScrollView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Holds only one listener: a new call replaces the previous one, and passing null stops
        /// forwarding.
        /// </summary>
        public void setOnScrollViewListener(ScrollViewListener scrollViewListener)
        {
            this.scrollViewListener = scrollViewListener;
        }

        /// <summary>
        /// Base handling runs first; the listener is called only when one is set.
        /// </summary>
        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);
            if (scrollViewListener != null)
            {
                scrollViewListener.OnScrollChanged(this, l, t, oldl, oldt);
            }
        }
    }
}
