/*
 * Wraps the support DrawerLayout in a subclass whose constructors each keep the given Context
 * (except the JNI handle constructor) and call an empty InitDrawer hook. It also declares an
 * event-args type carrying a drawer view, slide offset and new state.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;

using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Content.Res;

namespace DalveTia.CustomViews
{
	class CustomDrawerLayout: DrawerLayout
	{
        private Context mContext;
        private bool isShowingDrawer = false;

        /// <summary>
        /// Used when the runtime wraps an existing Java object, so no Context is passed in and
        /// mContext stays null.
        /// </summary>
        protected CustomDrawerLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer):
            base(javaReference, transfer)
        {
            InitDrawer();
        }

        public CustomDrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            this.mContext = context;
            InitDrawer();
        }

        public CustomDrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.mContext = context;
            InitDrawer();
        }

        public CustomDrawerLayout(Context context):base(context)
        {
            this.mContext = context;
            InitDrawer();
        }

        /// <summary>
        /// Has an empty body, so constructing the layout adds no behaviour beyond DrawerLayout's.
        /// </summary>
        private void InitDrawer()
        {
        }
	}
}

namespace DalveTia
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public ActionBarDrawerEventArgs() {

        }

        public Android.Views.View DrawerView { get; set; }

        /// <summary>
        /// Fields are plain settable properties with no checks, so anything that raises the event
        /// must fill all three.
        /// </summary>
        public float SlideOffset { get; set; }

        public int NewState { get; set; }

    }
}
