// Stand-in for Android.Content.ComponentName (Xamarin.Android): the class an intent or service names.
namespace Android.Content
{
	public sealed partial class ComponentName : Java.Lang.Object
	{
		public ComponentName (System.Type type)
		{
			ClassName = type.FullName;
		}

		public string ClassName { get; private set; }

		public override string ToString () => "ComponentInfo{" + ClassName + "}";
	}
}
