/*
 * Collects a barcode, either scanned in a ZXing modal page or typed into the barcode entry, and a
 * logbook picked from those linked to that barcode, and stores both on the shared Global object.
 * Scanning or typing opens the logbook chooser only when neither Type nor LogbookName is set. On
 * send, the page checks both values, sets IsEdited and routes by Global.Section and
 * InspectionType: reports go to the photo page, and inspections go to the map or to a map-choosing
 * page, depending on stored positions and barcode records. The flags sendClicked, handled and
 * backed block double taps and repeated scan callbacks. Each pushed page clears its own field and
 * resets sendClicked when it disappears.
 */
using JalmeRio;
using JalmeRio.Api;
using JalmeRio.Helpers;
using JalmeRio.Models;
using JalmeRio.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPage : ContentPage
    {
        /// <summary>
        /// Set when the first scan result of a scanner session is accepted, so later OnScanResult
        /// callbacks from the same session are ignored; it is reset only when a new scanner page is
        /// built.
        /// </summary>
        bool handled = false;

        /// <summary>
        /// Non-null while a scanner page exists; scanBarcodeAsync builds one only when this is
        /// null, and the scanner's Disappearing handler clears it, so tapping scan again while
        /// scanning does nothing.
        /// </summary>
        ZXingScannerPage scanPage;
        Controls.ScannerOverlay overlay;

        /// <summary>
        /// Makes OnAppearing copy Global into the labels only once, so returning from the scanner
        /// modal or a pushed page does not overwrite what the handlers have set since.
        /// </summary>
        bool appeared = false;
        /// <summary>
        /// Once set, back_Clicked ignores further taps; it is never reset, so back works once per
        /// page instance.
        /// </summary>
        bool backed = false;
        /// <summary>
        /// Each of these page fields is set when send pushes that page and cleared by that page's
        /// Disappearing handler.
        /// </summary>
        PhotoBeforePage photoBeforePage;
        MapPage mapPage;
        ChooseMapPage chooseMapPage;
        ChooseBarcodeMapPage chooseBarcodeMapPage;

        /// <summary>
        /// Blocks re-entry into send_Clicked; it is reset when validation fails or when the pushed
        /// page disappears.
        /// </summary>
        bool sendClicked = false;

        public ScanPage()
        {
            // The page is its own binding source, so XAML bindings resolve against page properties
            // such as Global; it is set before InitializeComponent builds the bound controls.
            this.BindingContext = this;
            InitializeComponent();

        }
        /// <summary>
        /// Must be set before the page appears, because OnAppearing and every handler read it
        /// without a null check; send and the scan paths may replace it with a new or stored
        /// Global.
        /// </summary>
        public Global Global { get; set; }

        protected override void OnDisappearing()
        {
            // Runs each time the page leaves view, which includes when another page is pushed on
            // top of it.
            ApiClient.LastAddedGlobal = null;
        }
        protected override void OnAppearing()
        {
            if (appeared)
                return;

            appeared = true;
            // Blank values leave the XAML defaults in place.
            if (!string.IsNullOrWhiteSpace(Global.BarCode))
                barcodeLabel.Text = Global.BarCode;

            if (!string.IsNullOrWhiteSpace(Global.LogbookName))
            {
                bookLabel.Text = Global.LogbookName;
                // With a logbook already known, the button text switches to the prompt for picking
                // a different logbook.
                logbookButton.Text = "Kies een ander logboek";
            }

        }

        private void ChooseLogbook_Clicked(object sender, EventArgs e)
        {
            ChooseLogBook();
        }

        private void ScanBarcode_Clicked(object sender, EventArgs e)
        {
            // The scan routine is async void, so this handler returns as soon as the scanner push
            // starts.
            scanBarcodeAsync();
        }

        private async void back_Clicked(object sender, EventArgs e)
        {
            if (backed)
                return;

            backed = true;
            // Returns to the root of the navigation stack, skipping any pages between it and this
            // one.
            await Navigation.PopToRootAsync(true);
        }

        private void send_Clicked(object sender, EventArgs e)
        {
            if (sendClicked)
                return;
            sendClicked = true;

            // Checks the barcode first, then both the logbook name and Type; each failure shows an
            // alert and resets sendClicked so the user can fix the input and tap again.
            if (string.IsNullOrWhiteSpace(Global.BarCode))
            {
                DisplayAlert("Barcode", "Scan eerst een barcode", "Ok");
                photoBeforePage = null;
                sendClicked = false;
                return;
            }
            else if (string.IsNullOrWhiteSpace(Global.LogbookName) || string.IsNullOrWhiteSpace(Global.Type))
            {
                DisplayAlert("Geen logboek gekozen", "Kies eerst een logboek", "Ok");
                photoBeforePage = null;
                sendClicked = false;
                return;
            }
            Global.IsEdited = true;
            // A report with barcode always goes to the photo page first, whatever map data Global
            // holds.
            if (Global.Section == Section.ReportWithBarCode)
            {
                photoBeforePage = new PhotoBeforePage()
                {
                    Global = Global

                };
                photoBeforePage.Disappearing += (object sender2, EventArgs e2) => { photoBeforePage = null; sendClicked = false; };
                Navigation.PushAsync(photoBeforePage);
            }
            else if ((Global.InspectionType == InspectionType.WithBarcode && Global.Section == Section.Inspection) || Global.InspectionType == InspectionType.WithoutBarcodeAndExistingPoint)
            {
                // All four values must be positive, so the point already has a drawing and a
                // position, and the map opens directly with the drawing image looked up by
                // TekeningId; for example, TekeningX 0 sends control to the barcode lookup even if
                // the other three are set.
                if (Global.TekeningId > 0 && Global.TekeningX > 0 && Global.TekeningY > 0 && Global.Api_Id > 0)
                {
                    Models.ImageModel im = ImageRepository.GetWithApiId(Global.TekeningId);
                    mapPage = new MapPage()
                    {
                        Global = Global,
                        ImageModel = im
                    };
                    mapPage.Disappearing += (object sender2, EventArgs e2) => { mapPage = null; sendClicked = false; };
                    Navigation.PushAsync(mapPage);
                }
                else
                {
                    // Without a stored position, the local barcode records decide: one record,
                    // several records, or none.
                    List<Barcode> barcodeResults = BarcodeRepository.GetBarcode(Global.BarCode);
                    if (barcodeResults != null && barcodeResults.Count > 0)
                    {
                        if (barcodeResults.Count == 1)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Barcode barcode = barcodeResults[0];
                                SetBarcodeResultInGlobal(barcode);
                                ShowMapForSingleBarcodeResult();
                            });
                        }
                        else
                        {
                            // With several records, the first one whose coordinates are both
                            // positive is used; MapId is not checked, so SetBarcodeResultInGlobal
                            // may store TekeningId 0.
                            Barcode barcode = barcodeResults.FirstOrDefault(x => x.MapX > 0 && x.MapY > 0);
                            if (barcode != null)
                            {
                                SetBarcodeResultInGlobal(barcode);
                                ShowMapForSingleBarcodeResult();
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // A fresh Global keeps only section, inspection type, logbook
                                    // and barcode, so drawing ids and positions from earlier steps
                                    // do not reach the choosing page; the page's Global property
                                    // now points at this new object.
                                    Global = new Global()
                                    {
                                        Section = Section.Inspection,
                                        InspectionType = InspectionType.WithBarcode,
                                        LogbookName = Global.LogbookName,
                                        Type = Global.Type,
                                        BarCode = Global.BarCode
                                    };
                                    // All records are passed on so the user can pick among them.
                                    chooseBarcodeMapPage = new ChooseBarcodeMapPage()
                                    {
                                        Global = Global,
                                        MapResults = barcodeResults
                                    };
                                    chooseBarcodeMapPage.Disappearing += (object sender2, EventArgs e2) => { chooseBarcodeMapPage = null; sendClicked = false; };
                                    Navigation.PushAsync(chooseBarcodeMapPage);
                                });
                            }

                        }
                    }
                    else
                    {
                        // No records for this barcode: the user chooses a map from scratch, again
                        // with a fresh Global.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Global = new Global()
                            {
                                Section = Section.Inspection,
                                InspectionType = InspectionType.WithBarcode,
                                LogbookName = Global.LogbookName,
                                Type = Global.Type,
                                BarCode = Global.BarCode
                            };
                            chooseMapPage = new ChooseMapPage()
                            {
                                Global = Global
                            };
                            chooseMapPage.Disappearing += (object sender2, EventArgs e2) => { chooseMapPage = null; sendClicked = false; };
                            Navigation.PushAsync(chooseMapPage);
                        });
                    }
                }
            }
        }


        #region Methods
        /// <summary>
        /// Builds the scanner modal with the custom overlay and scan handler on each call where no
        /// scanner page exists, then pushes it.
        /// </summary>
        private async void scanBarcodeAsync()
        {
            if (scanPage == null)
            {
                handled = false;

                overlay = new Controls.ScannerOverlay()
                {
                    TopText = "Houd de telefoon bij de QR/barcode",
                    BottomText = "Scan de QR/barcode",
                    ShowFlashButton = true
                };
                overlay.FlashButtonClicked += (Button sender2, EventArgs e2) =>
                {
                    scanPage.IsTorchOn = !scanPage.IsTorchOn;
                    scanPage.ToggleTorch();
                };
                // Stops scanning before popping the modal; the scanner's Disappearing handler then
                // clears scanPage so the next tap builds a fresh scanner.
                overlay.CancelButtonClicked += (object sender2, EventArgs e2) =>
                {
                    scanPage.IsScanning = false;
                    Navigation.PopModalAsync();
                };
                // Only these four symbologies are decoded; TryHarder makes ZXing spend more effort
                // on each frame.
                scanPage = new ZXingScannerPage(new MobileBarcodeScanningOptions
                {
                    TryHarder = true,
                    PossibleFormats = new List<ZXing.BarcodeFormat>() { ZXing.BarcodeFormat.CODE_128, ZXing.BarcodeFormat.QR_CODE, ZXing.BarcodeFormat.CODE_39, ZXing.BarcodeFormat.ITF }
                }, overlay)
                {
                    DefaultOverlayShowFlashButton = true,
                };

                scanPage.OnScanResult += (result) =>
                {
                    // Scanning is switched off and the result is taken at most once; UI work is
                    // then marshalled to the main thread.
                    if (!handled)
                    {
                        handled = true;

                        scanPage.IsScanning = false;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The modal is popped before the label is updated and the chooser
                            // opens, so the action sheet appears over this page.
                            await Navigation.PopModalAsync();

                            // For example, " (01)12-34 " is trimmed to "(01)12-34" and stripped to
                            // "011234"; a code made only of parentheses, hyphens and spaces
                            // becomes empty and triggers the alert.
                            string barcode = strip(result.Text.Trim());
                            if (!string.IsNullOrWhiteSpace(barcode))
                            {
                                Global.BarCode = barcode;
                                barcodeLabel.Text = barcode;
                                // The chooser opens only when both Type and LogbookName are blank,
                                // so a new barcode keeps a logbook that is already chosen.
                                if (string.IsNullOrWhiteSpace(Global.Type) && string.IsNullOrWhiteSpace(Global.LogbookName))
                                {
                                    ChooseLogBook();
                                }
                            }
                            else
                            {
                                await DisplayAlert("Fout bij scannen", "De barcode is niet herkend, scan deze opnieuw.", "Ok");
                            }
                        });
                    }
                };
                scanPage.Disappearing += (object sender2, EventArgs e2) => { this.scanPage = null; };
                await Navigation.PushModalAsync(scanPage);
            }
        }

        /// <summary>
        /// Task.Run only schedules the work back onto the main thread, where the repository lookup,
        /// the action sheet and the label update run; the try block covers that scheduling and not
        /// the work itself.
        /// </summary>
        private void ChooseLogBook()
        {
            Task.Run(() =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The logbooks offered depend on the current barcode, so the barcode must
                        // be set before this runs.
                        var LogBooks = BarcodeRepository.GetLogBooksForBarcode(Global.BarCode);

                        if (LogBooks.Count > 0)
                        {
                            var action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Kies een logboek", "annuleren", null,
                            LogBooks.Select(x => x.Name).ToArray());
                            // A null result skips the update and leaves any earlier choice in
                            // place.
                            if (action != null)
                            {
                                // Takes the logbook whose name is the chosen text, ignoring case and
                                // surrounding spaces.
                                var logbook = LogBooks.Find(x => x.Name.ToLower().Trim() == action.ToLower().Trim());
                                if (logbook != null)
                                {
                                    // Type receives the logbook code and LogbookName its name;
                                    // these are the two values send_Clicked requires.
                                    Global.Type = logbook.Code;
                                    Global.LogbookName = logbook.Name;
                                    bookLabel.Text = logbook.Name;
                                }
                                else
                                {
                                    await DisplayAlert("Logboek", "Selecteren van logboek is mislukt", "Ok");
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert("Geen logboeken", "Er zijn geen logboeken gevonden voor deze barcode", "Ok");
                        }
                    });


                    return;
                }
                catch (Exception) { }

                return;
            });
        }

        private void ShowMapForSingleBarcodeResult()
        {
            // The drawing image is fetched with the current TekeningId before Global may be
            // replaced, so callers set it first through SetBarcodeResultInGlobal.
            Models.ImageModel im = ImageRepository.GetWithApiId(Global.TekeningId);

            List<Global> points = GlobalRepository.GetControlePointsWithBarcode(Global.BarCode);
            if (points != null && points.Count > 0)
            {
                // With stored control points for this barcode, the one with the highest Api_Id is
                // reused; it takes the current section, type, logbook, barcode and drawing id but
                // keeps its own TekeningX and TekeningY, then is saved and becomes Global.
                Global g = points.OrderByDescending(x => x.Api_Id).FirstOrDefault();
                g.Section = Section.Inspection;
                g.InspectionType = InspectionType.WithBarcode;
                g.LogbookName = Global.LogbookName;
                g.Type = Global.Type;
                g.BarCode = Global.BarCode;
                g.TekeningId = Global.TekeningId;
                Global = g;

                GlobalRepository.InsertOrUpdateGlobal(Global);
            }
            else
            {
                // With no stored point, the current Global keeps the coordinates copied from the
                // barcode record and is only marked as an inspection with barcode.
                Global.Section = Section.Inspection;
                Global.InspectionType = InspectionType.WithBarcode;
            }
            mapPage = new MapPage()
            {
                Global = Global,
                ImageModel = im
            };
            // sendClicked stays set while the map is open and is reset when it closes.
            mapPage.Disappearing += (object sender2, EventArgs e2) => { mapPage = null; sendClicked = false; };
            Navigation.PushAsync(mapPage);
        }

        /// <summary>
        /// Values of zero or below are stored as 0, which the position check in send_Clicked treats
        /// as "no position".
        /// </summary>
        private void SetBarcodeResultInGlobal(Barcode barcode)
        {
            if (barcode.MapX > 0)
            {
                Global.TekeningX = barcode.MapX;
            }
            else
            {
                Global.TekeningX = 0;
            }

            if (barcode.MapY > 0)
            {
                Global.TekeningY = barcode.MapY;
            }
            else
            {
                Global.TekeningY = 0;
            }

            // TekeningId follows the same rule; ShowMapForSingleBarcodeResult uses it to fetch the
            // drawing image.
            if (barcode.MapId > 0)
            {
                Global.TekeningId = barcode.MapId;
            }
            else
            {
                Global.TekeningId = 0;
            }
        }

        private string strip(string v)
        {
            // Removes every parenthesis and hyphen, then trims; spaces inside the code are kept.
            return v.Replace("(", "").Replace(")", "").Replace("-", "").Trim();
        }

        private void barcodeLabel_Completed(object sender, EventArgs e)
        {
            // Whitespace-only input is ignored; a typed code is stored as entered, without the
            // stripping applied to scanned codes.
            if (!string.IsNullOrWhiteSpace(barcodeLabel.Text))
            {
                Console.WriteLine("Text: " + barcodeLabel.Text);
                this.Global.BarCode = barcodeLabel.Text;
                barcodeLabel.Text = barcodeLabel.Text;
                // As with scanning, the chooser opens only when no logbook has been set yet.
                if (string.IsNullOrWhiteSpace(Global.Type) && string.IsNullOrWhiteSpace(Global.LogbookName))
                {
                    ChooseLogBook();
                }

            }
        }
        #endregion
    }
}
