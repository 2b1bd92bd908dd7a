// Stand-in for members of Android.Content.Context (Xamarin.Android): application context, system
// services, resources and ordered broadcasts.
using System;
using System.Collections.Generic;

namespace Android.Content
{
	public abstract partial class Context
	{
		public const string ConnectivityService = "connectivity";

		public virtual Context ApplicationContext => Android.App.Application.Context;

		public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

		public virtual object GetSystemService(string name)
		{
			if (name == ConnectivityService)
				return new Android.Net.ConnectivityManager();
			return null;
		}

		/// <summary>Broadcasts sent so far, in order (the host delivers them to registered receivers).</summary>
		public static readonly List<Intent> SentBroadcasts = new List<Intent>();

		public virtual void SendOrderedBroadcast(Intent intent, string receiverPermission)
		{
			lock (SentBroadcasts)
				SentBroadcasts.Add(intent);
		}
	}
}
