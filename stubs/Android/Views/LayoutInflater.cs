// Stand-in for Android.Views.LayoutInflater (Xamarin.Android): builds view trees from the app's layout XML
// (AppResources.Xml); each element becomes the stand-in widget of that name or the app's own view class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
	public partial class LayoutInflater : Java.Lang.Object
	{
		internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly string[] ShortNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
		/// <summary>
		/// Names match without regard to case here, unlike Android, where class names in layouts
		/// are case-sensitive.
		/// </summary>
		static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		static int assembliesSeen;

		protected LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var framework = FrameworkLayout(resource);
			if (framework != null) {
				if (root != null && attachToRoot) {
					root.AddView(framework);
					return root;
				}
				return framework;
			}
			var element = AppResources.Xml(resource).Root;
			if (element.Name.LocalName == "merge") {
				if (root == null || !attachToRoot)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				InflateChildren(element, root);
				return root;
			}
			var view = CreateView(element);
			if (view is ViewGroup group)
				InflateChildren(element, group);
			if (root != null && attachToRoot) {
				root.AddView(view);
				return root;
			}
			return view;
		}

		/// <summary>The framework's list and spinner item layouts (android.R.layout), built in code.</summary>
		View FrameworkLayout(int resource)
		{
			switch (resource) {
			case Android.Resource.Layout.SimpleSpinnerItem:
			case Android.Resource.Layout.SimpleSpinnerDropDownItem:
				return new Widget.TextView(Context) { Id = Android.Resource.Id.Text1 };
			case Android.Resource.Layout.SimpleListItem2:
				var twoLines = new Widget.LinearLayout(Context);
				twoLines.AddView(new Widget.TextView(Context) { Id = Android.Resource.Id.Text1 });
				twoLines.AddView(new Widget.TextView(Context) { Id = Android.Resource.Id.Text2 });
				return twoLines;
			}
			return null;
		}

		void InflateChildren(XElement parent, ViewGroup group)
		{
			foreach (var element in parent.Elements()) {
				switch (element.Name.LocalName) {
				// Android gives focus to the parent view for this element, while this stub skips
				// it.
				case "requestFocus":
					continue;
				case "include":
					group.AddView(Include(element, group));
					continue;
				}
				var view = CreateView(element);
				if (view is ViewGroup child)
					InflateChildren(element, child);
				group.AddView(view);
			}
		}

		View Include(XElement element, ViewGroup parent)
		{
			string layout = (string)element.Attribute("layout") ?? throw new InflateException("<include /> has no layout attribute");
			int id = AppResources.IdOf("layout", layout.Substring(layout.IndexOf('/') + 1));
			var view = Inflate(id, parent, false);
			var attrs = new LayoutAttributeSet(element);
			// Android's include also applies layout_width, layout_height and the other layout
			// attributes when both sizes are given, but this stub copies only id and visibility.
			if (attrs.Android("id") != null)
				view.Id = ResolveId(attrs.Android("id"));
			if (attrs.Android("visibility") != null)
				view.Visibility = ParseVisibility(attrs.Android("visibility"));
			return view;
		}

		View CreateView(XElement element)
		{
			string name = element.Name.LocalName;
			if (name == "view")
				name = (string)element.Attribute("class");
			var type = FindViewType(name) ?? throw new InflateException("Binary XML file: Error inflating class " + name);
			var attrs = new LayoutAttributeSet(element);
			View view;
			try {
				const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
				var ctor = type.GetConstructor(any, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
				// Android requires the (Context, IAttributeSet) constructor and fails without it,
				// while this stub falls back to a (Context) constructor.
				view = ctor != null
					? (View)ctor.Invoke(new object[] { Context, attrs })
					: (View)Activator.CreateInstance(type, any, null, new object[] { Context }, null);
			} catch (TargetInvocationException e) {
				throw new InflateException("Binary XML file: Error inflating class " + name, e.InnerException);
			}
			view.ReadAttributes(attrs);
			return view;
		}

		/// <summary>The View type an element name stands for: a stand-in widget, a Java-style or a .NET full class name.</summary>
		static Type FindViewType(string name)
		{
			lock (typesByName) {
				var assemblies = AppDomain.CurrentDomain.GetAssemblies();
				if (assemblies.Length != assembliesSeen) {
					assembliesSeen = assemblies.Length;
					foreach (var assembly in assemblies) {
						Type[] types;
						try {
							types = assembly.GetTypes();
						} catch (ReflectionTypeLoadException e) {
							types = e.Types.Where(t => t != null).ToArray();
						}
						foreach (var t in types)
							if (typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.FullName != null)
								typesByName[t.FullName.Replace('+', '.')] = t;
					}
				}
				if (!name.Contains('.')) {
					foreach (var ns in ShortNamespaces)
						if (typesByName.TryGetValue(ns + name, out var t))
							return t;
					return null;
				}
				return typesByName.TryGetValue(name, out var type) ? type : null;
			}
		}

		internal static int ResolveId(string value)
		{
			if (value.StartsWith("@+id/") || value.StartsWith("@id/"))
				return AppResources.IdOf("id", value.Substring(value.IndexOf('/') + 1));
			if (value.StartsWith("@android:id/"))
				return AppResources.IdOf("id", "android:" + value.Substring(value.IndexOf('/') + 1));
			return int.TryParse(value, out int id) ? id : 0;
		}

		internal static ViewStates ParseVisibility(string value) => value switch {
			"gone" => ViewStates.Gone,
			"invisible" => ViewStates.Invisible,
			_ => ViewStates.Visible,
		};
	}

	public partial class InflateException : Exception
	{
		public InflateException(string message) : base(message)
		{
		}

		public InflateException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
