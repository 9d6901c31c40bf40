/*
 * Shows a floor-plan image for one inspection record (the shared Global) and lets the user place
 * or pick a point on it, then moves on to the edit, follow-number, photo or repair-status pages.
 * OnAppearing loads the cached drawing once and picks one of two views: a crosshair view for
 * placing a new point, or a frames view that draws round markers for existing points. Coordinates
 * are kept in Global.TekeningX/TekeningY in drawing units, which are screen positions divided by
 * ImageModel.Scale. Markers are drawn back at TekeningX * ImageModel.Scale / realSize.Scale.
 * Callers set Global and ImageModel before the page appears. Each button has a flag that blocks
 * repeated taps, and that flag is cleared when the page it opened disappears.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using JalmeRio.Interfaces;
using JalmeRio.Models;
using JalmeRio.Repositories;
using JalmeRio.Helpers;
using System.Threading.Tasks;
using System.Linq;
using JalmeRio.Api;
using JalmeRio.Services;
using Xamarin.Essentials;

namespace JalmeRio.Pages
{
    public partial class MapPage : ContentPage
    {
        //Mapping
        public double globalX;
        public double globalY;
        /// <summary>
        /// Holds every marker frame created by addMarker, so ResetMapPoints can find and remove
        /// them again.
        /// </summary>
        public List<Frame> dotsOnMap = new List<Frame>();
        private const int widthConstant = 360;
        private const int heightConstant = 323;
        /// <summary>
        /// Records whether all points of the drawing are currently drawn. ShowMapStatus_Clicked
        /// toggles on it and ResetMapPoints clears it.
        /// </summary>
        public bool statusPressed = false;
        /// <summary>
        /// OnAppearing fires again each time a pushed child page is popped. This flag keeps the map
        /// and its markers from being rebuilt on each return.
        /// </summary>
        private bool IsAppeared;
        private EditImagePage editImagePage;
        /// <summary>
        /// Set while the edit flow is running. It is cleared when EditImagePage disappears or when
        /// the screenshot fails.
        /// </summary>
        private bool editPageClicked;
        private ReparationStatusPage reparationStatusPage;
        private PhotoBeforePage photoBeforePage;
        /// <summary>
        /// Blocks repeated Next taps. It is cleared by the Disappearing handlers of whichever page
        /// Next ends up pushing.
        /// </summary>
        private bool nextClicked = false;
        private FollowNumberPage followNumberPage;
        private bool followNumberClicked = false;
        /// <summary>
        /// Blocks overlapping taps on the map. It is cleared at the end of AbsoluteLayout_Tapped
        /// and when a PhotoBeforePage opened from ChooseFrame disappears.
        /// </summary>
        private bool pointClicked = false;
        private bool backed = false;
        public ImageModel ImageModel { get; set; }
        public Global Global { get; set; }
        /// <summary>
        /// Resolved from the platform image-size service once, when the page instance is
        /// constructed.
        /// </summary>
        public int pointSize = DependencyService.Get<IImageSizeCalculator>().PointSize();
        /// <summary>
        /// When true, Next_Clicked skips the before-photo page and goes straight to the repair
        /// status flow.
        /// </summary>
        public bool FollowNumberFilled { get; set; }
        /// <summary>
        /// Points loaded for the current drawing while the status view is shown. It is replaced
        /// with an empty list on reset.
        /// </summary>
        private List<Global> allPoints = new List<Global>();
        /// <summary>
        /// Pixel size and scale of the cached drawing, set in OnAppearing. Its Width sets the
        /// initial zoom and its Scale divides marker positions, so it must be set before addMarker
        /// runs.
        /// </summary>
        private ImageSizeResult realSize { get; set; }
        public int pressDuration = 300;
        public EditedImageModel EditedImageModel { get; set; }
        /// <summary>
        /// Captured from Global on first appearance. The edit and next handlers write it back
        /// before saving, so the saved record carries the value the page started with.
        /// </summary>
        private string Barcode { get; set; }
        private string LogbookName { get; set; }
        /// <summary>
        /// Bindable so that XAML bindings, which resolve against the page itself through
        /// BindingContext, can read the constraint. It defaults to null.
        /// </summary>
        public static readonly BindableProperty BoxHeightConstraintProperty = BindableProperty.Create(nameof(BoxHeightConstraint), typeof(Constraint), typeof(MapPage), null);
        public Constraint BoxHeightConstraint
        {
            get => (Constraint)GetValue(BoxHeightConstraintProperty);
            set => SetValue(BoxHeightConstraintProperty, value);
        }
        public static readonly BindableProperty BoxWidthConstraintProperty = BindableProperty.Create(nameof(BoxWidthConstraint), typeof(Constraint), typeof(MapPage), null);
        public Constraint BoxWidthConstraint
        {
            get => (Constraint)GetValue(BoxWidthConstraintProperty);
            set => SetValue(BoxWidthConstraintProperty, value);
        }
        public MapPage()
        {
            // Set before InitializeComponent so the bindings created in XAML resolve against this
            // page's own properties.
            BindingContext = this;
            InitializeComponent();
        }
        protected override void OnDisappearing()
        {
            // Runs whenever the page leaves view, including when a child page is pushed over it,
            // so the last-added record on ApiClient is cleared on each of those.
            ApiClient.LastAddedGlobal = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only the first appearance does setup; returns from child pages leave the current
            // view untouched.
            if (IsAppeared)
                return;

            IsAppeared = true;
            // Without an ImageModel the guard below returns to the root.
            if (ImageModel != null)
                Global.ImageModel_Id = ImageModel.Id;

            // Saved here because ChooseFrame may later replace Global with a different record.
            Barcode = Global.BarCode;
            LogbookName = Global.LogbookName;

            // The setup awaits the image cache and touches controls, so it runs as a main-thread
            // callback; OnAppearing itself returns before the map is ready.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // With no image or no section there is nothing to place a point on, so the whole
                // navigation stack is popped.
                if (ImageModel == null || Global.Section == Section.Undefined)
                {
                    await Navigation.PopToRootAsync();
                    return;
                }

                // Sets the instruction text and hides the status and follow-number buttons for
                // barcode inspections. Existing-point inspections hide them only once a location
                // is set. Other types keep the XAML defaults.
                switch (Global.InspectionType)
                {
                    case InspectionType.WithBarcode:
                    case InspectionType.WithBarcodeAndNewPoint:
                        // A point counts as placed only when both TekeningX and TekeningY are
                        // above zero. The same test recurs throughout the page.
                        if (Global.TekeningX > 0 && Global.TekeningY > 0)
                            mapLabel.Text = "Klik op 'Volgende' om door te gaan";
                        else
                            mapLabel.Text = "Plaats de crosshair op de gewenste plek en klik 'Volgende' om dit punt vast te leggen";
                        showStatusButton.IsVisible = false;
                        followNumberButton.IsVisible = false;
                        break;
                    case InspectionType.WithoutBarcodeAndExistingPoint:
                        mapLabel.Text = "Gebruik 'Toon status' om de punten op deze kaart te tonen. Zoom in en tik op een punt om deze te selecteren";
                        if (Global.TekeningX > 0 && Global.TekeningY > 0)
                        {
                            showStatusButton.IsVisible = false;
                            followNumberButton.IsVisible = false;
                        }
                        break;
                }

                // The drawing is looked up in the local image cache, keyed by the drawing id as a
                // string.
                var path = await CachedImageHelper.GetCachedImage(Global.TekeningId.ToString());

                realSize = DependencyService.Get<IImageSizeCalculator>().GetRealImageSize(path);

                // New-point inspections, and barcode inspections with no placed point, get the
                // crosshair view. Everything else gets the frames view. Example: WithBarcode with
                // X = 120 and Y = 0 takes the crosshair view, because Y is not above zero.
                if (Global.InspectionType == InspectionType.WithoutBarcodeAndNewPoint || 
                    Global.InspectionType == InspectionType.WithBarcodeAndNewPoint ||
                    (Global.InspectionType == InspectionType.WithBarcode && !(Global.TekeningX > 0 && Global.TekeningY > 0)))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        framesAbsoluteContainer.IsVisible = false;
                        crosshairContainer.ImageSize = realSize;
                        // Fits the image to the page width. A 360-wide page and an 1800-pixel
                        // image give 0.2.
                        float initialScale = (float)Width / realSize.Width;

                        AbsoluteLayout.SetLayoutFlags(crosshairMapImage, AbsoluteLayoutFlags.None);
                        // The image is laid out at its full pixel size with absolute bounds. The
                        // zoom container then scales it down by initialScale.
                        AbsoluteLayout.SetLayoutBounds(crosshairMapImage,
                                new Rectangle(0, 0, realSize.Width, realSize.Height));

                        crosshairMapImage.Source = path;

                        crosshairContainer.InitialScale(initialScale);

                        if (Global.TekeningX > 0 && Global.TekeningY > 0)
                        {
                            // An already placed point is shown as a selected marker instead of the
                            // crosshair, so the user does not move it by accident.
                            addMarker(Global, true, true);
                        }
                        else {
                            crosshair.IsVisible = true;
                            AbsoluteLayout.SetLayoutFlags(crosshair, AbsoluteLayoutFlags.All);
                            // Proportional bounds centre the crosshair in its container, at 16% of
                            // the container's width and height.
                            AbsoluteLayout.SetLayoutBounds(crosshair, new Rectangle(
                                0.5,
                                0.5,
                                .16,
                                .16));
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        crosshairAbsoluteContainer.IsVisible = false;
                        framesContainer.ImageSize = realSize;
                        float initialScale = (float)Width / realSize.Width;

                        AbsoluteLayout.SetLayoutFlags(framesMapImage, AbsoluteLayoutFlags.None);
                        AbsoluteLayout.SetLayoutBounds(framesMapImage,
                                new Rectangle(0, 0, realSize.Width, realSize.Height));

                        framesMapImage.Source = path;

                        framesContainer.InitialScale(initialScale);

                        if (Global.TekeningX > 0 && Global.TekeningY > 0)
                        {
                            // Clears markers and status state left from earlier use before drawing
                            // the current point as selected.
                            ResetMapPoints();
                            addMarker(Global, true);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Converts the crosshair's container position to drawing units by dividing by
        /// ImageModel.Scale and truncating. Example: x = 250.8 with Scale 0.5 gives 501. A result
        /// of 0 still counts as an unplaced point.
        /// </summary>
        private void SaveCrosshairPosition()
        {
            (var x, var y) = crosshairContainer.CalculateCrossHair();

            Global.TekeningX = (int)(x / ImageModel.Scale);
            Global.TekeningY = (int)(y / ImageModel.Scale);
        }

        private void addMarker(Global global, bool isSelected = false, bool useCrosshairContainer = false)
        {
            // Marker diameter is 5% of page width, and 15% on iOS phones. On a 360-wide page that
            // gives 18, or 54 on an iOS phone.
            var size = Width * .05;

            if (Device.RuntimePlatform == "iOS")
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    size = Width * .05;
                }
                else {
                    size = Width * .15;
                }
            }

            // Green when Maatregel is 1 and red otherwise. ClassId carries the follow number, so a
            // tapped marker can be resolved back to its record in ChooseFrame.
            Frame frame = new Frame
            {
                HasShadow = false,
                BackgroundColor = global.Maatregel == 1 ? Color.Green : Color.Red,
                CornerRadius = (float)size / 2,
                BorderColor = global.Maatregel == 1 ? Color.Green : Color.Red,
                ClassId = global.VolgNummer.ToString()
            };



            // Edited points turn orange. The selected check comes after it, so blue wins when a
            // point is both edited and selected.
            if (global.IsEdited)
            {
                frame.BorderColor = Color.Orange;
                frame.BackgroundColor = Color.Orange;
            }

            if (isSelected)
            {
                frame.BackgroundColor = Color.Blue;
                frame.BorderColor = Color.Blue;
            }

            // Markers go into whichever layout OnAppearing made visible. Each position is moved
            // left and up by the radius so the circle is centred on the point. Example: TekeningX
            // 400, ImageModel.Scale 0.5, realSize.Scale 2 and size 18 give left = 400 * 0.5 / 2 -
            // 9 = 91.
            if (useCrosshairContainer)
            {
                crosshairContainerAbsoluteLayout.Children.Add(frame, new Rectangle((global.TekeningX * ImageModel.Scale / realSize.Scale) - frame.CornerRadius, (global.TekeningY * ImageModel.Scale / realSize.Scale) - frame.CornerRadius, size, size));
            }
            else {
                framesContainerAbsoluteLayout.Children.Add(frame, new Rectangle((global.TekeningX * ImageModel.Scale / realSize.Scale) - frame.CornerRadius, (global.TekeningY * ImageModel.Scale / realSize.Scale) - frame.CornerRadius, size, size));
            }
            
            // Tracked so ResetMapPoints can remove it later.
            dotsOnMap.Add(frame);
        }

        /// <summary>
        /// Removes the tracked markers from the frames layout, empties both lists and clears the
        /// status flag. The button text is reset on the main thread because the method is also
        /// called from inside main-thread callbacks.
        /// </summary>
        private void ResetMapPoints()
        {
            foreach (var frame in dotsOnMap)
            {
                framesContainerAbsoluteLayout.Children.Remove(frame);
            }

            dotsOnMap = new List<Frame>();
            allPoints = new List<Global>();
            statusPressed = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                showStatusButton.Text = "Toon status";
            });
        }

        /// <summary>
        /// removes or adds the sparings on the map
        /// </summary>
        private void ShowMapStatus_Clicked(object sender, EventArgs e)
        {
            // When the status is off and the drawing id is known, all points for the chosen
            // project and drawing are drawn. A second tap resets the map instead.
            if (statusPressed == false)
            {
                
                //only show all of the sparings if the plattegrond is known
                if (Global.TekeningId != 0)
                {
                    allPoints = GlobalRepository.GetAllWithProjectAndForImage(ApiClient.ChosenProject, Global.TekeningId);

                    if (allPoints.Count > 0)
                    {
                        foreach (var point in allPoints)
                        {
                            // The current point is matched by equal coordinates, not by id, so any
                            // record sharing its exact position is also drawn selected.
                            if (point.TekeningX == Global.TekeningX && point.TekeningY == Global.TekeningY)
                            {
                                addMarker(point, true);
                            }
                            else
                            {
                                addMarker(point);
                            }
                        }

                        // Forces a layout pass so the newly added markers are measured and placed
                        // right away.
                        framesContainer.ForceLayout();

                        statusPressed = true;
                        showStatusButton.Text = "Verberg status";
                    }
                    else
                    {
                        // The alert is not awaited, and statusPressed stays false, so the next tap
                        // queries the repository again.
                        DisplayAlert("Geen sparingen", "Er zijn geen sparingen gevonden voor deze plattegrond.", "Ok");
                    }
                }
            }
            else
            {
                ResetMapPoints();
            }
        }

        /// <summary>
        /// Requires a placed point. It saves the record, then opens EditImagePage on a screenshot
        /// of the visible map, or on the stored image if one already exists.
        /// </summary>
        private void EditMap_Clicked(object sender, EventArgs e)
        {
            if (editPageClicked)
            {
                return;
            }
            editPageClicked = true;

            // Restores the barcode and logbook name captured on first appearance and marks the
            // record as edited before it is saved.
            Global.BarCode = Barcode;
            Global.LogbookName = LogbookName;
            Global.IsEdited = true;

            // The crosshair is read only when no point is placed yet (either coordinate not above
            // zero), and never for existing-point inspections.
            if (Global.Section == Section.Inspection && Global.InspectionType != InspectionType.WithoutBarcodeAndExistingPoint && (Global.TekeningX <= 0 || Global.TekeningY <= 0))
            {
                SaveCrosshairPosition();
            }

            if (Global.TekeningX > 0 && Global.TekeningY > 0)
            {
                // The save happens before the screenshot, so the image paths set below reach
                // EditImagePage through the shared Global and not through this save.
                GlobalRepository.InsertOrUpdateGlobal(Global);

                if (string.IsNullOrWhiteSpace(Global.EditedImagePath))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Captures whichever container OnAppearing left visible, so the screenshot
                        // shows the same view the user sees.
                        if (crosshairAbsoluteContainer.IsVisible)
                        {
                            EditedImageModel = await DependencyService.Get<IScreenshotManager>().CaptureAsync(crosshairAbsoluteContainer);
                        }
                        else
                        {
                            EditedImageModel = await DependencyService.Get<IScreenshotManager>().CaptureAsync(framesAbsoluteContainer);
                        }



                        if (EditedImageModel != null)
                        {
                            Global.OriginalImagePath = EditedImageModel.OriginalImageSavedLocation;
                            Global.EditedImagePath = EditedImageModel.EditedImageSavedLocation;
                        }
                        else 
                        {
                            await DisplayAlert("Fout in Editor", "Er is iets misgegaan met het screenshotten van uw scherm.", "Ok");
                            // Clearing the flag lets the user try the edit again after a failed
                            // capture.
                            editPageClicked = false;
                            return;
                        }
                        

                        editImagePage = new EditImagePage
                        {
                            Global = Global
                        };

                        editImagePage.Disappearing += (sender2, e2) =>
                        {
                            editImagePage = null;
                            editPageClicked = false;
                        };
                        await Navigation.PushAsync(editImagePage);
                    });

                }
                else
                {
                    // A stored edited image already exists, so no new screenshot is taken.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        editImagePage = new EditImagePage
                        {
                            Global = Global
                        };

                        editImagePage.Disappearing += (sender2, e2) =>
                        {
                            editImagePage = null;
                            editPageClicked = false;
                        };
                        await Navigation.PushAsync(editImagePage);
                    });
                }
            }
            else
            {
                // The alert is not awaited; the flag is cleared right away so the user can place a
                // point and tap again.
                DisplayAlert("Tekeninglocatie", "U moet eerst een locatie selecteren, door een plek op de kaart te kiezen.", "Ok");
                editPageClicked = false;
            }
        }

        /// <summary>
        /// Uses the same point-placement and save prelude as EditMap_Clicked, then chooses where
        /// the flow continues.
        /// </summary>
        private async void Next_Clicked(object sender, EventArgs e)
        {
            if (nextClicked)
            {
                return;
            }
            nextClicked = true;
            Global.BarCode = Barcode;
            Global.LogbookName = LogbookName;

            Global.IsEdited = true;

            if (Global.Section == Section.Inspection && Global.InspectionType != InspectionType.WithoutBarcodeAndExistingPoint && (Global.TekeningX <= 0 || Global.TekeningY <= 0))
            {
                SaveCrosshairPosition();
            }

            if (Global.TekeningX > 0 && Global.TekeningY > 0)
            {
                GlobalRepository.InsertOrUpdateGlobal(Global);

                // New-point barcode inspections are switched to the existing-point type once
                // saved. Together with existing-point inspections they continue to the repair
                // status flow. The type change happens after the save call above.
                if (Global.InspectionType == InspectionType.WithBarcodeAndNewPoint || Global.InspectionType == InspectionType.WithoutBarcodeAndExistingPoint)
                {
                    Global.InspectionType = InspectionType.WithoutBarcodeAndExistingPoint;
                    
                    await showReparationStatus();

                    return;
                }

                if (FollowNumberFilled)
                {
                    await showReparationStatus();
                    return;
                }

                // Remaining cases with no follow number continue to the before-photo page.
                photoBeforePage = new PhotoBeforePage()
                {
                    Global = Global
                };
                photoBeforePage.Disappearing += (sender2, e2) =>
                {
                    photoBeforePage = null;
                    nextClicked = false;
                };

                await Navigation.PushAsync(photoBeforePage);
            }
            else
            {
                // Unlike the edit handler, this alert is awaited before the flag is cleared.
                await DisplayAlert("Tekeninglocatie", "U moet eerst een locatie selecteren, door een plek op de kaart ingedrukt te houden met uw vinger.", "Ok");
                nextClicked = false;
            }
        }

        private async void FollowNumber_Clicked(object sender, EventArgs e)
        {
            if (followNumberClicked)
            {
                return;
            }
            followNumberClicked = true;

            // The page receives the same Global and ImageModel objects as this page.
            followNumberPage = new FollowNumberPage
            {
                Global = Global,
                ImageModel = this.ImageModel
            };

            followNumberPage.Disappearing += (sender2, e2) =>
            {
                followNumberPage = null;
                followNumberClicked = false;
            };

            await Navigation.PushAsync(followNumberPage);
        }

        async void AbsoluteLayout_Tapped(System.Object sender, MR.Gestures.TapEventArgs e)
        {
            if (pointClicked)
            {
                return;
            }
            pointClicked = true;

            // Asks the frames container which marker frames lie under the tap centre.
            var framesClick = framesContainer.GetFrameFromXy(e.Center);

            // Any frames in the tapped cord?
            if (framesClick != null && framesClick.Count > 0)
            {
                // prompt if there is more than one frame
                if (framesClick.Count > 1)
                {
                    // get all ids
                    var ids = new List<string>();

                    // The ids list keeps the order of framesClick, so the index of the chosen text
                    // maps back to the right frame. If two frames share a follow number, IndexOf
                    // resolves to the first of them.
                    foreach (var clickedFrame in framesClick)
                    {
                        ids.Add(clickedFrame.ClassId);
                    }

                    // Shown on the application's main page. It returns the text of the pressed
                    // button, "Annuleren" for cancel, or nothing when dismissed.
                    string action = await Application.Current.MainPage.DisplayActionSheet("Kies sparing", "Annuleren", null, ids.ToArray());

                    // cancelled?
                    if (string.IsNullOrWhiteSpace(action))
                    {
                        pointClicked = false;
                        return;
                    }

                    if (action == "Annuleren")
                    {
                        pointClicked = false;
                        return;
                    }

                    // what index was chosen?
                    var index = ids.IndexOf(action);

                    // get the frame by instance
                    var frame = framesClick[index];

                    await ChooseFrame(frame);
                }
                else
                {
                    var frame = framesClick[0];
                    await ChooseFrame(frame);
                }
            }
            // Clearing runs after ChooseFrame has pushed or awaited its page, so taps are accepted
            // again once navigation has been started.
            pointClicked = false;
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            if (backed)
            {
                return;
            }
            // Once set, the flag is never cleared on this instance, so further taps cannot pop a
            // second page. PopAsync is not awaited.
            backed = true;

            Navigation.PopAsync();
        }

        /// <summary>
        /// An empty ClassId does nothing. Otherwise the follow number is parsed with
        /// Convert.ToInt32, the record is loaded for the chosen project and made the page's Global
        /// as an existing-point inspection, and it is saved before navigating.
        /// </summary>
        private async Task ChooseFrame(Frame frame)
        {
            if (!String.IsNullOrWhiteSpace(frame.ClassId))
            {
                Global Global = GlobalRepository.GetControlePointWithFollowNumber(Convert.ToInt32(frame.ClassId), ApiClient.ChosenProject);

                // The local variable and this.Global refer to the same object from here on, so the
                // fields set below are also seen by the IsEdited check.
                this.Global = Global;
                this.Global.Section = Section.Inspection;
                this.Global.InspectionType = InspectionType.WithoutBarcodeAndExistingPoint;
                this.Global.ImageModel_Id = this.ImageModel.Id;

                GlobalRepository.InsertOrUpdateGlobal(this.Global);

                // Edited records go to the before-photo page. Others go through
                // showReparationStatus, which may itself end on the before-photo page when no
                // image exists.
                if (Global.IsEdited)
                {
                    photoBeforePage = new PhotoBeforePage()
                    {
                        Global = Global
                    };
                    photoBeforePage.Disappearing += (sender2, e2) =>
                    {
                        photoBeforePage = null;
                        pointClicked = false;
                    };

                    await Navigation.PushAsync(photoBeforePage);
                }
                else
                {
                    await showReparationStatus();
                }
            }
        }

        /// <summary>
        /// Opens the repair status page when an after or before photo path is found, or when a
        /// before path is already stored. Otherwise it opens the before-photo page. Both pages
        /// clear nextClicked when they disappear.
        /// </summary>
        private async Task showReparationStatus()
        {
            var stringImage = await getImage();

            if (!String.IsNullOrWhiteSpace(stringImage) || !String.IsNullOrWhiteSpace(Global.VoorPath))
            {
                // ImageString may be empty here when only VoorPath is set.
                reparationStatusPage = new ReparationStatusPage
                {
                    Global = Global,
                    ImageString = stringImage
                };

                reparationStatusPage.Disappearing += (sender2, e2) =>
                {
                    reparationStatusPage = null;
                    nextClicked = false;
                };

                await Navigation.PushAsync(reparationStatusPage);
            }
            else
            {
                photoBeforePage = new PhotoBeforePage()
                {
                    Global = Global
                };
                photoBeforePage.Disappearing += (sender2, e2) =>
                {
                    photoBeforePage = null;
                    nextClicked = false;
                };

                await Navigation.PushAsync(photoBeforePage);
            }
        }

        /// <summary>
        /// Prefers the after photo and falls back to the before photo only when AfterId is not
        /// above zero. A missing after photo does not fall back. It returns an empty string when
        /// neither id is set or when both lookup and save give no name.
        /// </summary>
        private async Task<string> getImage()
        {
            var image = "";
            if (Global.AfterId > 0)
            {
                image = ImageService.GetPhotoById(Global.AfterId);

                if (String.IsNullOrWhiteSpace(image))
                {
                    // The file name is the photo id, "after" and a yyyyMMddHHmmss timestamp, so
                    // repeated saves of one photo get distinct names.
                    var filename = string.Format("{0}_after_{1}.jpg", Global.AfterId, DateTime.Now.ToString("yyyyMMddHHmmss"));
                    var picResult = await ImageService.SaveAndGetPhotoById(Global.AfterId, filename);

                    if (!String.IsNullOrWhiteSpace(picResult))
                    {
                        // ImageService returns a bare file name, which is joined to the app data
                        // folder's projectimages directory to form a full path.
                        image = FileSystem.AppDataDirectory + "/projectimages/" + picResult;
                    }
                }
            }
            else if (Global.VoorId > 0)
            {
                image = ImageService.GetPhotoById(Global.VoorId);

                if (String.IsNullOrWhiteSpace(image))
                {
                    // Same naming as the after photo, with "before" in the middle.
                    var filename = string.Format("{0}_before_{1}.jpg", Global.VoorId, DateTime.Now.ToString("yyyyMMddHHmmss"));
                    var picResult = await ImageService.SaveAndGetPhotoById(Global.VoorId, filename);

                    if (!String.IsNullOrWhiteSpace(picResult))
                    {
                        image = FileSystem.AppDataDirectory + "/projectimages/" + picResult;
                    }
                }
            }

            return image;
        }

		/// <summary>
		/// Empty; finishing a zoom does not change any page state.
		/// </summary>
		void PinchToZoomContainer_ZoomFinished(System.Object sender, double e)
		{
		}
	}
}
