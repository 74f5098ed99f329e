// Stand-in for Plugin.Media: there is no camera or gallery here; taking or picking a photo returns the file named
// in NextPhoto (the host or a test sets it, and it is used once), or null, as a cancelled pick does.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Medium }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class StoreCameraMediaOptions : PickMediaOptions { }

    public class MediaPermissionException : Exception { }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>Path of the photo the next capture or pick returns.</summary>
        public static string NextPhoto { get; set; }

        public static IMedia Current { get; } = new NamedMedia();

        sealed class NamedMedia : IMedia
        {
            public bool IsCameraAvailable => true;
            public bool IsPickPhotoSupported => true;
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => PickPhotoAsync(options);

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                string path = NextPhoto;
                NextPhoto = null;
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }
        }
    }
}
