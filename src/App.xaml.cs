/*
 * Sets up the app: registers the Syncfusion license, creates the API client, opens or creates a
 * local Cache folder and starts a navigation stack rooted at SyncPage. While the app is in the
 * foreground, a "homebutton_pressed" message from any ContentView pops navigation back to the root
 * page. One lazily built LocalDatabase is shared through a static property.
 */
using System;
using JalmeRio.Api;
using JalmeRio.DB;
using JalmeRio.Pages;
using PCLStorage;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio
{
    public partial class App : Xamarin.Forms.Application
    {
        private ApiClient client;
        private static LocalDatabase database;
        
        public App()
        {
            // Registered before InitializeComponent and before any page is built.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            client = new ApiClient();
            
            FileSystem.Current.LocalStorage.CreateFolderAsync("Cache", CreationCollisionOption.OpenIfExists);
            MainPage = new NavigationPage(new SyncPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            subscribeOnMessageCenter();
        }
        
        protected override void OnSleep()
        {
            // Pairs with the subscription made in OnStart and OnResume, so resuming does not
            // register the handler a second time.
            MessagingCenter.Unsubscribe<ContentView>(this, "homebutton_pressed");
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            subscribeOnMessageCenter();
        }

        private void subscribeOnMessageCenter()
        {
            MessagingCenter.Subscribe<ContentView>(this, "homebutton_pressed", async (obj) =>
            {
                await Current.MainPage.Navigation.PopToRootAsync(true);
            });
        }

        public static LocalDatabase Database
        {
            get
            {
                // Built on first read; after ReopenDatabase sets the field to null, the next read
                // creates a new instance.
                if (database == null)
                {
                    database = new LocalDatabase();
                }

                return database;
            }
        }

        public static void ReopenDatabase()
        {
            database = null;
        }
    }
}
