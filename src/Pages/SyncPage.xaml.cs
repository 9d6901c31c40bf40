/*
 * Downloads data from the API for a logged-in user, either as a full sync or for one chosen
 * location, and then opens the project page or the dashboard. OnAppearing checks first: it sends
 * the user to LoginPage when the token is missing or expired, and to Dashboard when a sync has
 * already happened or no connection is available. It also asks for confirmation when unsent items
 * exist. Picker option 1 syncs, in order, locations, projects with responsibles, control points
 * and barcodes. Option 2 fills a location picker, and its button syncs only the chosen location.
 * The sync steps run inside Task.Run and reach controls only through
 * Device.BeginInvokeOnMainThread, and a successful run sets Api.ApiClient.Synced, so later
 * appearances skip straight to Dashboard.
 */
#pragma warning disable 1591

namespace JalmeRio.Pages {
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    
    
    /// <summary>
    /// SyncPage
    /// </summary>
    public partial class SyncPage : global::Xamarin.Forms.ContentPage {

        /// <summary>
        /// Location used by LocationPickedButton_Clicked. The locationPicker handler sets it from
        /// the picker index, shifted by the placeholder entry.
        /// </summary>
        private JalmeRio.ApiModels.ApiLocationResult selectedLocation;
        /// <summary>
        /// Filled only by option 2. Its order matches the picker items that follow the placeholder
        /// at picker index 0.
        /// </summary>
        private System.Collections.Generic.List<JalmeRio.ApiModels.ApiLocationResult> locations;
        /// <summary>
        /// Set on the first tap and not cleared anywhere in this class, so the sync button acts
        /// once per page instance; TryAgain_Clicked replaces the page to get a fresh one.
        /// </summary>
        private bool syncPickerButtonClicked = false;
        /// <summary>
        /// Ignores repeat taps while a location sync runs; it is cleared only after a location sync
        /// that reaches its barcode step.
        /// </summary>
        private bool locationPickedButtonClicked = false;
        /// <summary>
        /// Holds the page pushed by NextButton_Clicked so a second tap cannot push another one.
        /// Each page's Disappearing handler sets its field back to null.
        /// </summary>
        ProjectPage projectPage = null;
        Dashboard dashboard = null;
        
        public SyncPage()
        {
            this.InitializeComponent();

        
            // Index 0 is the empty placeholder, so the sync button shows only for a real choice.
            this.syncPicker.SelectedIndexChanged += (sender, e) =>
            {
                //if the clicked item is not the first (default empty) item, make the button visible
                if (syncPicker.SelectedIndex > 0)
                    syncPickerButton.IsVisible = true;
                else
                    syncPickerButton.IsVisible = false;
            };
            this.locationPicker.SelectedIndexChanged += (sender, e) =>
            {
                //if the clicked item is not the first (default empty) item, make the button visible and save the location
                if (locationPicker.SelectedIndex > 0)
                {
                    // The picker has a placeholder before the locations, so picker index 3 maps to
                    // locations[2].
                    this.selectedLocation = this.locations[(locationPicker.SelectedIndex - 1)];
                    this.locationPickedButton.IsVisible = true;
                }
                else
                    locationPickedButton.IsVisible = false;
            };
        }

