using PCLStorage;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace JalmeRio.Helpers
{
    public class StreamHelper
    {
        /// <summary>
        /// Used to convert a stream into a byte array.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] ReadFully(Stream input)
        {
            // Reads in 16 KB chunks until Read returns 0, so the input must reach its end; the
            // read position is not reset first.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// This method is needed because sometimes the photo path is a stream (when it's fresh), while other times it's a string (because you reopened and resumed after closing).
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static async Task<Stream> GetBytesFromPath(string path)
        {
            // Only the file name after the last '/' is used; the file is always looked up in the
            // Cache folder, whatever folder the path names.
            var folder = await FileSystem.Current.LocalStorage.GetFolderAsync("Cache");
            // OpenIfExists creates an empty file when it is missing, so a lost photo is sent as
            // zero bytes instead of failing.
            var file = await folder.CreateFileAsync(path.Split('/').Last(), CreationCollisionOption.OpenIfExists);
            // The caller owns the returned stream and must dispose it.
            return await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite);
        }
    }
}
