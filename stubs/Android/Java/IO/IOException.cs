// Stand-in for Java.IO.IOException (Xamarin.Android).
namespace Java.IO
{
	public partial class IOException : Java.Lang.Exception
	{
		public IOException()
		{
		}

		public IOException(string message) : base(message)
		{
		}
	}
}
