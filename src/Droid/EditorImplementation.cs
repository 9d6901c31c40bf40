using System.IO;
using System.Threading.Tasks;
using JalmeRio.Interfaces;

namespace JalmeRio.Droid
{
    /// <summary>
    /// Stores an edited picture in the Cache folder, where the send helpers read it back.
    /// </summary>
    public class EditorImplementation : IEditor
    {
        public async Task<string> SaveImage(string fileName, Stream stream)
        {
            var folder = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Cache");
            Directory.CreateDirectory(folder);
            var path = folder + "/" + fileName;
            if (stream.CanSeek) stream.Position = 0;
            using (var file = File.Create(path))
                await stream.CopyToAsync(file);
            return path;
        }
    }
}
