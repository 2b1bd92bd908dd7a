// Stand-in for Android.Text.Html, ISpanned and SpannedString (Xamarin.Android): HTML becomes its plain text
// (tags dropped, <br> and </p> as line breaks, entities decoded); no styles are kept.
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
	public partial interface ISpanned : ICharSequence
	{
	}

	public partial class SpannedString : Java.Lang.Object, ISpanned, IEnumerable<char>
	{
		readonly string text;

		public SpannedString(string text)
		{
			this.text = text ?? "";
		}

		public char CharAt(int index) => text[index];

		public int Length() => text.Length;

		public IEnumerator<char> GetEnumerator() => text.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override string ToString() => text;
	}

	public partial class Html : Java.Lang.Object
	{
		public static ISpanned FromHtml(string source)
		{
			var text = Regex.Replace(source ?? "", @"<\s*br\s*/?\s*>|</\s*p\s*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", "");
			return new SpannedString(WebUtility.HtmlDecode(text));
		}
	}
}
