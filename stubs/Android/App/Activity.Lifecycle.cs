// Stand-in for Android.App.Activity's lifecycle, results and threading (Xamarin.Android). The host
// (Android.App.Host) creates activities and drives these callbacks on the UI thread.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public partial class Activity
	{
		internal enum LifeState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

		internal LifeState State;
		internal Activity Caller;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal readonly System.Collections.Generic.List<FragmentHost> FragmentHosts = new System.Collections.Generic.List<FragmentHost> ();
		ActionBar actionBar;
		FragmentManager fragmentManager;

		public Intent Intent { get; set; }

		public bool IsFinishing { get; internal set; }

		public bool IsDestroyed => State == LifeState.Destroyed;

		public string LocalClassName => GetType ().Name;

		/// <summary>The activity's action bar; null when its theme has no action bar.</summary>
		public ActionBar ActionBar {
			get {
				var theme = Host.ActivityInfo (GetType ())?.Theme;
				if (theme != null && theme.Contains ("NoActionBar"))
					return null;
				return actionBar ??= new ActionBar (this);
			}
		}

		/// <summary>A view of the action bar's custom view (part of the window, so FindViewById finds it too).</summary>
		internal Android.Views.View FindInActionBar (int id) => actionBar?.CustomView?.FindViewById (id);

		public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager (this);

		protected internal virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		protected internal virtual void OnStart ()
		{
		}

		protected internal virtual void OnResume ()
		{
		}

		protected internal virtual void OnPause ()
		{
		}

		protected internal virtual void OnStop ()
		{
		}

		protected internal virtual void OnDestroy ()
		{
		}

		protected internal virtual void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
		}

		public virtual bool OnCreateOptionsMenu (Android.Views.IMenu menu) => true;

		public virtual bool OnOptionsItemSelected (Android.Views.IMenuItem item) => false;

		public virtual void OnBackPressed () => Finish ();

		/// <summary>Marks the activity finishing; the host pops it on the UI thread.</summary>
		public virtual void Finish () => Host.Finish (this);

		public override void StartActivity (Intent intent) => Host.StartActivity (intent, this, null);

		public void StartActivityForResult (Intent intent, int requestCode) => Host.StartActivity (intent, this, requestCode);

		public void SetResult (Result resultCode) => SetResult (resultCode, null);

		public void SetResult (Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		/// <summary>Runs the action now on the UI thread, or posts it there from another thread.</summary>
		public void RunOnUiThread (Action action)
		{
			var looper = Looper.MainLooper;
			if (looper.IsCurrentThread)
				action ();
			else
				looper.Enqueue (action, 0);
		}

	}
}
