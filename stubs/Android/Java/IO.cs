// Stand-in for the Android host: Java.IO.File over System.IO (Android cannot be had here).
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public File(File parent, string child) : this(Path.Combine(parent.AbsolutePath, child))
        {
        }

        public string AbsolutePath { get; }

        public bool Exists()
        {
            return System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            // Failure throws here, where Java's mkdirs returns false.
            Directory.CreateDirectory(AbsolutePath);
            return true;
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null, System.Exception inner = null) : base(message, inner)
        {
        }
    }
}
