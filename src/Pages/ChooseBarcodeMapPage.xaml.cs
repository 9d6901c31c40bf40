/*
 * Shows the scanned barcode and lets the user pick one of the maps linked to its results, then
 * opens the chosen map on a new page. When the page appears, it keeps only results with a positive
 * map id that is found in the image repository. It fills Images, shownResults and the picker items
 * in the same order, so one picker index points into all three. Viewing a map writes the map's ids
 * and any positive coordinates into the shared Global before pushing MapPage. MapResults and
 * Global must be set before the page appears.
 */
using System;
using System.Collections.Generic;
using JalmeRio.Models;
using JalmeRio.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseBarcodeMapPage : ContentPage
    {
        public Global Global { get; set; }
        MapPage mapPage;

        public List<ImageModel> Images { get; set; }
        public List<Barcode> MapResults { get; set; }

        /// <summary>
        /// Results that got a picker entry, kept index-aligned with Images.
        /// </summary>
        List<Barcode> shownResults;

        public ChooseBarcodeMapPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            barcodeLabel.Text = Global.BarCode;
            Images = new List<ImageModel>();
            shownResults = new List<Barcode>();
            imagePicker.Items.Clear();
            foreach (var result in MapResults)
            {
                // Results with a map id of 0 or less have no map and are skipped.
                if (result.MapId > 0)
                {
                    ImageModel imageModel = ImageRepository.GetWithApiId(result.MapId);
                    if (imageModel != null)
                    {
                        Images.Add(imageModel);
                        shownResults.Add(result);
                        imagePicker.Items.Add(imageModel.Name);
                    }
                }
            }
            // Preselects the first map so View_Map has an index to use.
            imagePicker.SelectedIndex = 0;
        }

        /// <summary>
        /// Blocks repeated taps on View_Map; it is cleared when MapPage disappears or after an
        /// alert is dismissed.
        /// </summary>
        bool viewed = false;

        private async void View_Map(object sender, EventArgs e)
        {
            if (viewed)
            {
                return;
            }
            viewed = true;
            // An index outside the list, such as -1 when nothing is selected, gives null and leads
            // to the error alert.
            ImageModel selectedImage = imagePicker.SelectedIndex >= 0 && imagePicker.SelectedIndex < Images.Count ? Images[imagePicker.SelectedIndex] : null;
            if (selectedImage != null && selectedImage.Api_Id > 0)
            {
                if (!string.IsNullOrWhiteSpace(selectedImage?.Path))
                {
                    Global.TekeningId = selectedImage.Api_Id;
                    Global.ImageModel_Id = selectedImage.Id;
                    // Uses the same index as Images because both lists were filled together.
                    Barcode result = shownResults[imagePicker.SelectedIndex];
                    // A coordinate of 0 or less leaves the earlier Global value unchanged.
                    if (result.MapX > 0)
                        Global.TekeningX = result.MapX;
                    if (result.MapY > 0)
                        Global.TekeningY = result.MapY;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        mapPage = new MapPage() { Global = Global, ImageModel = selectedImage };
                        // Clearing the flag here lets the user open a map again after returning
                        // from MapPage.
                        mapPage.Disappearing += (object sender2, EventArgs e2) =>
                        {
                            mapPage = null;
                            viewed = false;
                        };
                        await Navigation.PushAsync(mapPage);
                    });
                }
                else
                {
                    await DisplayAlert("Niet gevonden", "De gekozen plattegrond is niet gevonden in de database", "Ok");
                    viewed = false;
                }
            }
            else
            {
                await DisplayAlert("Fout opgetreden", "De gekozen plattegrond kon niet worden gebruikt.", "Ok");
                viewed = false;
            }
        }

        /// <summary>
        /// backed is never reset, so only the first back tap pops the page.
        /// </summary>
        bool backed = false;
        private void back_Clicked(object sender, EventArgs e)
        {
            if (backed)
            {
                return;
            }
            backed = true;
            Navigation.PopAsync();
        }
    }
}
