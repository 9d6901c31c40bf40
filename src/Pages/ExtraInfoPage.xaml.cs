/*
 * Lets the user edit two free-text fields of a Global record and then submit or queue it. The
 * fields load when the page appears and are merged back and saved whenever it disappears. The send
 * handler merges the fields first. Online, it picks a service by section and inspection type and
 * marks the record sent or not ready. Offline, it marks the record ready or not ready by
 * validation. Every outcome shows an alert and pops to the root page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalmeRio.Repositories;
using JalmeRio.Models;
using JalmeRio.Api;
using JalmeRio.Services;
using JalmeRio.Helpers;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtraInfoPage : ContentPage
    {
        /// <summary>
        /// Set on the first send tap and never reset, so each page instance sends at most once.
        /// </summary>
        private bool clicked;
        /// <summary>
        /// Same one-shot guard for the back button, so repeated taps cannot pop more than one page.
        /// </summary>
        private bool backed;

        public Global Global { get; set; }

        public ExtraInfoPage()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            // Runs on every navigation away, including the pop to root after sending, so the typed
            // text is persisted either way.
            Global = GlobalHelper.ExtraInfoModelChecker(Global, opmerking.Text, onderdeel.Text);
            GlobalRepository.InsertOrUpdateGlobal(Global);
        }

        protected override void OnAppearing()
        {
            // Global must be assigned before the page is shown, or this dereference throws.
            opmerking.Text = Global.Opmerking;
            onderdeel.Text = Global.Onderdeel;
        }

        private async void send_Clicked(object sender, EventArgs e)
        {
            if (clicked) return;

            clicked = true;

            sentLabel.IsVisible = true;

            Global = GlobalHelper.ExtraInfoModelChecker(Global, opmerking.Text, onderdeel.Text);

            var result = false;
            if (await ApiClient.IsConnectionAvailable())
            {
                // This section always goes through SendAddNew, whatever the inspection type.
                if (Global.Section == Section.ReportWithBarCode)
                {
                    result = await AddService.SendAddNew(Global);
                }
                else
                {
                    // An inspection type not listed here leaves result false, which leads to the
                    // not-ready branch.
                    switch (Global.InspectionType)
                    {
                        case InspectionType.WithBarcode:
                        case InspectionType.WithBarcodeAndNewPoint:
                        case InspectionType.WithoutBarcodeAndNewPoint:
                            result = await AddService.SendAddNew(Global);
                            break;
                        case InspectionType.WithoutBarcodeAndExistingPoint:
                            result = await ReparationService.UpdateExistingReparation(Global);                            
                            break;
                    }
                }

                if (result)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        GlobalRepository.SetSent(Global);

                        await DisplayAlert("Verstuurd", "De melding is opgestuurd, bedankt voor het melden.", "Ok");

                        // Every branch sets this before popping to the root page.
                        ApiClient.LastAddedGlobal = Global;

                        await Navigation.PopToRootAsync(true);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        GlobalRepository.SetNotReadyToSend(Global);

                        await DisplayAlert("Niet verstuurd", "De melding is niet compleet. Vul de melding aan door te selecteren uit de verzendlijst", "Ok");

                        ApiClient.LastAddedGlobal = Global;

                        await Navigation.PopToRootAsync(true);
                    });
                }
            }
            else
            {
                // Offline, validation alone decides whether the record is queued as ready to send.
                if (GlobalHelper.ValidateGlobal(Global))
                {
                    GlobalRepository.SetReadyToSend(Global);
                }
                else
                {
                    GlobalRepository.SetNotReadyToSend(Global);
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Niet verstuurd", "Er is geen netwerkverbinding. Probeer het later nog eens door te selecteren uit de verzendlijst", "Ok");

                    ApiClient.LastAddedGlobal = Global;

                    await Navigation.PopToRootAsync(true);
                });
            }
        }

        private void back_Clicked(object sender, EventArgs e)
        {
            if (backed) return;

            backed = true;

            Navigation.PopAsync();
        }
    }
}
