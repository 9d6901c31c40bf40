using System.Threading.Tasks;
using JalmeRio.Models;
using Xamarin.Forms;

namespace JalmeRio.Interfaces
{
    /// <summary>
    /// Captures what a view shows of the map, without and with its marks.
    /// </summary>
    public interface IScreenshotManager
    {
        Task<EditedImageModel> CaptureAsync(View view);
    }
}
