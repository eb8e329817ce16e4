// Stands in for the phone's Xamarin.Forms platform services: main thread, timers, animation ticks, storage and text sizes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Platform
{
    /// <summary>
    /// Supplies Xamarin.Forms with platform services that post actions, timer callbacks and
    /// animation ticks onto the MainThread queue and keep storage under Phone.DataFolder, so
    /// Phone.Init must set that folder before storage is asked for.
    /// </summary>
    class PlatformServices : IPlatformServices
    {
        readonly MainThread main;

        public PlatformServices(MainThread main) { this.main = main; }

        public bool IsInvokeRequired => !main.IsCurrent;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);

        // One shot at a time, run on the main thread and re-armed while the callback returns true.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(__ =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }, null), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public Assembly[] GetAssemblies()
        {
            GC.KeepAlive(typeof(Xamarin.Forms.Xaml.Extensions)); // make sure Xamarin.Forms.Xaml is loaded
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public Ticker CreateTicker() => new TimerTicker(main);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(Phone.DataFolder, "isolated"));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Every view measures as at most 100 by 20 whatever its content, unlike Android, which
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(100, widthConstraint), Math.Min(20, heightConstraint)));

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        /// <summary>
        /// Gives an empty stream for every URI, unlike Android, which downloads it.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());

        /// <summary>
        /// Only prints the URI, where Android opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"OPEN: {uri}");

        public void QuitApplication() { }

        // Drives Xamarin.Forms animations (FadeTo and the like) on the main thread, every 16 ms while any are running.
        class TimerTicker : Ticker
        {
            readonly Timer timer;

            public TimerTicker(MainThread main) { timer = new Timer(_ => main.Post(__ => SendSignals(), null)); }

            protected override void EnableTimer() => timer.Change(16, 16);

            protected override void DisableTimer() => timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        class FolderStorage : IIsolatedStorageFile
        {
            readonly string root;

            public FolderStorage(string root) { this.root = Directory.CreateDirectory(root).FullName; }

            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(Full(path)));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }
    }
}
