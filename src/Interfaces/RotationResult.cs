/*
 * Plain result holders for image work: a rotation outcome with success, orientation, scale and
 * path, an image's pixel width, height and integer scale, and a pair of width and height ratios.
 */
namespace JalmeRio.Interfaces
{
    /// <summary>
    /// returned by the rotateimagetolanscape method
    /// </summary>
    public class RotationResult
    {
        public bool Success { get; set; }
        public bool IsLandscape { get; set; }
        public float Scale { get; set; }
        public string Path { get; set; }
    }
    public class ImageSizeResult
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Scale { get; set; }
    }
    public class ImageRatioResult
    {
        public double WidthRatio { get; set; }
        public double HeightRatio { get; set; }
    }
}
