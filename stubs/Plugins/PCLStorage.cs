// Stand-in for PCLStorage: the app's local storage is the device's app data folder (APP_DATA),
// with folders and files that really are created, checked, opened and deleted there.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public enum FileAccess { Read, ReadAndWrite }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task DeleteAsync();
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();
    }

    class LocalFileSystem : IFileSystem
    {
        public IFolder LocalStorage
        {
            get
            {
                Directory.CreateDirectory(Xamarin.Essentials.FileSystem.AppDataDirectory);
                return new LocalFolder(Xamarin.Essentials.FileSystem.AppDataDirectory);
            }
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : File.Open(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        string Child(string name) => System.IO.Path.Combine(Path, name);

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = Child(desiredName);
            if (Directory.Exists(path))
            {
                // GenerateUniqueName falls through like OpenIfExists, giving back the existing
                // folder. PCLStorage itself makes a new folder under a numbered name.
                if (option == CreationCollisionOption.FailIfExists) throw new IOException("Folder exists: " + path);
                if (option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = Child(name);
            if (!Directory.Exists(path)) throw new DirectoryNotFoundException(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = Child(desiredName);
            // With GenerateUniqueName or OpenIfExists, an existing file is returned as it is.
            // PCLStorage creates a new file under a numbered name for GenerateUniqueName.
            if (File.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists) throw new IOException("File exists: " + path);
                if (option == CreationCollisionOption.ReplaceExisting) File.WriteAllBytes(path, new byte[0]);
            }
            else
            {
                File.WriteAllBytes(path, new byte[0]);
            }
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = Child(name);
            if (!File.Exists(path)) throw new FileNotFoundException(path);
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = Child(name);
            if (File.Exists(path)) return Task.FromResult(ExistenceCheckResult.FileExists);
            if (Directory.Exists(path)) return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }

        public Task DeleteAsync()
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }
}
