/*
 * Lets the user take or pick an "after" photo, shows it, and stores its path in the shared Global
 * model before moving on to ExtraInfoPage. OnAppearing fills the page from Global once. The camera
 * and gallery handlers both copy the chosen image into the local Cache folder, rotate it there and
 * record that path in Global.NaPath. send_Clicked and OnDisappearing both save Global through
 * GlobalRepository, so the photo path is kept whether the user goes forward or back.
 */
using System;

using Xamarin.Forms;
using JalmeRio.Controls;
using JalmeRio.Repositories;
using PCLStorage;

using Plugin.Media.Abstractions;
using Plugin.Media;
using JalmeRio.Interfaces;
using FileStorage = PCLStorage.FileSystem;
using Thread = System.Threading.Thread;
using System.Threading;

namespace JalmeRio.Pages
{
    public partial class PhotoAfterPage : ContentPage
    {
        /// <summary>
        /// OnAppearing runs again when ExtraInfoPage is popped, so this flag limits the setup to
        /// the first appearance. Without it, AfterId would be zeroed again and the labels
        /// rewritten.
        /// </summary>
        private bool isAppeared = false;
        /// <summary>
        /// Set on the first back tap and never cleared, so quick repeated taps cannot pop the page
        /// more than once.
        /// </summary>
        private bool backed = false;

        private ExtraInfoPage extraInfoPage;

        public PhotoAfterPage()
        {
            BindingContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before the page appears, because OnAppearing and the handlers read it
        /// without a null check.
        /// </summary>
        public Models.Global Global { get; set; }
       
        protected override void OnDisappearing()
        {
            // Runs on every disappearance, including the push to ExtraInfoPage, so the latest
            // NaPath is saved either way.
            GlobalRepository.InsertOrUpdateGlobal(Global);
        }

        protected override void OnAppearing()
        {
            if (!isAppeared)
            {
                isAppeared = true;

                Global.AfterId = 0;


                // A barcode of "0" is treated like a missing one, and both barcode labels are
                // hidden.
                if (!string.IsNullOrWhiteSpace(Global.BarCode) && Global.BarCode != "0")
                {
                    barcodeLabel.Text = Global.BarCode;
                }
                else
                {
                    barcodeScanLabel.IsVisible = false;
                    barcodeLabel.IsVisible = false;
                }

                // A photo that was already taken earlier is shown again when the page opens.
                if (!string.IsNullOrWhiteSpace(Global.NaPath))
                {
                    photoImage.Source = Global.NaPath;
                }
            }
        }

        async void takePhoto_Clicked(System.Object sender, System.EventArgs e)
        {
            string action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Foto", "Annuleren", null, "Maak een nieuwe foto", "Kies een bestaande foto");
            // Cancel gives "Annuleren" or null, which matches no case, so nothing happens. The
            // case strings must match the button texts above exactly.
            switch (action)
            {
                case "Maak een nieuwe foto":
                    showCamera();
                    break;
                case "Kies een bestaande foto":
                    showMediaPicker();
                    break;
            }
        }
        async void back_Clicked(object sender, EventArgs e)
        {
            if (backed)
            {
                return;
            }

            backed = true;

            await Navigation.PopAsync();
        }

        void send_Clicked(object sender, EventArgs e)
        {
            if (extraInfoPage != null)
            {
                return;
            }

            // Sending is blocked until a camera or gallery handler has set NaPath.
            if (string.IsNullOrWhiteSpace(Global.NaPath))
            {
                DisplayAlert("Foto", "Maak eerst een foto", "Ok");
                return;
            }
            GlobalRepository.InsertOrUpdateGlobal(Global);

            // Only one ExtraInfoPage may exist at a time; it is made before the push is queued,
            // so repeated taps return early, and clearing the field when it disappears lets the
            // next "Volgende" tap push a fresh page.
            extraInfoPage = new ExtraInfoPage { Global = this.Global };

            // This creates loads of issues if not handled: possibility multiple instances.
            extraInfoPage.Disappearing += (sender2, e2) =>
            {
                extraInfoPage = null;
            };

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(extraInfoPage);
            });
        }

        async void showCamera()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Geen camera", "Er is geen camera gevonden", "Ok");
                return;
            }

            // The timestamp is to the second, so two photos taken within the same second get the
            // same path.
            string imageFileName = $"after_{DateTime.Now:yyyyMMddHHmmss}.jpg";

            PCLStorage.IFolder folder = await FileStorage.Current.LocalStorage.GetFolderAsync("Cache");
            string newImagePath = folder.Path + "/" + imageFileName;

            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "brirero",
                Name = imageFileName,
                AllowCropping = false,
                SaveMetaData = false
            });

            // A cancelled capture returns null, which leaves the previous photo and NaPath as they
            // were.
            if (file == null)
                return;

            // The copy is placed in app storage and the MediaFile is disposed only after the copy.
            // Rotate then works on the copy in place.
            DependencyService.Get<IFileHelper>().Copy(file.Path, newImagePath);
            file.Dispose();
            DependencyService.Get<IImageRotationService>().Rotate(newImagePath, false);

            photoButton.Text = "Maak foto opnieuw";

            photoImage.Source = newImagePath;
            
            sendButton.SetDynamicResource(StyleProperty, "successButton2");
            // Set last, after the preview and button style show the new image.
            Global.NaPath = newImagePath;
        }

        

        async void showMediaPicker()
        {
            await CrossMedia.Current.Initialize();

            // Picking an existing photo needs no camera, only a gallery.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Geen camera", "Er is geen camera gevonden", "Ok");
                return;
            }

            string imageFileName = $"after_{DateTime.Now:yyyyMMddHHmmss}.jpg";

            PCLStorage.IFolder folder = await FileStorage.Current.LocalStorage.GetFolderAsync("Cache");
            string newImagePath = folder.Path + "/" + imageFileName;

            // A cancelled pick returns null, and the earlier photo stays in use.
            MediaFile file = await CrossMedia.Current.PickPhotoAsync();

            if (file == null)
                return;

            DependencyService.Get<IFileHelper>().Copy(file.Path, newImagePath);
            file.Dispose();
            // Rotates the copy in place with the same flag as the camera path, so both sources are
            // handled alike.
            DependencyService.Get<IImageRotationService>().Rotate(newImagePath, false);

            photoButton.Text = "Maak foto opnieuw";

            photoImage.Source = newImagePath;
            
            sendButton.SetDynamicResource(StyleProperty, "successButton2");
            Global.NaPath = newImagePath;
        }
    }
}
