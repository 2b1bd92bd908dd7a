// Stand-in for Android.Content.PM.PackageManager (Xamarin.Android): the host's system features.
using System.Collections.Generic;

namespace Android.Content.PM
{
	public abstract partial class PackageManager : Java.Lang.Object
	{
		public const string FeatureSensorStepCounter = "android.hardware.sensor.stepcounter";
		public const string FeatureSensorStepDetector = "android.hardware.sensor.stepdetector";

		internal static readonly PackageManager Instance = new HostPackageManager ();

		/// <summary>The features the stand-in host has; the host or a test may change them.</summary>
		public static HashSet<string> Features { get; } = new HashSet<string> { FeatureSensorStepCounter, FeatureSensorStepDetector };

		public virtual bool HasSystemFeature (string name) => Features.Contains (name);

		sealed class HostPackageManager : PackageManager
		{
		}
	}
}
