// Stand-in for Plugin.Media (camera and gallery). The device has a camera; the picture it gives
// is the one the phone's user holds up (`photo FILE` on the stand-in phone), once. With none,
// the camera and the gallery give null, as a cancel does.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool AllowCropping { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        /// <summary>The picture is the user's own file; nothing is held open for it.</summary>
        public void Dispose() { }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        /// <summary>The picture the user shows the camera or picks next; null when none.</summary>
        public static string NextPicture { get; set; }

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Take());

        public Task<MediaFile> PickPhotoAsync() => Task.FromResult(Take());

        static MediaFile Take()
        {
            var path = NextPicture;
            NextPicture = null;
            return string.IsNullOrWhiteSpace(path) ? null : new MediaFile(path);
        }
    }
}
