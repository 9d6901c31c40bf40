/*
 * Lets the user pick a location, then a floor, then a floor plan image, and opens that plan in a
 * MapPage. The pickers cascade: choosing a location loads its floors and preselects the first,
 * which fires the floor handler to load that floor's images and preselect the first, which in turn
 * shows the map button. Each picker's selected index maps straight into its matching list field,
 * because items are added in list order. Locations load once, on first appearance, and the chosen
 * image's ids are written into the shared Global object before the map page is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalmeRio.Models;
using JalmeRio.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseMapPage : ContentPage
    {
        
        #region Attributes
        
        /// <summary>
        /// Kept parallel to the picker items: item N of locationPicker is locations[N], and the
        /// same holds for floors and images with their own pickers.
        /// </summary>
        private List<LocationModel> locations;
        private List<FloorModel> floors;
        
        private List<ImageModel> images;
        private LocationModel selectedLocation;
        private FloorModel selectedFloor;
        private ImageModel selectedImage;

        /// <summary>
        /// Set on the first back tap and never cleared, so further taps while the pop animation
        /// runs cannot pop a second page.
        /// </summary>
        private bool backed = false;
        
        private MapPage mapPage;
        /// <summary>
        /// True while a MapPage is being opened or shown; it blocks a second push from repeated
        /// taps and is cleared when that page disappears or an alert ends the attempt.
        /// </summary>
        private bool viewed;

        /// <summary>
        /// Shared state handed on to MapPage; it must be assigned before View_Map runs, because
        /// TekeningId and ImageModel_Id are written into it there.
        /// </summary>
        public Global Global { get; set; }
        #endregion

        #region Constructors
        public ChooseMapPage()
        {
            InitializeComponent();
            
            locationPicker.SelectedIndexChanged += delegate
            {
                // Location selected
                if (locationPicker.SelectedIndex != -1)
                {
                    selectedLocation = locations[locationPicker.SelectedIndex];
                    // The image picker stays hidden until the floor cascade finds images for the
                    // new location.
                    imagePickerLabel.IsVisible = false;
                    imagePicker.IsVisible = false;
                    LoadFloorsByLocation();
                }
                else
                {
                    // With no location chosen, both dependent pickers are hidden, but their items
                    // and the map button are left as they were.
                    floorPickerLabel.IsVisible = false;
                    floorPicker.IsVisible = false;
                    imagePickerLabel.IsVisible = false;
                    imagePicker.IsVisible = false;
                }
            };

            floorPicker.SelectedIndexChanged += delegate
            {
                // Floor selected
                if (floorPicker.SelectedIndex != -1)
                {
                    selectedFloor = floors[floorPicker.SelectedIndex];
                    LoadFileNamesOfSelectedFloor();
                }
                else
                {
                    imagePickerLabel.IsVisible = false;
                    imagePicker.IsVisible = false;
                }
            };
            
            imagePicker.SelectedIndexChanged += delegate
            {
                if (imagePicker.SelectedIndex != -1)
                {
                    mapButton.IsVisible = true;
                }
                else
                {
                    mapButton.IsVisible = false;
                }
            };
            
        }
        #endregion
        #region Overrides

        private void back_Clicked(object sender, EventArgs e)
        {
            if (backed)
                return;
            backed = true;
            Navigation.PopAsync(animated: true);
        }
        
        protected override void OnAppearing()
        {
            // The items survive a return from MapPage, so loading only while the picker is empty
            // keeps the list from being filled twice.
            if (this.locationPicker.Items.Count > 0)
                return;
            // Loading runs off the UI thread; picker changes and the empty-list alert go back
            // through BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                this.locations = LocationRepository.GetAll();

                if (this.locations.Any())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.locations.ForEach(x => this.locationPicker.Items.Add(x.Name));

                        if (!this.locations.Any())
                            return;
                        this.selectedLocation = this.locations[0];
                        // Setting SelectedItem raises SelectedIndexChanged, which starts the floor
                        // and image cascade for the first location.
                        this.locationPicker.SelectedItem = this.locationPicker.Items[0];
                    });
                }
                else
                    Device.BeginInvokeOnMainThread(async () => await this.DisplayAlert("Geen Locaties", "Geen locaties gevonden, vermoedelijk is er een fout met synchroniseren ontstaan.", "Ok"));
            });
        }
        #endregion
        #region Methods

        private void LoadFloorsByLocation()
        {
            
            if (this.selectedLocation != null)
            {
                this.floorPicker.Items.Clear();
                // Floors are matched on the location's Api_Id, while images are matched on the
                // floor's local Id.
                this.floors = FloorRepository.GetAllWithLocation(selectedLocation.Api_Id);
                if (this.floors.Any())
                {
                    this.floorPickerLabel.IsVisible = true;
                    this.floorPicker.IsVisible = true;
                    foreach (FloorModel floor in this.floors)
                        this.floorPicker.Items.Add(floor.Name);
                    
                    // Preselecting the first floor starts LoadFileNamesOfSelectedFloor through the
                    // floor picker handler.
                    this.selectedFloor = this.floors[0];
                    this.floorPicker.SelectedItem = this.floorPicker.Items[0];
                }
                else
                {
                    this.floorPickerLabel.IsVisible = false;
                    this.floorPicker.IsVisible = false;
                    this.imagePickerLabel.IsVisible = false;
                    this.imagePicker.IsVisible = false;
                    // Clearing the plans of the earlier location hides the map button as well.
                    this.imagePicker.Items.Clear();
                    this.DisplayAlert("Geen Verdiepingen", "Er zijn geen verdiepingen voor deze locatie, selecteer een andere locatie.", "Ok");
                }
            }
        }
        private void LoadFileNamesOfSelectedFloor()
        {
            // Both selections are needed before images can be loaded for a floor, so the method
            // returns early without them.
            if (this.selectedLocation == null || this.selectedFloor == null)
                return;
            this.imagePicker.Items.Clear();
            this.images = ImageRepository.GetAllWithFloor(this.selectedFloor.Id);
            if (this.images.Any())
            {
                this.imagePickerLabel.IsVisible = true;
                this.imagePicker.IsVisible = true;
                foreach (ImageModel image in this.images)
                    this.imagePicker.Items.Add(image.Name);

                // The first image is preselected, which makes the image handler show the map
                // button.
                this.selectedImage = this.images[0];
                this.imagePicker.SelectedItem = this.imagePicker.Items[0];
            }
            else
            {
                this.imagePickerLabel.IsVisible = false;
                this.imagePicker.IsVisible = false;
                this.DisplayAlert("Geen Plattegronden", "Er zijn geen plattegronden voor deze verdieping, selecteer een andere verdieping.", "Ok");
            }
        }
        async void View_Map(object sender, EventArgs e)
        {
            if (viewed)
            {
                return;
            }

            viewed = true;

            // Reads the current picker index instead of the stored selectedImage, so any image the
            // user picked replaces the preselected first one.
            this.selectedImage = images[imagePicker.SelectedIndex];
            
            if (this.selectedImage != null)
            {
                if (!string.IsNullOrWhiteSpace(this.selectedImage.Path))
                {

                    // The map page reads these ids from Global, so they are set before it is
                    // built.
                    Global.TekeningId = this.selectedImage.Api_Id;
                    Global.ImageModel_Id = this.selectedImage.Id;
                    // The page is built and pushed on the main thread. Its Disappearing handler
                    // clears viewed so the map can be opened again after returning.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        mapPage = new MapPage
                        {
                            Global = Global,
                            ImageModel = selectedImage,
                        };
                        mapPage.Disappearing += (sender2, e2) =>
                        {
                            mapPage = null;
                            viewed = false;
                        };
                        
                        await Navigation.PushAsync(mapPage);
                    });
                }
                else
                {
                    // An image without a stored path cannot be shown, so the user is told and
                    // viewed is reset to allow another choice.
                    await DisplayAlert("Niet gevonden", "De gekozen plattegrond is niet gevonden in de database", "Ok");
                    viewed = false;
                }
            }
            else
            {
                await DisplayAlert("Kies plattegrond", "Selecteer eerst een plattegrond", "Ok");
                viewed = false;
            }
        }
        #endregion
    }
}
