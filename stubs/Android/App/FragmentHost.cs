// Part of the Android stand-in (no Android type): the fragments an activity holds for one fragment
// manager, moved through their lifecycle with the activity's, and the transactions run on them.
using System;
using System.Collections.Generic;
using Android.Views;

namespace Android.App
{
	/// <summary>What a fragment (Android.App or Support.V4) offers its host.</summary>
	internal interface IHostedFragment
	{
		string Tag { get; set; }
		int Id { get; set; }
		bool IsHidden { get; set; }
		View View { get; }
		void MoveToState (FragmentHost host, int state);
		void OnHiddenChanged (bool hidden);
	}

	internal sealed class FragmentHost
	{
		/// <summary>Fragment states: none, created, activity created (view made), started, resumed.</summary>
		internal const int None = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;

		internal readonly Activity Activity;
		internal readonly Java.Lang.Object Manager;
		internal readonly List<IHostedFragment> Fragments = new List<IHostedFragment> ();
		internal int State;

		internal FragmentHost (Activity activity, Java.Lang.Object manager)
		{
			Activity = activity;
			Manager = manager;
			activity.FragmentHosts.Add (this);
			State = ToFragmentState (activity.State);
		}

		static int ToFragmentState (Activity.LifeState state)
		{
			switch (state) {
			case Activity.LifeState.Created: case Activity.LifeState.Stopped: return ActivityCreated;
			case Activity.LifeState.Started: case Activity.LifeState.Paused: return Started;
			case Activity.LifeState.Resumed: return Resumed;
			default: return None;
			}
		}

		/// <summary>Moves every fragment to the state that goes with the activity's.</summary>
		internal void Dispatch (Activity.LifeState activityState)
		{
			State = ToFragmentState (activityState);
			foreach (var fragment in Fragments.ToArray ())
				fragment.MoveToState (this, State);
		}

		internal IHostedFragment FindByTag (string tag) => Fragments.FindLast (f => f.Tag == tag);

		internal sealed class Op
		{
			internal char Kind; // a(dd), r(eplace), d(elete), h(ide), s(how)
			internal int ContainerId;
			internal IHostedFragment Fragment;
			internal string Tag;
		}

		readonly List<List<Op>> pending = new List<List<Op>> ();

		/// <summary>A committed transaction: it runs on the UI thread after the commit.</summary>
		internal void Enqueue (List<Op> ops)
		{
			lock (pending)
				pending.Add (ops);
			Android.OS.Looper.MainLooper.Enqueue (() => ExecutePending (), 0);
		}

		/// <summary>As on Android, transactions committed while these run (from the fragments' lifecycle) run too.</summary>
		internal bool ExecutePending ()
		{
			bool any = false;
			while (true) {
				List<Op>[] run;
				lock (pending) {
					run = pending.ToArray ();
					pending.Clear ();
				}
				if (run.Length == 0)
					return any;
				any = true;
				foreach (var ops in run)
					Run (ops);
			}
		}

		void Run (List<Op> ops)
		{
			if (Activity.IsDestroyed) {
				Android.Util.Log.Warn ("FragmentManager", "transaction dropped: " + Activity.GetType ().Name + " is destroyed");
				return;
			}
			foreach (var op in ops) {
				var f = op.Fragment;
				switch (op.Kind) {
				case 'r':
					foreach (var old in Fragments.FindAll (o => o.Id == op.ContainerId && o != f))
						Remove (old);
					goto case 'a';
				case 'a':
					if (op.Tag != null)
						f.Tag = op.Tag;
					if (Fragments.Contains (f))
						break;
					f.Id = op.ContainerId;
					Fragments.Add (f);
					f.MoveToState (this, State);
					break;
				case 'd':
					Remove (f);
					break;
				case 'h':
				case 's':
					bool hide = op.Kind == 'h';
					if (f.IsHidden == hide)
						break;
					f.IsHidden = hide;
					if (f.View != null)
						f.View.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
					f.OnHiddenChanged (hide);
					break;
				}
			}
		}

		void Remove (IHostedFragment f)
		{
			Fragments.Remove (f);
			f.MoveToState (this, None);
		}

		/// <summary>The container view of a fragment (found by id in the activity), or null.</summary>
		internal ViewGroup Container (int id) => id == 0 ? null : Activity.FindViewById (id) as ViewGroup;

		/// <summary>Puts a fragment's view into its container.</summary>
		internal void AttachView (IHostedFragment f)
		{
			var container = Container (f.Id);
			if (f.View != null && container != null)
				container.AddView (f.View);
			if (f.View != null && f.IsHidden)
				f.View.Visibility = ViewStates.Gone;
		}

		internal void DetachView (IHostedFragment f)
		{
			if (f.View != null)
				Container (f.Id)?.RemoveView (f.View);
		}
	}
}
