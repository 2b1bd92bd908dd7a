// Stand-in for Java.IO.File (Xamarin.Android), only what issue 6b's image loader needs: a path in the file system.
namespace Java.IO
{
	public partial class File : Java.Lang.Object
	{
		readonly string path;

		public File(string pathname)
		{
			path = pathname;
		}

		public bool Mkdirs()
		{
			if (System.IO.Directory.Exists(path) || System.IO.File.Exists(path))
				return false;
			System.IO.Directory.CreateDirectory(path);
			return true;
		}

		public override string ToString() => path;
	}
}
