// Stand-in for the Plugin.FilePicker package (not served here): only the members this app calls.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    /// <summary>Entry point: CrossFilePicker.Current is the device's file chooser.</summary>
    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();
    }

    /// <summary>
    /// The file chooser. There is no chooser here, so the caller plays the user: NextFile is the
    /// file the user picks (null = the user cancels).
    /// </summary>
    public class FilePickerImplementation
    {
        /// <summary>Path of the file the user picks next; null means the user cancels. It stays set until changed.</summary>
        public string NextFile { get; set; }

        /// <summary>The file types the app asked for in the last PickFile call (null when it gave none).</summary>
        public string[] LastAllowedTypes { get; private set; }

        /// <summary>
        /// Lets the user pick a file; null when cancelled. allowedTypes is recorded in
        /// LastAllowedTypes but does not restrict NextFile.
        /// </summary>
        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            LastAllowedTypes = allowedTypes;
            string path = NextFile;
            if (path == null)
                return Task.FromResult<FileData>(null);
            if (!File.Exists(path))
                throw new FileNotFoundException("The file chosen for the user does not exist.", path);
            string fullPath = Path.GetFullPath(path);
            return Task.FromResult(new FileData(fullPath, Path.GetFileName(fullPath)));
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    /// <summary>A file the user picked.</summary>
    public class FileData
    {
        public FileData(string filePath, string fileName)
        {
            FilePath = filePath;
            FileName = fileName;
        }

        /// <summary>Full path of the file.</summary>
        public string FilePath { get; }

        /// <summary>Name of the file, with its extension.</summary>
        public string FileName { get; }
    }
}
