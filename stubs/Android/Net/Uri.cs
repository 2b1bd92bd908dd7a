// Stand-in for Android.Net.Uri (Xamarin.Android): a parsed URI string.
namespace Android.Net
{
	public abstract partial class Uri : Java.Lang.Object
	{
		string text;

		public static Uri Parse (string uriString) => new StringUri { text = uriString };

		public string Scheme {
			get {
				int colon = text.IndexOf (':');
				return colon > 0 ? text.Substring (0, colon) : null;
			}
		}

		public string Host => System.Uri.TryCreate (text, System.UriKind.Absolute, out var u) ? u.Host : null;

		/// <summary>
		/// Relative text comes back whole, query and fragment too, unlike Android.
		/// </summary>
		public string Path => System.Uri.TryCreate (text, System.UriKind.Absolute, out var u) ? u.AbsolutePath : text;

		public override string ToString () => text;

		sealed class StringUri : Uri
		{
		}
	}
}
