// Stand-in for Android.Content.PM.PackageManager (Xamarin.Android): the host device's features.
using System.Collections.Generic;

namespace Android.Content.PM
{
	public abstract partial class PackageManager : Java.Lang.Object
	{
		public const string FeatureSensorStepCounter = "android.hardware.sensor.stepcounter";
		public const string FeatureSensorStepDetector = "android.hardware.sensor.stepdetector";

		/// <summary>The features the host device has.</summary>
		public static readonly HashSet<string> SystemFeatures = new HashSet<string> { FeatureSensorStepCounter, FeatureSensorStepDetector };

		public virtual bool HasSystemFeature(string name) => SystemFeatures.Contains(name);
	}
}
