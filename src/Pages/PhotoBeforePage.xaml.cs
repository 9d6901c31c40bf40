/*
 * Lets the user supply the before photo of an inspection from the camera, from the gallery, or by
 * reusing the photo of the previous inspection. The photo is recorded on the shared Global as a
 * path in VoorPath and, for a reused stored photo, its id in VoorId, where 0 marks a newly taken
 * or picked file. OnAppearing loads or refreshes that Global and the UI from it, and
 * OnDisappearing writes it back to the repository, so edits survive each push of a following page
 * and each return. The send button checks for a photo and then pushes one of three follow-up pages
 * with the Global. Three page fields block a second push until that page disappears.
 */
using System;
using JalmeRio.Api;
using JalmeRio.Interfaces;
using JalmeRio.Models;
using JalmeRio.Repositories;
using JalmeRio.Services;
using JalmeRio.Views.Misc;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Essentials;
using PCLStorage;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoBeforePage : ContentPage
    {
        /// <summary>
        /// Set on the first back tap and never cleared in this page, so repeated taps while
        /// PopAsync runs cannot pop a second page off the stack.
        /// </summary>
        private bool backed = false;
        /// <summary>
        /// Each of these three holds the follow-up page pushed by send_Clicked while it is shown;
        /// any non-null one blocks another send, and all three are cleared together when that page
        /// disappears.
        /// </summary>
        private ShowEditedMapPage showEditedMapPage;
        private ChooseStatusPage chooseStatusPage;
        private ExtraInfoPage extraInfoPage;

        /// <summary>
        /// Only set in OnAppearing from a positive VoorId, so zero here means no earlier photo is
        /// known and getLastPhoto shows its not-found alert.
        /// </summary>
        public int VoorIdPlaceholder { get; set; }

        public Global Global { get; set; }

		/// <summary>
		/// Runs every time the page leaves view, including when send pushes a follow-up page, so
		/// later loads see the current photo path and id.
		/// </summary>
		protected override void OnDisappearing()
		{
			GlobalRepository.InsertOrUpdateGlobal(Global);
        }

		protected override void OnAppearing()
		{
			//Fetch last information if it's a report started from a logbook, otherwise only the barcode is known
			if (Global.Section == Section.ReportWithBarCode)
			{
                // For a barcode report the stored control points with this barcode are loaded;
                // when the list is null or empty the incoming Global is kept unchanged.
                List<Global> controlPointsWithBarcodeList = GlobalRepository.GetControlePointsWithBarcode(Global.BarCode);
                if (controlPointsWithBarcodeList != null && controlPointsWithBarcodeList.Count > 0)
                {
                    // The record with the highest Api_Id is taken as the latest, e.g. Api_Ids 3, 7
                    // and 5 give the record with 7; it takes Type, LogbookName and the section
                    // from the incoming Global and then replaces it, so all later steps work on
                    // that record.
                    Global globalWithBarcodeLastId = controlPointsWithBarcodeList.OrderByDescending(x => x.Api_Id).FirstOrDefault();
                    globalWithBarcodeLastId.Type = Global.Type;
                    globalWithBarcodeLastId.LogbookName = Global.LogbookName;
                    globalWithBarcodeLastId.Section = Section.ReportWithBarCode;

                    Global = globalWithBarcodeLastId;
                }
            }

            Global.IsEdited = true;
            // The id is copied before showCamera or showMediaPicker set VoorId to 0, so the
            // previous-inspection option still finds the earlier photo after a new one was taken,
            // also when the page appears again.
            if (Global.VoorId > 0)
                VoorIdPlaceholder = Global.VoorId;

			//Check if there is an existing photoPath, this can be retrieved from the global
			if (!string.IsNullOrWhiteSpace(Global.VoorPath))
                photoImage.Source = Global.VoorPath;
            // A barcode of "0" counts as no barcode, like an empty one, and both barcode labels
            // are then hidden.
            if (!String.IsNullOrWhiteSpace(Global.BarCode) && Global.BarCode != "0")
            {
                barcodeLabel.Text = Global.BarCode;
            }
            else
            {
                scannedBarcodeLabel.IsVisible = false;
                barcodeLabel.IsVisible = false;
            }
        }

		public PhotoBeforePage()
        {   
            InitializeComponent();
        }

        private async void back_Clicked(object sender, EventArgs e)
        {
            // The flag is set before the await, so a second tap arriving while PopAsync runs
            // returns here.
            if (backed)
                return;
            backed = true;
            await Navigation.PopAsync();
        }

        private async void takePhoto_Clicked(object sender, EventArgs e)
        {
            // The action sheet returns the text of the tapped button, so each case must match a
            // button text exactly; cancel or dismissal matches no case and nothing happens. The
            // chosen method is async void and is started without being awaited.
            switch (await Application.Current.MainPage.DisplayActionSheet("Foto", "Annuleren", null, "Maak een nieuwe foto", "Kies een bestaande foto", "Kies foto voorgaande inspectie"))
            {
                case "Maak een nieuwe foto":
                    showCamera();
                    break;
                case "Kies een bestaande foto":
                    showMediaPicker();
                    break;
                case "Kies foto voorgaande inspectie":
                    getLastPhoto();
                    break;
            }
        }

        /// <summary>
        /// Branch order matters: a missing photo stops everything, then an edited drawing for a
        /// point without barcode wins, then the starred-username path, and only otherwise the
        /// status choice page.
        /// </summary>
        private void send_Clicked(object sender, EventArgs e)
        {
            // Not allow double calls
            if (showEditedMapPage != null || chooseStatusPage != null || extraInfoPage != null)
                return;

            //Check if a photo is made
            if (string.IsNullOrWhiteSpace(Global.VoorPath))
            {
                // The alert is not awaited; the handler returns at once and no page is pushed.
                DisplayAlert("Foto", "Maak eerst een foto!", "Ok");
                return;
            }
            else if (Global.InspectionType == InspectionType.WithoutBarcodeAndExistingPoint && Global.EditedTekeningId > 0)
            {
                //When there is no barcode of an existing point, the user can draw the location on an image of a drawing
                //Check if the point has an existing edited drawing
                Device.BeginInvokeOnMainThread(async () =>
                {
                    showEditedMapPage = new ShowEditedMapPage
                    {
                        Global = Global
                    };

                    // Clearing all three fields when the pushed page disappears enables send again
                    // once the user is back; each branch attaches the same handler.
                    showEditedMapPage.Disappearing +=
                        (sender2, e2) =>
                        {
                            showEditedMapPage = null;
                            chooseStatusPage = null;
                            extraInfoPage = null;
                        };

                    await Navigation.PushAsync(showEditedMapPage);
                });
                return;
            }

            // For a starred username no status is asked: the inspection is preset as needing
            // repair not yet started, with Maatregel 0 and Afwijking 1, and ExtraInfoPage follows
            // directly.
            if (ApiClient.UsernameWithStar)
            {
                // We assume everything is wrong
                Global.InspectionStatus = InspectionStatus.ReparationNeededAndNotStarted;
                Global.Maatregel = 0;
                Global.Afwijking = 1;
#pragma warning disable 4014
                Device.BeginInvokeOnMainThread(async () =>

                {
                    extraInfoPage = new ExtraInfoPage
                    {
                        Global = Global
                    };

                    extraInfoPage.Disappearing +=
                        (sender2, e2) =>
                        {
                            showEditedMapPage = null;
                            chooseStatusPage = null;
                            extraInfoPage = null;
                        };

                    await Navigation.PushAsync(extraInfoPage);
                });
#pragma warning restore 4014
                return;
            }

#pragma warning disable 4014
            // Default path: ChooseStatusPage decides the inspection status, with the same
            // double-push guard as the other branches.
            Device.BeginInvokeOnMainThread(async () =>

            {
                chooseStatusPage = new ChooseStatusPage
                {
                    Global = Global
                };

                chooseStatusPage.Disappearing +=
                    (sender2, e2) =>
                    {
                        showEditedMapPage = null;
                        chooseStatusPage = null;
                        extraInfoPage = null;
                    };

                await Navigation.PushAsync(chooseStatusPage);
            });
#pragma warning restore 4014
        }


        /// <summary>
        /// Takes a new photo, copies it into the local Cache folder under a generated name, rotates
        /// the copy and shows it.
        /// </summary>
        private async void showCamera()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Geen camera", "Er is geen camera gevonden", "Ok");
                return;
            }

            // The name is TekeningId, "_before_" and a local timestamp down to the second, e.g.
            // TekeningId 42 gives 42_before_ followed by fourteen digits and .jpg.
            string imageFileName = Global.TekeningId + "_before_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
            IFolder cacheFolder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync("Cache");
            string newImagePath = cacheFolder.Path + "/" + imageFileName;

            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
            {
                Directory = "brirero",
                Name = imageFileName,
                AllowCropping = false,
                SaveMetaData = false
            });

            // A null file means no photo came back, for example after cancelling; the shown photo
            // and Global stay as they were.
            if (file == null)
                return;

            //Copy to cache and rotate
            DependencyService.Get<IFileHelper>().Copy(file.Path, newImagePath);
            // The media file is disposed only after the copy, and rotation changes the cache copy
            // at newImagePath, which is the path then shown and stored.
            file.Dispose();
            DependencyService.Get<IImageRotationService>().Rotate(newImagePath);

            // Button text and send style signal that a photo is present; VoorId is reset to 0 so
            // this path counts as a new photo, while VoorIdPlaceholder still holds the old id.
            photoButton.Text = "Maak foto opnieuw";
            photoImage.Source = newImagePath;
            sendButton.SetDynamicResource(StyleProperty, "successButton2");

            //Save globals
            Global.VoorId = 0;
            Global.VoorPath = newImagePath;
        }

        /// <summary>
        /// Same flow as showCamera, but the image comes from the gallery; everything after the pick
        /// (copy, rotate, UI, Global) matches showCamera, so the two are best changed together.
        /// </summary>
        private async void showMediaPicker()
        {
            await CrossMedia.Current.Initialize();

            // Picking an existing photo needs no camera, only a gallery.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Geen camera", "Er is geen camera gevonden", "Ok");
                return;
            }

            // The cache name uses the same pattern as a camera photo, so a picked file gets a
            // fresh name rather than its gallery name.
            string imageFileName = Global.TekeningId + "_before_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
            IFolder cacheFolder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync("Cache");
            string newImagePath = cacheFolder.Path + "/" + imageFileName;

            MediaFile file = await CrossMedia.Current.PickPhotoAsync();

            if (file == null)
                return;

            //Copy to cache and rotate
            DependencyService.Get<IFileHelper>().Copy(file.Path, newImagePath);
            file.Dispose();
            DependencyService.Get<IImageRotationService>().Rotate(newImagePath);

            photoButton.Text = "Maak foto opnieuw";
            photoImage.Source = newImagePath;
            sendButton.SetDynamicResource(StyleProperty, "successButton2");

            //Save globals
            Global.VoorId = 0;
            Global.VoorPath = newImagePath;
        }

        /// <summary>
        /// Reuses the photo of the previous inspection by id: first from local storage, then, if
        /// online, by downloading it; either way VoorPath and VoorId are both set, so the photo no
        /// longer counts as new.
        /// </summary>
        private async void getLastPhoto()
        {
            if (VoorIdPlaceholder > 0)
            {
                // The returned string is used as-is for both display and VoorPath; an empty result
                // falls through to the download.
                string image = ImageService.GetPhotoById(VoorIdPlaceholder);
                if (!string.IsNullOrWhiteSpace(image))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        photoImage.Source = image;
                    });
                    Global.VoorPath = image;
                    // The id goes back too, so the send reads this stored photo by its id.
                    Global.VoorId = VoorIdPlaceholder;
                }
                else
                {
                    // With no local copy the photo must be fetched; offline the user is told to
                    // take a photo or synchronise the project photos.
                    if (await ApiClient.IsConnectionAvailable())
                    {
                        // The temporary name uses the photo id, not TekeningId, e.g. id 15 gives
                        // 15_before_ plus the timestamp and .jpg.
                        string tmpFileName = VoorIdPlaceholder + "_before_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
                        string tmpPath = await ImageService.SaveAndGetPhotoById(VoorIdPlaceholder, tmpFileName);
                        if (!string.IsNullOrWhiteSpace(tmpPath))
                        {
                            // The returned path is relative to the projectimages folder under the
                            // app data directory, so it is prefixed before being shown and stored;
                            // an empty result leaves everything unchanged and shows no alert.
                            string absolutePath = Xamarin.Essentials.FileSystem.AppDataDirectory + "/projectimages/" + tmpPath;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                photoImage.Source = absolutePath;
                            });
                            Global.VoorPath = absolutePath;
                            Global.VoorId = VoorIdPlaceholder;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Geen foto gevonden", "Er kon geen foto voor gevonden worden uit een eerdere inspectie. Gelieve zelf de foto maken of de foto's uit dit project synchroniseren.", "Ok");
                    }
                }
            }
            else
            {
                // Reached when no positive VoorId was seen on any appearance, so there is no
                // earlier photo to look up.
                await DisplayAlert("Geen foto gevonden", "Er kon geen foto voor gevonden worden uit een eerdere inspectie. Gelieve zelf de foto maken of de foto's uit dit project synchroniseren.", "Ok");
            }
        }
    }
}
