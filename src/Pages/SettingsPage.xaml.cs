/*
 * Settings screen whose buttons each push one child page onto the navigation stack, or pop back to
 * the previous page. Each push handler keeps its page in a field, returns early while that field
 * is set, and clears the field when the page's Disappearing event fires, so repeated taps open at
 * most one copy. The back handler guards itself the same way with a bool. The synchronise and back
 * handlers also set static ApiClient values before navigating.
 */
using System;
using JalmeRio.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private SendListOverviewPage readyListPage;
        private SendListOverviewPage notReadyListPage;
        private ProjectPage projectPage;
        private SyncPage syncPage;
        /// <summary>
        /// Set on the first back tap and never reset here, so any later tap does nothing.
        /// </summary>
        private bool backed;

        public SettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The field is assigned before the await, so a second tap during the push animation
        /// returns at the null check.
        /// </summary>
        private async void ReadyList_Clicked(object sender, EventArgs e)
        {
            if(readyListPage != null)
                return;

            readyListPage = new SendListOverviewPage
            {
                ShowReadyItems = true
            };
            readyListPage.Disappearing += (sender2, e2) =>
            {
                readyListPage = null;
            };

            await Navigation.PushAsync(readyListPage);
        }

        private async void NotReadyList_Clicked(object sender, EventArgs e)
        {
            if (notReadyListPage != null)
                return;

            notReadyListPage = new SendListOverviewPage
            {
                ShowReadyItems = false // Not ready...
            };
            notReadyListPage.Disappearing += (sender2, e2) =>
            {
                notReadyListPage = null;
            };

            await Navigation.PushAsync(notReadyListPage);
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

            // The push is queued onto the UI thread, and the handler returns before it runs.
            Device.BeginInvokeOnMainThread(async () =>
            {

                await Navigation.PushAsync(projectPage);
            });
        }

        private async void Synchronise_Clicked(object sender, EventArgs e)
        {
            if (syncPage != null)
                return;

            // These flags are set before SyncPage is constructed, so the new page sees the updated
            // values from its start.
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
