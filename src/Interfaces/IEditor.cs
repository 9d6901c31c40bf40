using System.IO;
using System.Threading.Tasks;

namespace JalmeRio.Interfaces
{
    /// <summary>
    /// Stores an edited picture and gives its path.
    /// </summary>
    public interface IEditor
    {
        Task<string> SaveImage(string fileName, Stream stream);
    }
}
