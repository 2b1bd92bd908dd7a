// Stand-in for Android.Views' IMenu, IMenuItem and MenuInflater (Xamarin.Android): menus read from the app's
// menu XML (AppResources.Xml), kept for the host to show and press.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Text;
using Java.Lang;

namespace Android.Views
{
	public partial interface IMenu : IJavaObject
	{
		int Size();
		IMenuItem GetItem(int index);
		IMenuItem FindItem(int id);
		IMenuItem Add(int groupId, int itemId, int order, string title);
	}

	public partial interface IMenuItem : IJavaObject
	{
		int ItemId { get; }
		ICharSequence TitleFormatted { get; }
		bool IsVisible { get; }
		IMenuItem SetVisible(bool visible);
	}

	/// <summary>Part of the Android stand-in (Android's MenuBuilder): an options menu, for the host to fill
	/// (Activity.OnCreateOptionsMenu) and show.</summary>
	public partial class OptionsMenu : Java.Lang.Object, IMenu
	{
		readonly List<OptionsMenuItem> items = new List<OptionsMenuItem>();

		public IReadOnlyList<OptionsMenuItem> Items => items;

		public int Size() => items.Count;

		public IMenuItem GetItem(int index) => items[index];

		public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new OptionsMenuItem(itemId, title);
			items.Add(item);
			return item;
		}
	}

	/// <summary>Part of the Android stand-in (Android's MenuItemImpl): one item of an options menu.</summary>
	public partial class OptionsMenuItem : Java.Lang.Object, IMenuItem
	{
		public OptionsMenuItem(int id, string title)
		{
			ItemId = id;
			Title = title ?? "";
		}

		public int ItemId { get; }
		public string Title { get; set; }
		public ICharSequence TitleFormatted => new SpannedString(Title);
		public bool IsVisible { get; private set; } = true;

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}
	}

	public partial class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		/// <summary>Adds the items of a menu resource (its &lt;item&gt; elements, groups included) to the menu.</summary>
		public void Inflate(int menuRes, IMenu menu)
		{
			XNamespace android = LayoutInflater.AndroidNs;
			foreach (var element in AppResources.Xml(menuRes).Root.Descendants().Where(e => e.Name.LocalName == "item")) {
				var id = (string)element.Attribute(android + "id");
				var title = (string)element.Attribute(android + "title");
				var item = menu.Add(0, id == null ? 0 : LayoutInflater.ResolveId(id), 0, title == null ? "" : AppResources.Resolve(title));
				var visible = (string)element.Attribute(android + "visible");
				if (visible != null)
					item.SetVisible(View.ParseBool(visible));
			}
		}
	}
}
