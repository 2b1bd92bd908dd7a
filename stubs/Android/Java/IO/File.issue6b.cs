// Stand-in for Java.IO.File (Xamarin.Android), only what issue 6b's image loader needs: a path in the file system.
namespace Java.IO
{
	public partial class File : Java.Lang.Object
	{
		public File(string pathname)
		{
			Path = pathname;
		}

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public bool Mkdirs()
		{
			if (System.IO.Directory.Exists(Path))
				return false;
			System.IO.Directory.CreateDirectory(Path);
			return true;
		}
	}
}
