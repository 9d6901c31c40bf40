namespace JalmeRio.Interfaces
{
    public interface IImageSizeCalculator
    {
        /// <summary>The size of a point marker on a map.</summary>
        int PointSize();

        /// <summary>The picture's real pixel size.</summary>
        ImageSizeResult GetRealImageSize(string path);
    }
}
