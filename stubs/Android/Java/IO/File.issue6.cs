// Stand-in for Java.IO.File (Xamarin.Android): the constructor Environment.ExternalStorageDirectory calls.
namespace Java.IO
{
	public partial class File
	{
		readonly string path;

		public File (string pathname)
		{
			path = pathname;
		}

		public override string ToString () => path;
	}
}
