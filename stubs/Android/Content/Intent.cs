// Stand-in for Android.Content.Intent (Xamarin.Android): action, target component, data, flags and extras.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	public partial class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionLocaleChanged = "android.intent.action.LOCALE_CHANGED";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		Bundle extras;

		public Intent ()
		{
		}

		public Intent (string action)
		{
			Action = action;
		}

		public Intent (string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent (Context packageContext, Type type)
		{
			// packageContext is ignored and Component holds the Type itself, unlike Android, where
			// the component is a ComponentName that also carries the context's package.
			Component = type;
		}

		public Intent (Intent o)
		{
			Action = o.Action;
			Data = o.Data;
			Type = o.Type;
			Component = o.Component;
			Package = o.Package;
			Flags = o.Flags;
			if (o.extras != null)
				extras = new Bundle (o.extras);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public string Package { get; private set; }
		public ActivityFlags Flags { get; set; }

		/// <summary>The class the intent is for (an explicit intent), or null.</summary>
		public Type Component { get; set; }

		/// <summary>A copy of the extras, or null when there are none (as on Android).</summary>
		public Bundle Extras => extras == null ? null : new Bundle (extras);

		public Intent SetAction (string action)
		{
			Action = action;
			return this;
		}

		public Intent SetType (string type)
		{
			Type = type;
			return this;
		}

		public Intent SetFlags (ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent SetClass (Context packageContext, Type type)
		{
			Component = type;
			return this;
		}

		public Intent SetPackage (string packageName)
		{
			Package = packageName;
			return this;
		}

		public static Intent CreateChooser (Intent target, string title)
		{
			var chooser = new Intent (ActionChooser);
			chooser.Put (ExtraIntent, target);
			chooser.Put (ExtraTitle, title);
			return chooser;
		}

		Intent Put (string name, object value)
		{
			(extras ??= new Bundle ()).Put (name, value);
			return this;
		}

		T Get<T> (string name, T defaultValue) => extras == null ? defaultValue : extras.Get (name, defaultValue);

		public Intent PutExtra (string name, string value) => Put (name, value);
		public Intent PutExtra (string name, int value) => Put (name, value);
		public Intent PutExtra (string name, long value) => Put (name, value);
		public Intent PutExtra (string name, bool value) => Put (name, value);
		public Intent PutExtra (string name, double value) => Put (name, value);
		public Intent PutExtra (string name, float value) => Put (name, value);
		public Intent PutExtra (string name, byte[] value) => Put (name, value);
		public Intent PutExtra (string name, Bundle value) => Put (name, value);
		public Intent PutExtra (string name, IParcelable value) => Put (name, value);
		public Intent PutIntegerArrayListExtra (string name, IList<Java.Lang.Integer> value) => Put (name, value);
		public Intent PutParcelableArrayListExtra (string name, IList<IParcelable> value) => Put (name, value);

		public string GetStringExtra (string name) => Get<string> (name, null);
		public int GetIntExtra (string name, int defaultValue) => Get (name, defaultValue);
		public long GetLongExtra (string name, long defaultValue) => Get (name, defaultValue);
		public bool GetBooleanExtra (string name, bool defaultValue) => Get (name, defaultValue);
		// A string extra is a java.lang.String, which is serializable.
		public Java.IO.ISerializable GetSerializableExtra (string name) => Get<string> (name, null) is string s ? new Java.Lang.String (s) : Get<Java.IO.ISerializable> (name, null);
		internal Intent GetIntentExtra (string name) => Get<Intent> (name, null);

		public override string ToString ()
		{
			var parts = new List<string> ();
			if (Action != null) parts.Add ("act=" + Action);
			if (Data != null) parts.Add ("dat=" + Data);
			if (Type != null) parts.Add ("typ=" + Type);
			// Only the short type name is printed here, unlike Android, which prints the package
			// and class.
			if (Component != null) parts.Add ("cmp=" + Component.Name);
			if (extras != null) parts.Add ("extras=" + extras);
			return "Intent { " + string.Join (" ", parts) + " }";
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x04000000,
		ReorderToFront = 0x00020000,
		ClearTask = 0x00008000,
	}
}
