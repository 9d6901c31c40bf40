using JalmeRio.Interfaces;
using SkiaSharp;

namespace JalmeRio.Droid
{
    public class ImageSizeCalculator : IImageSizeCalculator
    {
        /// <summary>The marker size on a map, in device units.</summary>
        public int PointSize()
        {
            return 20;
        }

        /// <summary>The picture's pixel size as stored; a missing or unreadable file gives 0 x 0.</summary>
        public ImageSizeResult GetRealImageSize(string path)
        {
            using (var codec = System.IO.File.Exists(path) ? SKCodec.Create(path) : null)
            {
                if (codec == null)
                    return new ImageSizeResult { Width = 0, Height = 0, Scale = 1 };
                return new ImageSizeResult { Width = codec.Info.Width, Height = codec.Info.Height, Scale = 1 };
            }
        }
    }
}
