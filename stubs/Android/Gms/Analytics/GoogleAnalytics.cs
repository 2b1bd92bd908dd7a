// Stand-in for Android.Gms.Analytics' GoogleAnalytics, Tracker and HitBuilders (Google Play services
// analytics): hits are kept in a log (GoogleAnalytics.Hits) instead of being sent.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Gms.Analytics
{
	public partial class GoogleAnalytics : Java.Lang.Object
	{
		static readonly GoogleAnalytics instance = new GoogleAnalytics ();
		static readonly List<IDictionary<string, string>> hits = new List<IDictionary<string, string>> ();

		/// <summary>The hits sent, oldest first; each has "&tid" (tracker id) and "&cd" (screen name) besides its own fields.</summary>
		public static IReadOnlyList<IDictionary<string, string>> Hits { get { lock (hits) return hits.ToArray (); } }

		internal static void Keep (IDictionary<string, string> hit)
		{
			lock (hits)
				hits.Add (hit);
		}

		public static GoogleAnalytics GetInstance (Context context) => instance;

		public Tracker NewTracker (string trackingId) => new Tracker (trackingId);

		public void ReportActivityStart (Activity activity) => Keep (new Dictionary<string, string> { ["&t"] = "activity_start", ["&cd"] = activity.LocalClassName });

		public void ReportActivityStop (Activity activity) => Keep (new Dictionary<string, string> { ["&t"] = "activity_stop", ["&cd"] = activity.LocalClassName });
	}

	public partial class Tracker : Java.Lang.Object
	{
		readonly string trackingId;
		string screenName;

		internal Tracker (string trackingId)
		{
			this.trackingId = trackingId;
		}

		public void SetScreenName (string screenName) => this.screenName = screenName;

		public void Send (IDictionary<string, string> hit)
		{
			// The hit is copied and only the tracking id and any screen name are added, whereas
			// the real Tracker also merges its other stored fields, such as the client id, before
			// sending.
			var kept = new Dictionary<string, string> (hit) { ["&tid"] = trackingId };
			if (screenName != null)
				kept ["&cd"] = screenName;
			GoogleAnalytics.Keep (kept);
		}
	}

	public partial class HitBuilders : Java.Lang.Object
	{
		public partial class HitBuilder : Java.Lang.Object
		{
			internal readonly Dictionary<string, string> Fields = new Dictionary<string, string> ();

			public IDictionary<string, string> Build () => new Dictionary<string, string> (Fields);
		}

		public partial class ScreenViewBuilder : HitBuilder
		{
			public ScreenViewBuilder ()
			{
				Fields ["&t"] = "screenview";
			}
		}

		public partial class EventBuilder : HitBuilder
		{
			public EventBuilder ()
			{
				Fields ["&t"] = "event";
			}

			public EventBuilder SetCategory (string category)
			{
				Fields ["&ec"] = category;
				return this;
			}

			public EventBuilder SetAction (string action)
			{
				Fields ["&ea"] = action;
				return this;
			}

			public EventBuilder SetLabel (string label)
			{
				Fields ["&el"] = label;
				return this;
			}
		}
	}
}
