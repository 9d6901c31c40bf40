/*
 * Lets the user pick a project and then a responsible before the dashboard opens. OnAppearing
 * fills the project picker from the local repository, and its change handler refills the
 * responsible picker for that project. Both handlers store the chosen names and ids in static
 * ApiClient properties that later pages read. NextButton_Clicked checks the ticket entry, may
 * download missing photos for the project's records inside one database transaction, and then
 * pushes a single Dashboard instance.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalmeRio.Api;
using System.Collections.Generic;
using JalmeRio.Models;
using JalmeRio.Services;
using JalmeRio.Helpers;
using JalmeRio.Repositories;

namespace JalmeRio.Pages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProjectPage : ContentPage {

		/// <summary>
		/// Non-null while a push is under way or the dashboard is showing; its Disappearing handler
		/// sets it back to null so the button works again.
		/// </summary>
		private Dashboard dashboard;

		public Global Global { get; set; }

		public ProjectPage () {
			InitializeComponent ();
		}

		protected override void OnAppearing() {

			ApiClient.LastAddedGlobal = null;

			// Returning from the dashboard fires OnAppearing again; filled pickers and their handlers
			// are kept with the choices made.
			if (projectPicker.Items.Count > 0) {
				return;
			}

			// Both dictionaries are captured by the handlers below and map picker index to id
			// through their key order, with key 0 as the placeholder.
			var projectDict = new Dictionary<int, string>();
			var responsibleDict = new Dictionary<int, string>();

			var projects = ProjectRepository.GetAll();

			if (projects.Count < 1) {
				DisplayAlert("Geen projecten", "Er zijn geen projecten aan dit account gekoppeld.", "Ok");
				ApiClient.ResetProps();
				CleanUpHelper.CleanUp();
				Navigation.PopToRootAsync();
			}

			// Index 0 in either picker means no choice yet. A project Api_Id of 0, or a repeated
			// id, would make Dictionary.Add throw.
			projectDict.Add(0, "Selecteer een project");

			foreach (var project in projects) {
				projectDict.Add(project.Api_Id, project.Naam);
			}

			// Items are added in the dictionary's order, so picker index 1 is the first project
			// and Keys.ElementAt(1) is its id.
			foreach (var project in projectDict.Values) {
				projectPicker.Items.Add(project);
			}

			projectPicker.SelectedIndex = 0;

			projectPickerLabel.IsVisible = true;
			projectPicker.IsVisible = true;

			// Each project change hides the responsible picker and the next button, so a
			// responsible chosen for another project is never kept.
			projectPicker.SelectedIndexChanged += (s, e) => {
				nextButton.IsVisible = false;

				responsiblePickerLabel.IsVisible = false;
				responsiblePicker.IsVisible = false;

				responsiblePicker.Items.Clear();
				responsibleDict.Clear();

				if (projectPicker.SelectedIndex == 0) {
					ticketlabel.IsVisible = false;
					ticketentry.IsVisible = false;
					return;
				}

				var tempPickerValue = projectPicker.Items[projectPicker.SelectedIndex].ToString();

				// The picker items follow the dictionary's order, so the id is found at the same index
				// even when two projects share a name.
				var tempNumber = projectDict.Keys.ElementAt(projectPicker.SelectedIndex);

				ApiClient.ChosenProjectNumber = tempNumber;
				ApiClient.ChosenProject = tempPickerValue;

				ticketlabel.IsVisible = true;
				ticketentry.IsVisible = true;

				var project = ProjectRepository.Get(tempNumber);

				if (project == null) {
					return;
				}

				// NextButton_Clicked reads this flag to decide whether a blank ticket entry blocks
				// going on.
				ApiClient.TicketRequired = project.TicketReq;

				responsibleDict.Add(0, "Selecteer een verantwoordelijke");

				var responsibles = ResponsibleRepository.GetAllWithProject(project.Api_Id);

				if (responsibles.Count  < 1) {

					DisplayAlert("Geen verantwoordelijken", "Er zijn geen verantwoordelijken aan dit account gekoppeld.", "Ok");
					ApiClient.ResetProps();
					CleanUpHelper.CleanUp();
					Navigation.PopToRootAsync();
				}

				foreach (var responsible in responsibles) {
					responsibleDict.Add(responsible.Api_Id, responsible.Naam);
				}

				foreach (var responsible in responsibleDict.Values) {
					responsiblePicker.Items.Add(responsible);
				}

				responsiblePickerLabel.IsVisible = true;
				responsiblePicker.IsVisible = true;
				// Setting the index to 0 raises the responsible handler, which keeps the next
				// button hidden until a real responsible is picked.
				responsiblePicker.SelectedIndex = 0;
			};

			responsiblePicker.SelectedIndexChanged += (s, e) => {

				// An index of -1 means no item is selected, for example after the items are
				// cleared.
				if (responsiblePicker.SelectedIndex == -1) {
					nextButton.IsVisible = false;
					return;
				}

				if (responsiblePicker.SelectedIndex == 0) {
					nextButton.IsVisible = false;
					return;
				}

				var tempPickerValue = responsiblePicker.Items[responsiblePicker.SelectedIndex].ToString();

				// Uses the same index-to-key mapping as the project picker, so index 2 gives the
				// second responsible's Api_Id.
				var tempNumber = responsibleDict.Keys.ElementAt(responsiblePicker.SelectedIndex);

				ApiClient.ChosenResponsible = tempPickerValue;
				ApiClient.ChosenResponsibleNumber = tempNumber;
				nextButton.IsVisible = true;
			};
		}

		private async void NextButton_Clicked(object sender, EventArgs e)
		{
			if (dashboard != null) {
				return;
			}

			// Set before the awaits below, so a second tap meanwhile is ignored.
			dashboard = new Dashboard();
			dashboard.Disappearing += (sender2, e2) => {
				dashboard = null;
			};

			// A non-blank entry is stored whether or not a ticket is required. A blank entry is
			// refused only when one is required, and dashboard is then cleared so a later tap can
			// try again.
			if (ApiClient.TicketRequired) {
				if (!String.IsNullOrWhiteSpace(ticketentry.Text)) {
					ApiClient.TicketNumber = ticketentry.Text;
				}
				else {
					await DisplayAlert("Geen Servicenummer opgegeven", "Het servicenummer is verplicht voor dit project.", "Ok");
					dashboard = null;
					return;
				}
			}
			else {
				if (!String.IsNullOrWhiteSpace(ticketentry.Text)) {
					ApiClient.TicketNumber = ticketentry.Text;
				}
			}

			// The photo sync is only offered when online. Declining it, or being offline, still
			// leads to the dashboard.
			if (await ApiClient.IsConnectionAvailable()) {
				if (await DisplayAlert("Afbeeldingen synchroniseren?", "Dit wordt aangeraden om offline te kunnen werken.", "Ja", "Nee")) {
					Device.BeginInvokeOnMainThread(() => {
						this.projectimagelabel.IsVisible = true;
					});
					var projectImages = new List<ProjectImage>();

					// The records are looked up by the chosen project's name rather than its id.
					var globals = GlobalRepository.GetAllWithProject(ApiClient.ChosenProject);

					// All downloads share this one transaction. It is committed after the loop
					// even when a download ended it early.
					App.Database.Connection.BeginTransaction();

					try {
						foreach (var controle in globals) {

							// For each of the three photo ids, a positive id with no local photo
							// is downloaded and saved as the id, a kind tag and the current time
							// in yyyyMMddHHmmss form, plus .jpg.
							if ((controle.VoorId > 0 && String.IsNullOrWhiteSpace(ImageService.GetPhotoById(controle.VoorId)))) {
								var before = controle.VoorId.ToString() + "_before_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
								await ImageService.SaveAndGetPhotoById(controle.VoorId, before);
							}

							if ((controle.AfterId > 0 && String.IsNullOrWhiteSpace(ImageService.GetPhotoById(controle.AfterId)))) {
								var after = controle.AfterId.ToString() + "_after_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
								await ImageService.SaveAndGetPhotoById(controle.AfterId, after);
							}

							if ((controle.EditedTekeningId > 0 && String.IsNullOrWhiteSpace(ImageService.GetPhotoById(controle.EditedTekeningId)))) {
								var edited = controle.EditedTekeningId.ToString() + "_edited_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
								await ImageService.SaveAndGetPhotoById(controle.EditedTekeningId, edited);
							}
						}
					}
					catch (Exception) {
						// A download that fails (the connection is lost) ends the photo sync; the
						// photos fetched so far are kept and the user goes on to the dashboard.
					}

					App.Database.Connection.Commit();
				}
			}

			// Pushes the instance created at the top of this method, which the Disappearing
			// handler later releases.
			await Navigation.PushAsync(dashboard);
		}
	}
}
