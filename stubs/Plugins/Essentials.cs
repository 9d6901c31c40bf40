// Stand-in for the part of Xamarin.Essentials the shared code uses (the served 1.8.1 throws
// off a device): FileSystem.AppDataDirectory is the device's app data folder, APP_DATA.
// SecureStorage stands in for the device's keystore, which can't be had here: each value is kept
// in its own file under APP_DATA/SecureStorage, apart from the app's properties, not encrypted.
// Platform.Init and OnRequestPermissionsResult take Android types and live in stubs/Android.
using System;
using System.IO;
using System.Threading.Tasks;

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

    public static class SecureStorage
    {
        static string PathOf(string key) => Path.Combine(FileSystem.AppDataDirectory, "SecureStorage", key);

        /// <summary>The stored value, or null when the key has none.</summary>
        public static Task<string> GetAsync(string key) =>
            Task.FromResult(File.Exists(PathOf(key)) ? File.ReadAllText(PathOf(key)) : null);

        public static Task SetAsync(string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(key)));
            File.WriteAllText(PathOf(key), value);
            return Task.CompletedTask;
        }

        /// <summary>True when the key had a value.</summary>
        public static bool Remove(string key)
        {
            if (!File.Exists(PathOf(key))) return false;
            File.Delete(PathOf(key));
            return true;
        }
    }
}
