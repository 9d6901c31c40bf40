/*
 * Shows the inspection sub-dashboard, whose two buttons each open a ChooseMapPage carrying a
 * Global set to Inspection with a new-point or existing-point type. A shared IsClicked flag stops
 * double navigation until the pushed page disappears, and a separate backed flag lets Back pop
 * only once.
 */
using System;
using JalmeRio.Api;
using JalmeRio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubDashboardForInspection : ContentPage
    {
        /// <summary>
        /// Shared by both report handlers, so a tap on either one is ignored until the opened map
        /// page disappears.
        /// </summary>
        bool IsClicked;
        /// <summary>
        /// Never reset, so this instance pops itself at most once.
        /// </summary>
        bool backed = false;

        public SubDashboardForInspection()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // These controls are only ever shown here, never hidden again.
            if(!ApiClient.UsernameWithStar) 
            {
                inspectingButton.IsVisible = true;
                inspectingBorder.IsVisible = true;
            }
        }
        private void NewReport_Clicked(object sender, EventArgs e)
        {
            if (IsClicked) return;
            IsClicked = true;

            var page = new ChooseMapPage
            {   
                Global = new Global{
                    Section = Section.Inspection,
                    InspectionType = InspectionType.WithoutBarcodeAndNewPoint
                }
            };

            // Disappearing fires whenever the map page leaves the screen, which lets both buttons
            // work again.
            page.Disappearing += (sender2, e2) =>
            {
                IsClicked = false;
            };

            Navigation.PushAsync(page);

        }
         private void ExistingReport_Clicked(object sender, EventArgs e)
        {
            if (IsClicked) return;
            IsClicked = true;

            var page = new ChooseMapPage
            {
                Global = new Global{
                    Section = Section.Inspection,
                    InspectionType = InspectionType.WithoutBarcodeAndExistingPoint
                }
            };

            page.Disappearing += (sender2, e2) =>
            {
                IsClicked = false;
            };

            Navigation.PushAsync(page);

        }
         private void Back_Clicked(object sender, EventArgs e)
        {
            if (backed) return;
            backed = true;
            ApiClient.LastAddedGlobal = null;
            Navigation.PopAsync(true);
        }
    }
}
