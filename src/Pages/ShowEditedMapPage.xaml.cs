/*
 * Shows the edited image for the point whose id is in Global.EditedTekeningId, and lets the user
 * open an editor, go back, or move on to choosing a status. OnAppearing picks an image source in
 * this order: a photo ImageService already returns for the id, then a path already held in
 * Global.EditedImagePath, then, when online, a downloaded copy saved under the app data folder's
 * projectimages directory. Each child-page field is set when its page is pushed and cleared by
 * that page's Disappearing handler, so Send_Clicked and EditImage_Clicked can skip a tap while
 * their own page is still showing. Global must be assigned before the page appears, because every
 * handler reads it.
 */
#pragma warning disable 1591

namespace JalmeRio.Pages {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class ShowEditedMapPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Non-null while an EditImagePage pushed from this page is showing, which makes
        /// EditImage_Clicked ignore further taps.
        /// </summary>
        private global::JalmeRio.Pages.EditImagePage editImagePage;
        
        /// <summary>
        /// Set on the first back tap and never reset, so a second tap during PopAsync does not pop
        /// another page.
        /// </summary>
        private bool backed;
        
        /// <summary>
        /// Written by OnAppearing, EditImage_Clicked and Send_Clicked, but only Send_Clicked checks
        /// it before pushing.
        /// </summary>
        private global::JalmeRio.Pages.ChooseStatusPage chooseStatusPage;
        
        /// <summary>
        /// Stays true for this page instance's lifetime, so the offline alert and redirect happen
        /// only on the first offline appearance.
        /// </summary>
        private bool offlineStatusShown;
        
        public ShowEditedMapPage() {
            this.InitializeComponent();
        }
        public global::JalmeRio.Models.Global Global { get; set; }
        
        /// <summary>
        /// Runs every time the page becomes visible, including on return from a child page, so the
        /// image lookup repeats each time; an id of zero or below skips loading entirely.
        /// </summary>
        protected async override void OnAppearing() {
            if (this.Global.EditedTekeningId > 0) {
                string photo = global::JalmeRio.Services.ImageService.GetPhotoById(this.Global.EditedTekeningId);
                if (!string.IsNullOrWhiteSpace(photo)) {
                    // Storing the found photo in Global lets EditImage_Clicked open the editor
                    // without another lookup.
                    this.Global.EditedImagePath = photo;
                    global::Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate {
                        this.editedImage.Source = photo;
                    });
                }
                else {
                    if (!string.IsNullOrWhiteSpace(this.Global.EditedImagePath)) {
                        global::Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate {
                            this.editedImage.Source = this.Global.EditedImagePath;
                        });
                    }
                    else {
                        if (await global::JalmeRio.Api.ApiClient.IsConnectionAvailable()) {
                            if (this.Global.EditedTekeningId > 0) {
                                // Joins the id, "_edited_", a 14-digit yyyyMMddHHmmss stamp and
                                // ".jpg", so id 42 gives "42_edited_" plus the stamp plus ".jpg";
                                // downloads made in different seconds get distinct names.
                                string file = Global.EditedTekeningId.ToString() + "_edited_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
                                string path = await global::JalmeRio.Services.ImageService.SaveAndGetPhotoById(this.Global.EditedTekeningId, file);
                                if (!string.IsNullOrWhiteSpace(path)) {
                                    // The returned value is joined with "/projectimages/" onto the
                                    // app data directory to form a full path; an empty result
                                    // leaves the image unset and Global unchanged.
                                    string filepath = global::Xamarin.Essentials.FileSystem.AppDataDirectory + "/projectimages/" + path;
                                    this.Global.EditedImagePath = filepath;
                                    global::Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate {
                                        this.editedImage.Source = filepath;
                                    });
                                }
                            }
                            else {
                                await this.DisplayAlert("Geen afbeelding gevonden", "Er is geen aangepaste afbeelding gevonden voor dit punt.", "Ok");
                                this.chooseStatusPage = new global::JalmeRio.Pages.ChooseStatusPage() {
                                        Global = Global};
                                this.chooseStatusPage.Disappearing += delegate(object sender2, EventArgs e2) {
                                    this.chooseStatusPage = null;
                                };
                                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(async delegate {
                                    await this.Navigation.PushAsync(this.chooseStatusPage);
                                });
                            }
                        }
                        else if (!this.offlineStatusShown) {
                            // Without a network the user is sent on to choosing a status rather
                            // than left on an empty image, once; coming back from there stays here.
                            this.offlineStatusShown = true;
                            await this.DisplayAlert("Geen netwerk", "De afbeelding kon niet geladen worden, omdat er geen netwerkverbinding is.", "Ok");
                            this.chooseStatusPage = new global::JalmeRio.Pages.ChooseStatusPage() {
                                    Global = Global};
                            this.chooseStatusPage.Disappearing += delegate(object sender2, EventArgs e2) {
                                this.chooseStatusPage = null;
                            };
                            global::Xamarin.Forms.Device.BeginInvokeOnMainThread(async delegate {
                                await this.Navigation.PushAsync(this.chooseStatusPage);
                            });
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Opens the editor only when Global already holds an image path; otherwise it shows the
        /// not-found alert and pushes the status page instead.
        /// </summary>
        private void EditImage_Clicked(object sender, EventArgs e) {
            if (this.editImagePage != null) {
                return;
            }
            if (!string.IsNullOrWhiteSpace(Global.EditedImagePath)) {
                this.editImagePage = new global::JalmeRio.Pages.EditImagePage() {
                        Global = Global};
                this.editImagePage.Disappearing += delegate(object sender2, EventArgs e2) {
                    this.editImagePage = null;
                };
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(async delegate {
                    await this.Navigation.PushAsync(this.editImagePage);
                });
            }
            else {
                this.DisplayAlert("Geen afbeelding gevonden", "Er is geen aangepaste afbeelding gevonden voor dit punt.", "Ok");
                this.chooseStatusPage = new global::JalmeRio.Pages.ChooseStatusPage() {
                        Global = Global};
                this.chooseStatusPage.Disappearing += delegate(object sender2, EventArgs e2) {
                    this.chooseStatusPage = null;
                };
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(async delegate {
                    await this.Navigation.PushAsync(this.chooseStatusPage);
                });
            }
        }
        
        /// <summary>
        /// Pops this page off the navigation stack, at most once per page instance.
        /// </summary>
        private async void Back_Clicked(object sender, EventArgs e) {
            if (!this.backed) {
                this.backed = true;
                await Navigation.PopAsync();
            }
        }
        
        /// <summary>
        /// Returns early while a status page pushed from any of the three places in this class is
        /// still showing, since all of them store it in the same field.
        /// </summary>
        private void Send_Clicked(object sender, EventArgs e) {
            if (this.chooseStatusPage != null) {
                return;
            }
            this.chooseStatusPage = new global::JalmeRio.Pages.ChooseStatusPage() {
                    Global = Global};
            this.chooseStatusPage.Disappearing += delegate(object sender2, EventArgs e2) {
                this.chooseStatusPage = null;
            };
            global::Xamarin.Forms.Device.BeginInvokeOnMainThread(async delegate {
                await this.Navigation.PushAsync(this.chooseStatusPage);
            });
        }
    }
}

#pragma warning restore 1591
