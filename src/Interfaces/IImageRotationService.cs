namespace JalmeRio.Interfaces
{
    /// <summary>
    /// Turns a picture file in place: a map to landscape when asked, a photo upright.
    /// </summary>
    public interface IImageRotationService
    {
        RotationResult Rotate(string path);

        RotationResult Rotate(string path, bool landscape);
    }
}
