// Stand-in for ZXing.Net.Mobile's Forms scanner page. The barcode camera can't be had: the frame
// the user holds up to it (`scan FILE` on the stand-in phone) is decoded by the served ZXing.Net
// with the page's options, and while scanning a decoded code raises OnScanResult.
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? TryHarder { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        readonly ZXing.Mobile.MobileBarcodeScanningOptions options;

        public ZXingScannerPage(ZXing.Mobile.MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            this.options = options ?? new ZXing.Mobile.MobileBarcodeScanningOptions();
            Content = customOverlay ?? new Label { Text = "Scannen..." };
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public bool IsTorchOn { get; set; }
        public bool DefaultOverlayShowFlashButton { get; set; }

        /// <summary>The camera has no torch here; the state is kept as set.</summary>
        public void ToggleTorch() { }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>A frame in front of the camera: decoded, and reported while scanning.</summary>
        public Result HoldUp(string imageFile)
        {
            using (var decoded = SKBitmap.Decode(imageFile))
            {
                if (decoded == null) return null;
                using (var bitmap = decoded.Copy(SKColorType.Bgra8888))
                {
                    var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                    var reader = new BarcodeReaderGeneric();
                    reader.Options.TryHarder = options.TryHarder ?? false;
                    if (options.PossibleFormats != null) reader.Options.PossibleFormats = options.PossibleFormats;
                    var result = reader.Decode(source);
                    if (result != null && IsScanning) OnScanResult?.Invoke(result);
                    return result;
                }
            }
        }
    }
}
