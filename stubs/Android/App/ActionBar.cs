// Stand-in for Android.App.ActionBar, ActionBar.Tab and ActionBar.TabEventArgs (Xamarin.Android): the
// options, custom view and tabs an activity sets; selecting a tab runs its TabSelected in a fragment
// transaction that is committed afterwards.
using System;
using System.Collections.Generic;

namespace Android.App
{
	public partial class ActionBar : Java.Lang.Object
	{
		readonly Activity activity;
		readonly List<Tab> tabs = new List<Tab> ();

		internal ActionBar (Activity activity)
		{
			this.activity = activity;
		}

		public bool IsShowing { get; private set; } = true;
		public ActionBarDisplayOptions DisplayOptions { get; private set; } = ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowTitle;
		public ActionBarNavigationMode NavigationMode { get; set; }
		public bool DisplayHomeAsUp { get; private set; }
		public bool HomeButtonEnabled { get; private set; }

		/// <summary>The layout id of the custom view (shown when DisplayOptions has ShowCustom).</summary>
		public int CustomViewId { get; private set; }

		/// <summary>The custom view inflated into the activity's window; its views are found through it.</summary>
		public Android.Views.View CustomView { get; private set; }

		public IReadOnlyList<Tab> Tabs => tabs;
		public Tab SelectedTab { get; private set; }
		public int TabCount => tabs.Count;

		public void Hide () => IsShowing = false;

		public void Show () => IsShowing = true;

		public void SetCustomView (int resId)
		{
			CustomViewId = resId;
			CustomView = activity.LayoutInflater.Inflate (resId, null);
		}

		public void SetDisplayOptions (ActionBarDisplayOptions options, ActionBarDisplayOptions mask) => DisplayOptions = (DisplayOptions & ~mask) | (options & mask);

		void SetOption (ActionBarDisplayOptions option, bool on) => SetDisplayOptions (on ? option : 0, option);

		public void SetDisplayHomeAsUpEnabled (bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;

		public void SetDisplayShowTitleEnabled (bool showTitle) => SetOption (ActionBarDisplayOptions.ShowTitle, showTitle);

		public void SetDisplayShowHomeEnabled (bool showHome) => SetOption (ActionBarDisplayOptions.ShowHome, showHome);

		public void SetHomeButtonEnabled (bool enabled) => HomeButtonEnabled = enabled;

		public Tab NewTab () => new Tab ();

		/// <summary>Adds the tab; the first tab added is selected.</summary>
		public void AddTab (Tab tab)
		{
			tab.Position = tabs.Count;
			tabs.Add (tab);
			if (SelectedTab == null)
				SelectTab (tab);
		}

		public Tab GetTabAt (int index) => tabs [index];

		public void RemoveAllTabs ()
		{
			tabs.Clear ();
			SelectedTab = null;
		}

		public void SelectTab (Tab tab)
		{
			SelectedTab = tab;
			var transaction = activity.FragmentManager.BeginTransaction ();
			tab.RaiseSelected (transaction);
			transaction.Commit ();
		}

		public partial class Tab : Java.Lang.Object
		{
			internal Tab ()
			{
			}

			public int Position { get; internal set; } = -1;

			/// <summary>The drawable id of the tab's icon.</summary>
			public int Icon { get; private set; }

			public event EventHandler<TabEventArgs> TabSelected;

			public Tab SetIcon (int resId)
			{
				Icon = resId;
				return this;
			}

			internal void RaiseSelected (FragmentTransaction transaction) => TabSelected?.Invoke (this, new TabEventArgs (transaction));
		}

		public partial class TabEventArgs : EventArgs
		{
			public TabEventArgs (FragmentTransaction ft)
			{
				FragmentTransaction = ft;
			}

			public FragmentTransaction FragmentTransaction { get; private set; }
		}
	}
}
