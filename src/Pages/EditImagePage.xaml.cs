/*
 * Shows a project image in an image editor and saves edits through a platform `IEditor` service.
 * `OnAppearing` picks the image from the shared `Global` object, preferring an edited path over
 * the original, and for one inspection case fetches a stored photo locally or by download. Custom
 * toolbar items call `editor.Reset` and `editor.Save`, which raise `BeginReset` and `ImageSaving`.
 * Saving writes the file, stores its path in `Global` and any matching `ProjectImage`, then opens
 * a follow-up page. `Global` must be set before the page appears and is persisted when it
 * disappears.
 */
using System;
using JalmeRio.Api;
using JalmeRio.Interfaces;
using JalmeRio.Models;
using JalmeRio.Repositories;
using JalmeRio.Services;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditImagePage : ContentPage
	{
		public Global Global { get; set; }

		/// <summary>
		/// Set only when a stored edited photo is found locally in `OnAppearing`; a save then opens
		/// `ChooseStatusPage` instead of `PhotoBeforePage`.
		/// </summary>
		private bool previouslyEdited;
		private ChooseStatusPage chooseStatusPage;
		private PhotoBeforePage photoBeforePage;

		public EditImagePage ()
		{
			InitializeComponent ();

			editor.ImageSaving += Editor_ImageSaving;
			editor.BeginReset += Editor_BeginReset;
			editor.ToolbarSettings.ToolbarItemSelected += ToolbarSettings_ToolbarItemSelected;
			
			// Built-in reset and save are hidden so that the "CustomSave" and "CustomReset" items
			// added below are used instead.
			editor.SetToolbarItemVisibility("reset,save", false);
			
			editor.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem { Name = "CustomSave", Text = "Opslaan" });
			editor.ToolbarSettings.ToolbarItems.Add(new HeaderToolbarItem { Name = "CustomReset", Text = "Reset" });
		}

		protected override void OnDisappearing()
		{
			GlobalRepository.InsertOrUpdateGlobal(Global);
		}

		protected override async void OnAppearing()
		{
			if (Global.Section == Section.Inspection)
			{
				if (Global.InspectionType == InspectionType.WithoutBarcodeAndExistingPoint)
				{
					// With a tekening id, a saved edit path is used first, then a locally stored
					// photo, then a download when a connection is available; otherwise the user is
					// told no image was found.
					if (Global.EditedTekeningId > 0)
					{
						if (!string.IsNullOrWhiteSpace(Global.EditedImagePath))
						{
							editor.Source = Global.EditedImagePath;
						}
						else
						{
							string image = ImageService.GetPhotoById(Global.EditedTekeningId);
							if (!string.IsNullOrWhiteSpace(image))
							{
								previouslyEdited = true;
								Device.BeginInvokeOnMainThread(() => { editor.Source = image; });
								Global.EditedImagePath = image;
							} else if (await ApiClient.IsConnectionAvailable())
							{
								// The name is the tekening id, then "_edited_", then a
								// yyyyMMddHHmmss timestamp.
								string filename = Global.EditedTekeningId + "_edited_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
								string newPath = await ImageService.SaveAndGetPhotoById(Global.EditedTekeningId, filename);
								if (!string.IsNullOrWhiteSpace(newPath))
								{
									string filePath = FileSystem.AppDataDirectory + "/projectimages/" + newPath;
									Device.BeginInvokeOnMainThread(() => { editor.Source = filePath; });
									// The downloaded path goes into `VoorPath`, not
									// `EditedImagePath`, and `previouslyEdited` stays false.
									Global.VoorPath = filePath;
								}
								else
								{
									await DisplayAlert("Geen afbeelding gevonden", "Er is geen aangepaste afbeelding gevonden voor dit punt.", "Ok");
								}
							}
							else
							{
								await DisplayAlert("Geen afbeelding gevonden", "Er kon geen aangepaste foto gevonden worden.", "Ok");
							}
						}
					}
					else
					{
						if(!string.IsNullOrWhiteSpace(Global.EditedImagePath))
						{
							editor.Source = Global.EditedImagePath;
						}
						else
						{
							editor.Source = Global.OriginalImagePath;
						}
					}
					
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(Global.EditedImagePath))
					{
						editor.Source = Global.EditedImagePath;
						return;
					}
					
					editor.Source = Global.OriginalImagePath;
				}
			}
			else
			{
				if(!string.IsNullOrWhiteSpace(Global.EditedImagePath))
				{
					editor.Source = Global.EditedImagePath;
					return;
				}
				
				editor.Source = Global.OriginalImagePath;
			}
		}

		private void ToolbarSettings_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e)
		{
			string toolbarItemName = e.ToolbarItem.Name;
			
			if (toolbarItemName == "CustomReset")
			{
				editor.Reset();
			}
			else if (toolbarItemName == "CustomSave")
			{
				editor.Save();
			}
			
		}

		/// <summary>
		/// Stops `back_Clicked` from popping the page twice on repeated taps.
		/// </summary>
		private bool backed = false;
		
		private async void Editor_ImageSaving(object sender, ImageSavingEventArgs args)
		{
			
			
			// Don't allow to save another time while photoBeforePage is open
			if (photoBeforePage != null)
			{
				return;
			}

			// Cancels the editor's own save so the stream is written through `IEditor` instead.
			args.Cancel = true;
			string filename = Global.EditedTekeningId + "_edited_" + System.DateTime.Now.ToString("ddMMyyyyHHmmss") + ".jpg";
			Global.EditedImagePath = await DependencyService.Get<IEditor>().SaveImage(filename, args.Stream);
			GlobalRepository.InsertOrUpdateGlobal(Global);
			// The `ProjectImage` with this API id, if present, is pointed at the edited file.
			ProjectImage projectImage = ProjectImageRepository.GetWithApiId(Global.EditedTekeningId);
			if (projectImage != null)
			{
				projectImage.Path = Global.EditedImagePath;
				ProjectImageRepository.Add(projectImage);
			}

			if (!previouslyEdited)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					photoBeforePage = new PhotoBeforePage { Global = Global };
					await Navigation.PushAsync(photoBeforePage);

					// Clearing the reference when the page closes lets the guard above allow
					// saving again.
					photoBeforePage.Disappearing += (sender2, e2) => { photoBeforePage = null; };
				});
			}
			else
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					chooseStatusPage = new ChooseStatusPage { Global = Global };
					await Navigation.PushAsync(chooseStatusPage);
					
					chooseStatusPage.Disappearing += (sender2, e2) => { chooseStatusPage = null; };
				});
			}
		}

		private void Editor_BeginReset(object sender, BeginResetEventArgs args)
		{
			// Reset restores the original and blanks `EditedImagePath`, so the next `OnAppearing`
			// loads the original; without an original, the edited image is reloaded.
			args.Cancel = false;

			if (!string.IsNullOrWhiteSpace(Global.OriginalImagePath))
			{
				editor.Source = Global.OriginalImagePath;
				Global.EditedImagePath = "";
			}
			else
			{
				editor.Source = Global.EditedImagePath;
			}
		}

		private async void back_Clicked(object sender, EventArgs e)
		{
			if (backed)
			{
				return;
			}

			backed = true;
			await Navigation.PopAsync();
		}
	}
}
