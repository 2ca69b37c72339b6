// Stand-in for the Xam.Plugin.Media package (not served here): a phone with no camera and no
// gallery.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public class StoreCameraMediaOptions
    {
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}

namespace Plugin.Media
{
    public class MediaImplementation
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => false;

        public bool IsTakePhotoSupported => false;

        public bool IsPickPhotoSupported => false;

        // No camera: nothing is taken.
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult<MediaFile>(null);

        // No gallery: nothing is picked.
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Task.FromResult<MediaFile>(null);
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}
