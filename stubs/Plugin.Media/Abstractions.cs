// Stand-in for the Plugin.Media package (not served here): only the members this app calls.
namespace Plugin.Media.Abstractions
{
    /// <summary>A photo the user picked or took.</summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        /// <summary>Full path of the image file.</summary>
        public string Path { get; }
    }

    public enum PhotoSize
    {
        Full,
        Medium,
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Rear
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public int CustomPhotoSize { get; set; } = 100;

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        public int? MaxWidthHeight { get; set; }

        public CameraDevice DefaultCamera { get; set; } = CameraDevice.Rear;
    }
}
