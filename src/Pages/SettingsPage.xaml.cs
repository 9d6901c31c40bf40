using System;
using JalmeRio.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Each field is non-null only while its page is pushed. The handlers return early when it
        /// is non-null, so a repeated tap opens no second copy.
        /// </summary>
        private SendListOverviewPage sendListOverviewPage;
        private SendListOverviewPage sendListOverviewPage2;
        private ProjectPage projectPage;
        private SyncPage syncPage;
        /// <summary>
        /// Set once and never cleared, so Back pops at most one page per instance, even if tapped
        /// again while PopAsync is still running.
        /// </summary>
        private bool backed;

        public SettingsPage()
        {
            InitializeComponent();
        }

        private async void ReadyList_Clicked(object sender, EventArgs e)
        {
            if(sendListOverviewPage != null)
                return;

            sendListOverviewPage = new SendListOverviewPage
            {
                ShowReadyItems = true
            };
            // Clearing the field on Disappearing lets the button open the list again later.
            sendListOverviewPage.Disappearing += (sender2, e2) =>
            {
                sendListOverviewPage = null;
            };

            await Navigation.PushAsync(sendListOverviewPage);
        }

        private async void NotReadyList_Clicked(object sender, EventArgs e)
        {
            if (sendListOverviewPage2 != null)
                return;

            sendListOverviewPage2 = new SendListOverviewPage
            {
                ShowReadyItems = false // Not ready...
            };
            sendListOverviewPage2.Disappearing += (sender2, e2) =>
            {
                sendListOverviewPage2 = null;
            };

            await Navigation.PushAsync(sendListOverviewPage2);
        }

        private void Project_Clicked(object sender, EventArgs e)
        {
            if (projectPage != null)
                return;

            // Made before the push is queued, so a second tap meanwhile returns above.
            projectPage = new ProjectPage();
            projectPage.Disappearing += (sender2, e2) => {
                projectPage = null;
            };

            Device.BeginInvokeOnMainThread(async () =>
            {

                await Navigation.PushAsync(projectPage);
            });
        }

        private async void Synchronise_Clicked(object sender, EventArgs e)
        {
            if (syncPage != null)
                return;

            // Both flags are set before SyncPage is constructed, so its constructor already sees
            // these values.
            ApiClient.SyncedSpecial = true;
            ApiClient.Synced = false;
            syncPage = new SyncPage();
            syncPage.Disappearing += (sender2, e2) =>
            {
                syncPage = null;
            };

            await Navigation.PushAsync(syncPage);
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            if (backed)
                return;

            backed = true;
            ApiClient.LastAddedGlobal = null;
            await Navigation.PopAsync();
        }
    }
}
