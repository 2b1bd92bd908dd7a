// Stand-in for Android.Text's text-change event args and IEditable (Xamarin.Android).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;
using Java.Lang;

namespace Android.Text
{
	public partial class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public partial class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable)
		{
			Editable = editable;
		}

		public IEditable Editable { get; }
	}

	public partial interface IEditable : ICharSequence
	{
	}

	/// <summary>Part of the Android stand-in (Android's SpannableStringBuilder): an editor's text.</summary>
	public partial class Editable : SpannedString, IEditable
	{
		/// <summary>
		/// A null text gives an empty text in this stub (through SpannedString), unlike Android's
		/// SpannableStringBuilder, which throws on null.
		/// </summary>
		public Editable(string text) : base(text)
		{
		}
	}
}
