// Stand-in for the part of Xamarin.Essentials the shared code uses (the served 1.8.1 throws
// off a device): FileSystem.AppDataDirectory is the device's app data folder, APP_DATA.
// Platform.Init and OnRequestPermissionsResult take Android types and live in stubs/Android.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("APP_DATA");
                if (string.IsNullOrWhiteSpace(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jalmerio");
                return path;
            }
        }
    }
}
