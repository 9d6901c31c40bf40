namespace JalmeRio.Interfaces
{
    /// <summary>
    /// Files in the device's app data folder; implemented by the platform.
    /// </summary>
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);

        void Remove(string path);

        void Copy(string sourcePath, string destinationPath);
    }
}