        /// <summary>
        /// Because this is async void, each redirect branch needs its return; without it the rest
        /// of the method would still run after navigation was queued.
        /// </summary>
        protected async override void OnAppearing()
        {
            //Only allow access to this page when user is logged in
            if (string.IsNullOrWhiteSpace(Api.ApiClient.Token) || DateTime.Now > Api.ApiClient.TokenExpiredTime)
            {
                Device.BeginInvokeOnMainThread(async () => { await Navigation.PushAsync(new LoginPage(), true); });
                return;
            }

            // Short-circuit: the connection check is awaited only when Synced is false.
            if (Api.ApiClient.Synced || !await Api.ApiClient.IsConnectionAvailable())
            {
                Device.BeginInvokeOnMainThread(async () => { await Navigation.PushAsync(new Dashboard(), true); });
                return;
            }

            // Resets the picker to the placeholder, which also hides the sync button through the
            // handler.
            syncPicker.SelectedIndex = 0;
            if (Repositories.GlobalRepository.GetAllNotSent().Count > 0)
            {
                // DisplayAlert returns true for the first button. Declining marks the app as
                // synced and leaves for Dashboard, so this page is skipped on later appearances.
                // Accepting keeps the user here.
                if (!await DisplayAlert("Weet u het zeker?","U raakt uw niet verzonden meldingen kwijt als u nu synchroniseert. Doorgaan?", "Ja", "Nee"))
                {
                    Api.ApiClient.Synced = true;
                    Device.BeginInvokeOnMainThread(async () => { await Navigation.PushAsync(new Dashboard(), true); });
                }
            }
        }

        //If a sync method is selected and the sync button is clicked: start synchronisation
        private async void SyncPickerButton_Clicked(object sender, EventArgs e)
        {
            //check if the button was clicked already
            if(syncPickerButtonClicked)
                return;
            // Set before any await so a second tap during the sync returns at once.
            syncPickerButtonClicked = true;

            if (syncPicker.SelectedIndex > 0)
            {
                // Index 1 is the full sync; index 2 is the per-location flow below.
                if (syncPicker.SelectedIndex == 1)
                {
                    //set datasync label visible, first visit of datasync page
                    dataSyncLabel.IsVisible = true;
                    // Hiding the picker and button stops the choice from changing while the sync
                    // runs.
                    syncPicker.IsVisible = false;
                    syncPickerButton.IsVisible = false;

                    if (await Api.ApiClient.IsConnectionAvailable())
                    {
                        //set sync flow full
                        await Task.Run(async () =>
                        {
                            // Every step runs off the UI thread, so each label change is posted to
                            // the main thread. Any exception from any step jumps to the catch,
                            // even after earlier steps have stored data.
                            try
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    locationLabel.IsVisible = true;
                                });
                                // The result is used only as a count for the label.
                                var syncLocationsCount = await Helpers.SyncHelper.SyncLocations();
                                
                                Device.BeginInvokeOnMainThread(() =>
                                {
             
                                    locationLabel.Text = "• Gevonden Plattegronden: " + syncLocationsCount;
                                    locationLabel.TextColor = Xamarin.Forms.Color.Green;
                                });
                                
                                var syncProjects = await Helpers.SyncHelper.SyncProjectsAndResponsibles();
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    projectLabel.IsVisible = true;
                                });
                                
                                //check if projects were found and the first project has responsibles
                                if (syncProjects == null || syncProjects.Count == 0 || syncProjects[0].Verantw.Count == 0)
                                {
                                    // Failure covers a null list, an empty list, or a first
                                    // project without responsibles; later projects are not
                                    // checked. Control points and barcodes are skipped and Synced
                                    // stays false, so tryAgain is the way forward.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        grid.RowDefinitions[3].Height = 100;
                                        projectLabel.Text = "• FOUT: Geen projecten of verantwoordelijken gevonden!";
                                        projectLabel.TextColor = Xamarin.Forms.Color.Red;
                                        tryAgain.IsVisible = true;
                                        controleLabel.IsVisible = false;
                                        synchronisationLabel.TextColor = Xamarin.Forms.Color.Red;
                                        synchronisationLabel.Text = "Synchronisatie voltooid met fouten!";
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        projectLabel.Text = "• Gevonden Projecten: " + syncProjects.Count;
                                        projectLabel.TextColor = Xamarin.Forms.Color.Green;
                                        controleLabel.TextColor = Xamarin.Forms.Color.Red;
                                        controleLabel.Text = "• Sparingen zoeken..";
                                        controleLabel.IsVisible = true;
                                    });
                                    //sync location points
                                    var syncControlePointsCount = await JalmeRio.Helpers.SyncHelper.SyncControlePoints();
                                    // Control points are fetched only after projects pass the
                                    // check.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        controleLabel.Text = "• Gevonden Sparingen: " + syncControlePointsCount;
                                        controleLabel.TextColor = Xamarin.Forms.Color.Green;
                                        barcodeLabel.Text = "• Barcodes zoeken..";
                                        barcodeLabel.IsVisible = true;
                                    });
                                    //sync barcodes for all locations
                                    var barcodes = await Helpers.SyncHelper.SyncBarcodes();
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        

