// Part of the Android stand-in (no Android class): the host's text picture of a view tree, one line per visible view:
// "Type #id-name "text" state", indented by depth; list items carry their position ("[2] ...").
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Widget;

namespace Android.Views
{
	public static partial class ViewDump
	{
		/// <summary>The lines for the visible views of a tree (nothing when the root itself is not visible).</summary>
		public static IList<string> Lines(View root)
		{
			var lines = new List<string>();
			if (root != null)
				Walk(root, 0, null, lines);
			return lines;
		}

		/// <summary>The line for one view: type, id name, text and state, as in Lines.</summary>
		public static string Line(View view)
		{
			var parts = new List<string> { view.GetType().Name };
			var id = IdName(view.Id);
			if (id != null)
				parts.Add("#" + id);
			if (view is TextView text && text.Text.Length > 0)
				parts.Add("\"" + text.Text.Replace("\n", "\\n") + "\"");
			var state = view.ScreenState;
			if (!string.IsNullOrEmpty(state))
				parts.Add(state);
			if (!view.Enabled)
				parts.Add("disabled");
			return string.Join(" ", parts);
		}

		/// <summary>The name of an id resource (null for no id).</summary>
		public static string IdName(int id)
		{
			if (id == 0 || id == -1)
				return null;
			try {
				return AppResources.NameOf(id).Name;
			} catch (Exception) {
				return "0x" + id.ToString("x8");
			}
		}

		static void Walk(View view, int depth, int? position, List<string> lines)
		{
			if (view.Visibility != ViewStates.Visible)
				return;
			lines.Add(new string(' ', depth * 2) + (position == null ? "" : "[" + position + "] ") + Line(view));
			if (view is not ViewGroup group)
				return;
			var children = group.ShownChildren.ToList();
			for (int i = 0; i < children.Count; i++) {
				int? itemPosition = null;
				if (group is AdapterView list)
					itemPosition = list is AbsSpinner ? list.SelectedItemPosition : i;
				Walk(children[i], depth + 1, itemPosition, lines);
			}
		}
	}

	public partial class View
	{
		/// <summary>The state the host's screen text shows for this view (checked, progress, image, ...); null for none.</summary>
		protected internal virtual string ScreenState => null;
	}
}
