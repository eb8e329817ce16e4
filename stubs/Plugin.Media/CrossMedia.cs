// Stand-in for the Plugin.Media package (not served here): only the members this app calls.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>Entry point: CrossMedia.Current is the device's camera and photo gallery.</summary>
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    /// <summary>
    /// The camera and gallery. There are none here, so the caller plays the user: NextFile is the
    /// image file the user picks or shoots (null = the user cancels), and the availability flags
    /// say what the device offers.
    /// </summary>
    public class MediaImplementation
    {
        public bool IsPickPhotoSupported { get; set; } = true;

        public bool IsCameraAvailable { get; set; } = true;

        public bool IsTakePhotoSupported { get; set; } = true;

        /// <summary>Path of the image the user chooses next; null means the user cancels. It stays set until changed.</summary>
        public string NextFile { get; set; }

        /// <summary>Lets the user pick a photo from the gallery; null when cancelled. The file is handed back as it is (options are not applied).</summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            if (!IsPickPhotoSupported)
                throw new NotSupportedException("Picking photos is not supported on this device.");
            return Task.FromResult(Choose());
        }

        /// <summary>Lets the user take a photo; null when cancelled. The file is handed back as it is (options are not applied).</summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable || !IsTakePhotoSupported)
                throw new NotSupportedException("No camera is available on this device.");
            return Task.FromResult(Choose());
        }

        private MediaFile Choose()
        {
            string path = NextFile;
            if (path == null)
                return null;
            if (!File.Exists(path))
                throw new FileNotFoundException("The image chosen for the user does not exist.", path);
            return new MediaFile(Path.GetFullPath(path));
        }
    }
}
