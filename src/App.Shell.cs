/*
 * Starts the Xamarin.Forms application. The constructor loads the XAML-defined resources and
 * installs an AppShell as the main page. It then registers route names that map to page types, so
 * Shell navigation can reach pages by name even when the shell does not declare them itself. The
 * lifecycle overrides do nothing beyond writing a debug message.
 */
using Xamarin.Forms;

namespace JalmeRio
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The shell is assigned first and routes are registered afterwards, all within the
            // constructor, so navigation by route name has to wait until construction has
            // finished.
            MainPage = new AppShell();

            // Register routes for Shell navigation
            RegisterRoutes();
        }

        /// <summary>
        /// Each call maps a route string to a page type, and Shell creates that page when it
        /// navigates to the string. The names are plain literals, so a caller's route string must
        /// match one of them exactly.
        /// </summary>
        private void RegisterRoutes()
        {
            // Auth pages
            Routing.RegisterRoute("LoginPage", typeof(Views.Auth.LoginPage));
            Routing.RegisterRoute("ForgotPasswordPage", typeof(Views.Auth.ForgotPasswordPage));
            // This name and ChangeExpiredPasswordPage below both resolve to the same page type, so
            // either route string opens that page.
            Routing.RegisterRoute("NewPasswordPage", typeof(Views.Auth.ChangeExpiredPasswordPage));
            Routing.RegisterRoute("BiometricLoginPage", typeof(Views.Auth.BiometricLoginPage));
            Routing.RegisterRoute("LinkSuccessPage", typeof(Views.Auth.LinkSuccessPage));
            Routing.RegisterRoute("VerifyCredentialsPage", typeof(Views.Auth.VerifyCredentialsPage));
            Routing.RegisterRoute("ChangeExpiredPasswordPage", typeof(Views.Auth.ChangeExpiredPasswordPage));

            // Scanner page
            Routing.RegisterRoute("LogisticTrackingPage", typeof(Views.Scanner.LogisticTrackingPage));

            // Register Page
            Routing.RegisterRoute("RegisterItemPage", typeof(Views.Register.RegisterItemPage));
            Routing.RegisterRoute("RegistrationCompletePage", typeof(Views.Register.RegistrationCompletePage));

            // Gallery Page
            Routing.RegisterRoute("ItemGalleryPage", typeof(Views.Gallery.ItemGalleryPage));

            // Repair Pages
            Routing.RegisterRoute("RepairListPage", typeof(Views.Repair.RepairListPage));
            Routing.RegisterRoute("RepairTaskFormPage", typeof(Views.Repair.RepairTaskFormPage));
            Routing.RegisterRoute("RepairSummaryPage", typeof(Views.Repair.RepairSummaryPage));
            Routing.RegisterRoute("RepairCompletePage", typeof(Views.Repair.RepairCompletePage));

            // Settings Pages
            Routing.RegisterRoute("AppSettingsPage", typeof(Views.Settings.AppSettingsPage));
            Routing.RegisterRoute("ProfileSettingsPage", typeof(Views.Settings.ProfileSettingsPage));
            Routing.RegisterRoute("PrivacyPolicyPage", typeof(Views.Settings.PrivacyPolicyPage));
            Routing.RegisterRoute("AboutPage", typeof(Views.Settings.AboutPage));

            // Help Pages
            Routing.RegisterRoute("FAQPage", typeof(Views.Help.FAQPage));
            Routing.RegisterRoute("TermsPage", typeof(Views.Help.TermsPage));
            Routing.RegisterRoute("TrainingVideosPage", typeof(Views.Help.TrainingVideosPage));
        }

        /// <summary>
        /// Debug.WriteLine is conditional on DEBUG, so in release builds these lifecycle overrides
        /// have no effect.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            System.Diagnostics.Debug.WriteLine("BRIRERO App starting...");
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            System.Diagnostics.Debug.WriteLine("BRIRERO App going to sleep...");
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            System.Diagnostics.Debug.WriteLine("BRIRERO App resuming...");
        }
    }
}
