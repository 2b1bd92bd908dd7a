// Stand-in for Java.IO.File (Xamarin.Android): a path of the host's file system.
using System.IO;

namespace Java.IO
{
	public partial class File : Java.Lang.Object
	{
		readonly string path;

		public File(string pathname)
		{
			path = pathname;
		}

		/// <summary>The path made absolute against the working folder, as Java does.</summary>
		public File AbsoluteFile => new File(Path.IsPathRooted(path) ? path : Path.Combine(Directory.GetCurrentDirectory(), path));

		/// <summary>Makes the folder and the missing folders above it; true only when it made it.</summary>
		public bool Mkdirs()
		{
			if (Directory.Exists(path) || System.IO.File.Exists(path))
				return false;
			try {
				Directory.CreateDirectory(path);
				return true;
			} catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException) {
				return false;
			}
		}

		public override string ToString() => path;
	}
}
