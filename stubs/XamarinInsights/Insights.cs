// Stand-in for the Xamarin Insights component (Xamarin.Insights): reports are kept in a log instead of being sent.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Xamarin
{
	public static partial class Insights
	{
		static readonly List<string> reports = new List<string>();

		public static string ApiKey { get; private set; }

		public static bool IsInitialized => ApiKey != null;

		public static void Initialize(string apiKey, Context appContext, bool blockOnStartup = true)
		{
			ApiKey = apiKey;
		}

		public static void Report(Exception exception, Severity warningLevel = Severity.Warning)
		{
			lock (reports)
				reports.Add(warningLevel + ": " + exception);
		}

		/// <summary>The reports made so far ("Severity: exception"), oldest first.</summary>
		public static IList<string> Reports
		{
			get {
				lock (reports)
					return reports.ToArray();
			}
		}

		public enum Severity
		{
			Warning = 0,
			Error = 1,
			Critical = 2,
		}
	}
}
