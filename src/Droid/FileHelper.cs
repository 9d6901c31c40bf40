/*
 * Maps file names into the app data folder, creating that folder first. It deletes a file only if
 * it exists, so removing a missing path does nothing. Copying creates the destination's folder and
 * overwrites any file already there.
 */
using System.IO;
using JalmeRio.Interfaces;

namespace JalmeRio.Droid
{
    /// <summary>
    /// Files in the app's data folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            var folder = Xamarin.Essentials.FileSystem.AppDataDirectory;
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, filename);
        }

        public void Remove(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        public void Copy(string sourcePath, string destinationPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
            File.Copy(sourcePath, destinationPath, true);
        }
    }
}
