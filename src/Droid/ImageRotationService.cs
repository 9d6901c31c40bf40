/*
 * Decodes the picture with SkiaSharp, undoes the turn its EXIF origin records, and for maps turns
 * portrait to landscape and shrinks wide ones. The file is re-encoded over itself as JPEG only
 * when one of these steps changed the bitmap. Errors are reported through RotationResult rather
 * than thrown.
 */
using System;
using System.IO;
using JalmeRio.Interfaces;
using SkiaSharp;

namespace JalmeRio.Droid
{
    /// <summary>
    /// Turns a picture file in place: a photo upright by its camera orientation, a map to landscape
    /// when asked. Maps wider than MaxWidth are made smaller; Scale is the stored size over the
    /// original, so a point at x on the original lies at x * Scale on the stored picture.
    /// </summary>
    public class ImageRotationService : IImageRotationService
    {
        const int MaxWidth = 4096;

        public RotationResult Rotate(string path)
        {
            return Rotate(path, false);
        }

        public RotationResult Rotate(string path, bool landscape)
        {
            var result = new RotationResult { Path = path, Scale = 1 };
            try
            {
                SKBitmap bitmap;
                SKEncodedOrigin origin;
                using (var codec = SKCodec.Create(path))
                {
                    // SKCodec.Create gives null for a file it cannot read; the result then goes
                    // back with Scale 1 and Success never set here.
                    if (codec == null) return result;
                    origin = codec.EncodedOrigin;
                    // The bitmap is decoded before the codec is disposed at the end of the using
                    // block.
                    bitmap = SKBitmap.Decode(codec);
                }

                var changed = false;
                // Only these three EXIF origins are undone; TopLeft and the mirrored origins leave
                // the bitmap as decoded.
                if (origin == SKEncodedOrigin.RightTop) { bitmap = Turn(bitmap, 90); changed = true; }
                else if (origin == SKEncodedOrigin.BottomRight) { bitmap = Turn(bitmap, 180); changed = true; }
                else if (origin == SKEncodedOrigin.LeftBottom) { bitmap = Turn(bitmap, 270); changed = true; }

                // This runs after the EXIF fix, so it tests the upright size: a 3000x4000 portrait
                // map becomes 4000x3000.
                if (landscape && bitmap.Height > bitmap.Width) { bitmap = Turn(bitmap, 90); changed = true; }

                if (landscape && bitmap.Width > MaxWidth)
                {
                    // Worked case: a 6000x3000 map gives Scale 4096 / 6000 ≈ 0.6827 and a new
                    // height of round(3000 × 0.6827) = 2048.
                    result.Scale = (float)MaxWidth / bitmap.Width;
                    var smaller = bitmap.Resize(new SKImageInfo(MaxWidth, (int)Math.Round(bitmap.Height * result.Scale)), SKFilterQuality.High);
                    // Resize returns a new bitmap, so the larger one is freed here.
                    bitmap.Dispose();
                    bitmap = smaller;
                    changed = true;
                }

                // This is taken from the final size, so a square picture counts as landscape.
                result.IsLandscape = bitmap.Width >= bitmap.Height;
                // An unchanged file is left untouched, so it is not re-compressed.
                if (changed)
                {
                    using (var image = SKImage.FromBitmap(bitmap))
                    using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                        File.WriteAllBytes(path, data.ToArray());
                }
                bitmap.Dispose();
                result.Success = true;
            }
            catch (Exception)
            {
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Draws the source onto a new bitmap, swapping width and height for quarter turns, and
        /// turns it about the centres: it moves to the new centre, rotates, then steps back half
        /// the source size. For example, 4000x3000 at 90 gives 3000x4000. The source is disposed,
        /// so callers must use the returned bitmap.
        /// </summary>
        static SKBitmap Turn(SKBitmap source, int degrees)
        {
            var sideways = degrees == 90 || degrees == 270;
            var turned = new SKBitmap(sideways ? source.Height : source.Width, sideways ? source.Width : source.Height);
            using (var canvas = new SKCanvas(turned))
            {
                canvas.Translate(turned.Width / 2f, turned.Height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.Translate(-source.Width / 2f, -source.Height / 2f);
                canvas.DrawBitmap(source, 0, 0);
            }
            source.Dispose();
            return turned;
        }
    }
}
