/*
 * Finds the map as the first visible Image with an existing file source that is not a direct child
 * of the captured view. It renders two white canvases at the view's size. The first holds only the
 * map, stretched to where its transforms place it. The second also draws each visible Frame as a
 * filled oval in its background colour and each other visible Image as a red cross. Every position
 * comes from walking an element's parents up to the view. The returned task is already complete,
 * and a null result means nothing was captured.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using JalmeRio.Interfaces;
using JalmeRio.Models;
using SkiaSharp;
using Xamarin.Forms;

namespace JalmeRio.Droid
{
    /// <summary>
    /// Captures what a view shows of a map: its map picture where the zoom and pan put it, and,
    /// for the edited copy, the marker frames and the crosshair at their layout positions. Both
    /// are written as JPEG files to the Cache folder.
    /// </summary>
    public class ScreenshotManager : IScreenshotManager
    {
        private Activity activity;

        public void SetActivity(Activity activity)
        {
            this.activity = activity;
        }

        public Task<EditedImageModel> CaptureAsync(View view)
        {
            // The view's device-independent size is used directly as the pixel size; a width of
            // 360.4 gives 360.
            var width = (int)Math.Round(view.Width);
            var height = (int)Math.Round(view.Height);
            // The file must exist because it is decoded below. The Layout test skips an image
            // sitting directly in the view.
            var map = Descendants(view).OfType<Image>().FirstOrDefault(i => i.IsVisible && i.Source is FileImageSource f && File.Exists(f.File) && !(i.Parent is Layout<View> l && l == view));
            // A view not yet laid out has Width -1, which rounds to -1, so it also gives null.
            if (width <= 0 || height <= 0 || map == null)
                return Task.FromResult<EditedImageModel>(null);

            var folder = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Cache");
            Directory.CreateDirectory(folder);
            // Both file names share this millisecond stamp, so the pair can be matched by its
            // prefix.
            var stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var original = folder + "/" + stamp + "_original.jpg";
            var edited = folder + "/" + stamp + "_edited.jpg";

            // The picture is decoded once and drawn into both files.
            using (var picture = SKBitmap.Decode(((FileImageSource)map.Source).File))
            {
                // The whole picture is stretched into the rectangle the map occupies after its own
                // and its parents' scales and translations.
                Write(original, width, height, canvas => canvas.DrawBitmap(picture, ToView(map, view, new Rectangle(0, 0, map.Width, map.Height))));
                Write(edited, width, height, canvas =>
                {
                    canvas.DrawBitmap(picture, ToView(map, view, new Rectangle(0, 0, map.Width, map.Height)));
                    // Frames are drawn after the map and crosses after the frames, so later marks
                    // lie on top; a 20x20 frame at scale 2 becomes a 40-wide circle.
                    foreach (var frame in Descendants(view).OfType<Frame>().Where(f => f.IsVisible))
                    {
                        var place = ToView(frame, view, new Rectangle(0, 0, frame.Width, frame.Height));
                        using (var paint = new SKPaint { Color = ToSk(frame.BackgroundColor), IsAntialias = true })
                            canvas.DrawOval(place, paint);
                    }
                    // Each cross spans the image's full width and height through its centre, in
                    // 2-pixel red lines.
                    foreach (var crosshair in Descendants(view).OfType<Image>().Where(i => i != map && i.IsVisible))
                    {
                        var place = ToView(crosshair, view, new Rectangle(0, 0, crosshair.Width, crosshair.Height));
                        using (var paint = new SKPaint { Color = SKColors.Red, StrokeWidth = 2, IsAntialias = true })
                        {
                            canvas.DrawLine(place.MidX, place.Top, place.MidX, place.Bottom, paint);
                            canvas.DrawLine(place.Left, place.MidY, place.Right, place.MidY, paint);
                        }
                    }
                });
            }

            return Task.FromResult(new EditedImageModel { OriginalImageSavedLocation = original, EditedImageSavedLocation = edited });
        }

        /// <summary>
        /// The canvas is cleared white so areas the map does not cover come out white in the JPEG,
        /// which has no transparency.
        /// </summary>
        static void Write(string path, int width, int height, Action<SKCanvas> draw)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            {
                surface.Canvas.Clear(SKColors.White);
                draw(surface.Canvas);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                    File.WriteAllBytes(path, data.ToArray());
            }
        }

        /// <summary>
        /// Walks depth-first, parent before children. An invisible element is skipped along with
        /// its whole subtree.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible) continue;
                yield return child;
                foreach (var grandChild in Descendants(child)) yield return grandChild;
            }
        }

        /// <summary>A rectangle in an element's own space, as it lies in the captured view: each
        /// element up to the view adds its place, its scale about its anchor and its translation.</summary>
        static SKRect ToView(VisualElement element, View view, Rectangle rect)
        {
            // Worked case: an element at X=10, width 100, Scale 2 and AnchorX 0.5 maps x=0 to
            // (0−50)×2+50+10 = −40 and width 100 to 200. The loop stops before the view, so the
            // view's own transform is left out.
            var current = element;
            while (current != null && current != view)
            {
                var anchorX = current.AnchorX * current.Width;
                var anchorY = current.AnchorY * current.Height;
                rect = new Rectangle(
                    (rect.X - anchorX) * current.Scale + anchorX + current.TranslationX + current.X,
                    (rect.Y - anchorY) * current.Scale + anchorY + current.TranslationY + current.Y,
                    rect.Width * current.Scale,
                    rect.Height * current.Scale);
                current = current.Parent as VisualElement;
            }
            return new SKRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom);
        }

        static SKColor ToSk(Color color)
        {
            // Forms components run from 0 to 1 and are truncated: 0.5 gives 127.
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
