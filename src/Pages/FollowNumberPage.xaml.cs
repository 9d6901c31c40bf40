/*
 * Lets the user type a follow number, looks up the matching control point in the chosen project,
 * and opens it on its drawing in a MapPage. Next_Clicked checks the entry (non-empty, digits only,
 * fits an int), then fetches the point from GlobalRepository and its drawing from ImageRepository.
 * Each failed step shows a Dutch alert instead of navigating. The mapPage and backed fields stop
 * repeated taps from pushing or popping twice. The page's Global is stored back through
 * GlobalRepository whenever the page disappears.
 */
using System;
using System.Linq;
using JalmeRio.Api;
using JalmeRio.Models;
using JalmeRio.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FollowNumberPage : ContentPage
    {
        /// <summary>
        /// Holds the MapPage pushed from this page. It is non-null while that page is open, so
        /// repeated taps on Next do not push a second one.
        /// </summary>
        private MapPage mapPage;
        /// <summary>
        /// Set on the first Back tap and never cleared, so this page pops itself at most once.
        /// </summary>
        private bool backed;

        public FollowNumberPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be set before the page appears, because OnAppearing reads VolgNummer from it
        /// without a null check.
        /// </summary>
        public Global Global { get; set; }
        public ImageModel ImageModel { get; set; }

        protected override void OnDisappearing()
        {
            // Runs each time this page disappears, which includes when the MapPage is pushed on
            // top of it, not only when the user goes back.
            GlobalRepository.InsertOrUpdateGlobal(Global);
        }

        protected override void OnAppearing()
        {
            // A VolgNummer of 0 means there is no follow number yet, so the entry keeps whatever
            // text it already has.
            if (Global.VolgNummer != 0)
            {
                followNumber.Text = Global.VolgNummer.ToString();
            }
        }

        private async void Next_Clicked(object sender, EventArgs e)
        {
            if (mapPage != null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(followNumber.Text))
            {
                bool IsDigitsOnly =
                    followNumber.Text.ToCharArray().All(x =>
                        (char.IsDigit(x)));

                if (IsDigitsOnly)
                {
                    // A number too long for an int, or digits of another script, is no follow
                    // number and is not found.
                    Models.Global control = int.TryParse(followNumber.Text, out var number) ? GlobalRepository.GetControlePointWithFollowNumber(
                        number, ApiClient.ChosenProject) : null;

                    if (control != null)
                    {
                        // Replaces the page's Global with the stored control point, so
                        // OnDisappearing saves this point and not the object the caller passed in.
                        Global = control;
                        Global.BarCode = control.BarCode;
                        Global.Section = Section.Inspection;
                        Global.InspectionType = InspectionType.WithoutBarcodeAndExistingPoint;

                        // An ImageModel passed in by the caller, or from an earlier lookup, is kept
                        // only when it is this point's drawing. The lookup runs only for a positive
                        // TekeningId.
                        if ((ImageModel == null || ImageModel.Api_Id != Global.TekeningId) && Global.TekeningId > 0)
                        {
                            ImageModel = ImageRepository.GetWithApiId(Global.TekeningId);
                        }

                        if (ImageModel != null)
                        {
                            Global.ImageModel_Id = ImageModel.Id;

                            mapPage = new MapPage
                            {
                                Global = Global,
                                ImageModel = ImageModel,
                                FollowNumberFilled = true
                            };

                            // Clearing the field when the MapPage disappears lets Next push a new
                            // MapPage again.
                            mapPage.Disappearing += (sender2, e2) =>
                            {
                                mapPage = null;
                            };

                            // Pushes the page on the UI thread; the push itself is not awaited.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Navigation.PushAsync(mapPage);
                            });
                        }
                        else
                        {
                            await DisplayAlert("Volgnummer niet gevonden",
                                "Dit volgnummer is niet gevonden op een plattegrond.", "Ok");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Volgnummer niet gevonden",
                            "Dit volgnummer is niet gevonden op een plattegrond.", "Ok");
                    }
                }
                else
                {
                    await DisplayAlert("Geen nummer", "U kunt alleen cijfers invoeren als volgnummer", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Geen volgnummer", "Voer eerst een volgnummer in", "Ok");
            }
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            if (backed)
            {
                return;
            }

            backed = true;
            Navigation.PopAsync(true);
        }
    }
}