                                        barcodeLabel.Text = "• Gevonden Barcodes: " + barcodes;

                                        barcodeLabel.TextColor = Xamarin.Forms.Color.Green;
                                        synchronisationLabel.TextColor = Xamarin.Forms.Color.Green;
                                        synchronisationLabel.Text = "Synchronisatie voltooid!";
                                        // Synced is set on the main thread together with showing
                                        // Next, so Next only appears after every step has
                                        // succeeded.
                                        Api.ApiClient.Synced = true;
                                        nextButton.IsVisible = true;
                                    });
                                }
                                // Runs after both the error branch and the success branch, so the
                                // summary label shows in either case.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    synchronisationLabel.IsVisible = true;
                                });
                            }
                            catch (Exception)
                            {
                                //Synchronisation goes wrong
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The alert is not awaited, so PopAsync starts right away and
                                    // returns to the previous page.
                                    DisplayAlert("Synchroniseren mislukt!", "Controleer uw internetverbinding en probeer opnieuw", "Ok");
                                    Navigation.PopAsync(true);
                                });
                            }
                        });
                    }
                    else
                    {
                        // Awaited so the user dismisses the alert before being sent to
                        // ProjectPage.
                        await DisplayAlert("Synchroniseren mislukt!", "Er is geen internetverbinding, hierdoor zijn bepaalde functies niet beschikbaar. Maak verbinding met het internet en probeer het opnieuw.", "Ok");
                        Device.BeginInvokeOnMainThread(async () => { await Navigation.PushAsync(new ProjectPage(), true); });
                    }
                }
                else if (syncPicker.SelectedIndex == 2)
                {
                    //show location picker
                    locationPicker.IsVisible = true;

                    //get locations from LocationService
                    locations = await Services.LocationService.GetLocations();

                    if (locations.Count > 0)
                    {
                        // The placeholder goes first so that each location's picker index equals
                        // its list index plus one.
                        locationPicker.Items.Add("Selecteer een locatie");
                        locations.ForEach(x =>
                        {
                            locationPicker.Items.Add(x.Naam);
                        });

                        // Until the user picks, selectedLocation holds the first location; the
                        // button stays hidden because the placeholder is selected next.
                        this.selectedLocation = this.locations[0];

                        locationPicker.SelectedItem = locationPicker.Items[0];
                    }
                    else
                    {
                        // With no locations, the picker remains empty and only the retry button is
                        // offered.
                        await DisplayAlert("Geen Locaties", "Geen locaties gevonden, vermoedelijk is er een fout met synchroniseren ontstaan.", "Ok");
                        tryAgain.IsVisible = true;
                    }
                }
            }
        }

        //locationpickbutton clicked  handler
        private async void LocationPickedButton_Clicked(object sender, EventArgs e)
        {
            // Blocks a second tap while the location sync below runs.
            if (locationPickedButtonClicked)
                return;
            else
                locationPickedButtonClicked = true;
            
            await Task.Run(async () => { 
                // With no location, nothing happens and the flag stays set.
                if (this.selectedLocation != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        locationPickedStatusLabel.Text = "Plattegronden van locatie ophalen.. Dit kan even duren";
                        locationPickedStatusLabel.IsVisible = true;
                        locationPickedStatusLabel.TextColor = Xamarin.Forms.Color.Red;
                    });

                    // SyncLocation reports success as a bool. On false, the status turns red and
                    // the retry button appears.
                    if (await Helpers.SyncHelper.SyncLocation(this.selectedLocation))
                    {
                        var syncProjects = await Helpers.SyncHelper.SyncProjectsAndResponsibles();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            locationPickedStatusLabel.Text = "Projecten en verantwoordelijken ophalen";
                            locationPickedStatusLabel.TextColor = Xamarin.Forms.Color.Red;
                        });

                        // Same rule as the full sync: a null or empty list, or a first project
                        // without responsibles, counts as failure.
                        if (syncProjects == null || syncProjects.Count == 0 || (syncProjects != null && syncProjects.Count > 0 && syncProjects[0].Verantw.Count == 0))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("Geen Projecten of verantwoordelijken", "Er zijn geen projecten/verantwoordelijken gevonden voor de volgende stap.", "Ok");
                                tryAgain.IsVisible = true;
                            });
                            // The success message and Next are left out; Try again starts over.
                            return;
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                locationPickedStatusLabel.Text = "Sparingen ophalen..";
                                locationPickedStatusLabel.TextColor = Xamarin.Forms.Color.Red;
                            });
                            // In this flow the count is discarded; only the status label changes.
                            await Helpers.SyncHelper.SyncControlePoints();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                locationPickedStatusLabel.Text = "Barcodes ophalen..";
                                locationPickedStatusLabel.TextColor = Xamarin.Forms.Color.Red;
                            });

                            // Fetches barcodes for the chosen location's Id only, where the full
                            // sync calls SyncBarcodes for all locations.
                            await Helpers.SyncHelper.SyncBarcodesForLocation(this.selectedLocation.Id);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Api.ApiClient.Synced = true;
                                // The guard is released only here; after a failure a new tap is
                                // ignored, and tryAgain is the way forward.
                                locationPickedButtonClicked = false;
                            });
                        }
                        // Reached only along the success path, because the project failure branch
                        // returns early.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            locationPickedStatusLabel.Text = "Locatie succesvol gesynchroniseerd!";
                            locationPickedStatusLabel.TextColor = Xamarin.Forms.Color.Green;
                            nextButton.IsVisible = true;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            locationPickedStatusLabel.Text = "Locatie synchroniseren mislukt!";
                            locationPickedStatusLabel.IsVisible = true;
                            locationPickedStatusLabel.TextColor = Xamarin.Forms.Color.Red;
                            tryAgain.IsVisible = true;
                        });
                    }
                }
            });
        }


        private void NextButton_Clicked(object sender, EventArgs e)
        {
            // Ignores the tap while a page pushed from here is still open.
            if (this.projectPage != null || dashboard != null)
                return;

            

            // Cleared before leaving, so the next page starts without an item carried over from
            // before this sync.
            Api.ApiClient.LastAddedGlobal = null;

            // SyncedSpecial, which this class only reads, chooses between ProjectPage and
            // Dashboard.
            if (!Api.ApiClient.SyncedSpecial)
            {
                this.projectPage = new ProjectPage();
                // Clearing the field when that page leaves the screen lets Next work again after
                // the user comes back.
                this.projectPage.Disappearing += (sender2, e2) => { this.projectPage = null; };
                this.Navigation.PushAsync(this.projectPage, true);
            }
            else
            {
           
                this.dashboard = new Dashboard();
                this.dashboard.Disappearing += (sender2, e2) => { this.dashboard = null; };
                this.Navigation.PushAsync(this.dashboard, true);
            }
        }
        
        //If something went wrong, the user can opt to retry
        private async void TryAgain_Clicked(object sender, EventArgs e)
        {
            // Putting a new SyncPage below this one and then popping swaps this page for a fresh
            // instance. Its flags, labels and pickers start from scratch, and its OnAppearing
            // checks run again.
            this.Navigation.InsertPageBefore(new SyncPage(), this);
            await this.Navigation.PopAsync();
        }
    }
}

#pragma warning restore 1591
