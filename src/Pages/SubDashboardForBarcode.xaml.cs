/*
 * Offers two barcode scan routes, each pushing a ScanPage whose Global selects either a barcode
 * report or a barcode inspection. Back clears ApiClient.LastAddedGlobal, then pops the page. A
 * shared flag blocks further scan pushes until the pushed page disappears.
 */
using System;
using JalmeRio.Models;
using JalmeRio.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubDashboardForBarcode : ContentPage
    {
        /// <summary>
        /// Shared by both scan buttons so a quick double tap pushes only one ScanPage; only the
        /// pushed page's Disappearing handler resets it.
        /// </summary>
        bool IsClicked;
        /// <summary>
        /// Never reset, so Back pops this page at most once.
        /// </summary>
        bool backed;
        public SubDashboardForBarcode()
        {
            InitializeComponent();
        }

        void WithoutMap_Clicked(object sender, EventArgs e)
        {
            if (IsClicked)
            {
                return;
            }
            IsClicked = true;
            var scanPage = new ScanPage
            {
                Global = new Global { Section = Section.ReportWithBarCode }
            };
            scanPage.Disappearing += (sender2, e2) =>
            {
                IsClicked = false;
            };
            Navigation.PushAsync(scanPage);
        }

        void OnMap_Clicked(object sender, EventArgs e)
        {
            if (IsClicked)
            {
                return;
            }
            IsClicked = true;
            var scanPage = new ScanPage
            {
                Global = new Global { Section = Section.Inspection, InspectionType = InspectionType.WithBarcode }
            };
            scanPage.Disappearing += (sender2, e2) =>
            {
                IsClicked = false;
            };
            Navigation.PushAsync(scanPage);
        }

        void Back_Clicked(object sender, EventArgs e)
        {
            if (backed)
            {
                return;
            }
            backed = true;
            ApiClient.LastAddedGlobal = null;
            Navigation.PopAsync(true);
        }
    }
}
