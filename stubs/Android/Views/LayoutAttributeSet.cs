// Part of the Android stand-in: the IAttributeSet of one layout XML element, as Android's XML attribute set.
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
	internal sealed class LayoutAttributeSet : Java.Lang.Object, IAttributeSet
	{
		readonly XAttribute[] attributes;

		public LayoutAttributeSet(XElement element)
		{
			Element = element;
			attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
		}

		public XElement Element { get; }
		public int AttributeCount => attributes.Length;

		public string GetAttributeName(int index) => attributes[index].Name.LocalName;

		public string GetAttributeValue(int index) => attributes[index].Value;

		public string GetAttributeValue(string namespaceUri, string name)
			=> (string)Element.Attribute(XName.Get(name, namespaceUri ?? ""));

		/// <summary>An android: attribute as written (null when absent).</summary>
		public string Android(string name) => (string)Element.Attribute(XName.Get(name, LayoutInflater.AndroidNs));

		/// <summary>An android: attribute with its @string/@color/... reference resolved (null when absent).</summary>
		public string AndroidResolved(string name)
		{
			var value = Android(name);
			return value == null ? null : AppResources.Resolve(value);
		}

		/// <summary>An attribute of any namespace by its local name (the app's own attributes), resolved.</summary>
		public string Resolved(string localName)
		{
			var attribute = attributes.FirstOrDefault(a => a.Name.LocalName == localName);
			return attribute == null ? null : AppResources.Resolve(attribute.Value);
		}
	}
}
