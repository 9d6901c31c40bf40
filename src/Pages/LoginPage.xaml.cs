/*
 * Drives the login screen: on appearing it refills the fields from stored values, and the login
 * tap checks both fields, then the server connection, then signs in through the session service
 * and pushes a sync page on success. The syncPage field keeps attempts from overlapping: it is set
 * when an attempt starts and cleared on failure or when the sync page disappears.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalmeRio.Api;
using JalmeRio.Services;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Non-null while a login runs or its sync page is shown; login returns early in that
        /// state.
        /// </summary>
        private SyncPage syncPage;

        public LoginPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Fields are filled only when both values are stored; the password is kept in the
            // device's secure storage.
            var storedPassword = await SecureStorage.GetAsync("Password");
            if (Application.Current.Properties.ContainsKey("Username") && storedPassword != null)
            {
                Username.Text = Application.Current.Properties["Username"].ToString();
                Password.Text = storedPassword;
            }
        }

        public async void OnLogin(object o, EventArgs e)
        {
            var username = Username.Text;
            var password = Password.Text;

            // Whitespace-only input counts as empty, so "  " shows the alert instead of attempting
            // a login.
            if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                // Not awaited: login is async void, so this handler returns before sign-in
                // finishes.
                login(username, password);
            }
            else
            {
                await DisplayAlert("Inloggegevens niet ingevuld", "Voer uw inloggegevens in.", "Ok");
            }
        }

        private async void login(string username, string password)
        {
            if (syncPage != null) return;

            // The page is made before the awaits below, so a second tap meanwhile is ignored; the
            // failure paths clear it again.
            syncPage = new SyncPage();
            // Clearing the field when the sync page leaves the screen lets a later tap start a new
            // login.
            syncPage.Disappearing += (sender2, e2) =>
            {
                syncPage = null;
            };

            var isAvailable = await ApiClient.IsConnectionAvailable();

            if (isAvailable)
            {
                var BrireRoSession = await SessionService.Login(username, password);

                // A null session means the credentials were rejected.
                if (BrireRoSession == null)
                {
                    syncPage = null;
                    await DisplayAlert("Inloggen", "Uw gebruikers gegevens zijn niet correct", "Ok");
                    return;
                }

                await Navigation.PushAsync(syncPage);
            }
            else
            {
                syncPage = null;
                await DisplayAlert("Internet", "Er is geen verbinding naar de server mogelijk, controleer uw internet verbinding.", "Ok");
            }
        }

        void failureButton_Pressed(System.Object sender, System.EventArgs e)
        {
            // Hands the help address to the platform to open.
            Device.OpenUri(new Uri("https://www.inspection-support.example"));
        }
    }
}
