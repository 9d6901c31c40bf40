/*
 * Lists the reports stored locally that have not been sent yet, split by IsReadyToSend into a
 * ready group and a not-ready group, and shows one group depending on ShowReadyItems. OnAppearing
 * builds both lists from GlobalRepository, but only when ApiClient has a chosen project and
 * responsible; otherwise it pushes ProjectPage. Tapping a ready report sends it, while tapping a
 * not-ready report opens ScanPage or MapPage so it can be completed. After a send, delete or
 * send-all, the page replaces itself with a new instance in the same mode, which rebuilds the
 * lists.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages {
	public partial class SendListOverviewPage : global::Xamarin.Forms.ContentPage {
		private bool backed;
		/// <summary>
		/// Set on the first tap and cleared only when a pushed ScanPage or MapPage disappears; the
		/// send branch replaces the page instead of clearing it.
		/// </summary>
		private bool itemSelected;
		private bool sendAllClicked;

		public SendListOverviewPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Selects the list, the heading and whether the send-all button can show, and is copied
		/// into every replacement page.
		/// </summary>
		public bool ShowReadyItems { get; set; }

		protected override void OnAppearing()
		{
			var readyItems = new System.Collections.Generic.List<Models.Report>();
			var notReadyItems = new System.Collections.Generic.List<Models.Report>();

			var items = Repositories.GlobalRepository.GetAllNotSent();

			if (items.Count > 0) {
				// A project number of 0 or a blank name counts as not chosen; ProjectPage is
				// pushed and both lists stay empty.
				if (Api.ApiClient.ChosenProjectNumber == 0 || Api.ApiClient.ChosenResponsibleNumber == 0 ||
					string.IsNullOrWhiteSpace(Api.ApiClient.ChosenProject) ||
					string.IsNullOrWhiteSpace(Api.ApiClient.ChosenResponsible)) {
					Navigation.PushAsync(new ProjectPage());
				} else {
					foreach (var item in items) {
						if (item.IsReadyToSend) {
							readyItems.Add(new Models.Report() {
								Date = item.Modified.ToString("dd MMM yyyy HH:mm"),
								Section = Helpers.SendListHelper.GetSectionName(item),
								Model = item,
								SyncState = item.SyncState
							});
						} else {
							notReadyItems.Add(new Models.Report() {
								Date = item.Modified.ToString("dd MMM yyyy HH:mm"),
								Section = Helpers.SendListHelper.GetSectionName(item),
								Model = item,
								SyncState = item.SyncState
							});
						}
					}
				}
			}

			Device.BeginInvokeOnMainThread(() => {
				// The button is only switched on here, and only in ready mode when at least one
				// report is ready.
				if (readyItems.Count > 0 && ShowReadyItems)
					sendAllButton.IsVisible = true;

				if (ShowReadyItems) {
					itemsLabel.Text = "Volledig ingevulde meldingen";
					ItemList.ItemsSource = readyItems;
				} else {
					itemsLabel.Text = "Niet volledig ingevulde meldingen";
					ItemList.ItemsSource = notReadyItems;
				}

				// Removed first, so the handler is subscribed once however often the page appears.
				ItemList.ItemTapped -= ItemList_ItemTapped;
				ItemList.ItemTapped += ItemList_ItemTapped;
			});
		}

		private void back_Clicked(object sender, EventArgs e)
		{
			// Ignores repeated back taps so PopAsync runs once per page instance.
			if (backed)
				return;

			backed = true;

			Navigation.PopAsync();
		}

		private async void ItemList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (itemSelected)
				return;

			itemSelected = true;

			var selectedReport = (Models.Report) e.Item;

			// The row's Model is cast to Global, so a Model of any other type throws
			// InvalidCastException here.
			var global = (Models.Global) selectedReport.Model;

			if (ShowReadyItems) {
				if (await Api.ApiClient.IsConnectionAvailable()) {
					if (await Helpers.ReportHelper.SendReport(selectedReport)) {
						await DisplayAlert("Verstuurd", "De melding is verstuurd.", "Ok");
						// Whatever the outcome, the page is swapped for a fresh instance so
						// OnAppearing reloads what is still unsent.
						Navigation.InsertPageBefore(new SendListOverviewPage {ShowReadyItems = ShowReadyItems}, this);
						await Navigation.PopAsync();
					} else {
						await DisplayAlert("Niet verstuurd", "Er is een onverwachte fout opgetreden.", "Ok");
						Navigation.InsertPageBefore(new SendListOverviewPage {ShowReadyItems = ShowReadyItems}, this);
						await Navigation.PopAsync();
					}
				} else {
					await DisplayAlert("Geen netwerk", "Er is geen internetverbinding. Maak verbinding met een netwerk en probeer het opnieuw.", "Ok");
					Navigation.InsertPageBefore(new SendListOverviewPage {ShowReadyItems = ShowReadyItems}, this);
					await Navigation.PopAsync();
				}
			} else {
				// Reports with an undefined section or inspection type, and inspections that
				// already have a barcode, go to ScanPage; all others go to MapPage.
				if (global.Section == Models.Section.Undefined || global.InspectionType == Models.InspectionType.Undefined) {
					Device.BeginInvokeOnMainThread(async () => {
						var scanPage = new ScanPage {
							Global = global
						};

						// Clearing the flag when the pushed page goes away lets the list accept
						// taps again on return.
						scanPage.Disappearing += (sender2, e2) => { itemSelected = false; };

						await Navigation.PushAsync(scanPage);
					});
				} else if (global.Section == Models.Section.Inspection && !string.IsNullOrWhiteSpace(global.BarCode)) {
					Device.BeginInvokeOnMainThread(async () => {
						var scanPage = new ScanPage {
							Global = global
						};

						scanPage.Disappearing += (sender2, e2) => { itemSelected = false; };

						await Navigation.PushAsync(scanPage);
					});
				} else {
					var imageModel = Repositories.ImageRepository.GetWithId(global.ImageModel_Id);

					Device.BeginInvokeOnMainThread(async () => {
						var mapPage = new MapPage {
							Global = global,
							ImageModel = imageModel
						};

						mapPage.Disappearing += (sender2, e2) => { itemSelected = false; };

						await Navigation.PushAsync(mapPage);
					});
				}
			}
		}

		private async void Delete_Clicked(object sender, EventArgs e)
		{
			if (await DisplayAlert("Weet u het zeker?", "Weet u zeker dat u deze melding definitief wilt verwijderen?", "Ja", "Terug")) {
				// The delete button's binding context is the Report row it sits in, which
				// identifies the report to remove.
				var selectedItem = (Models.Report) ((Button) sender).BindingContext;

				await Helpers.ReportHelper.DeleteSelectedReport((Models.Global) selectedItem.Model);
				Navigation.InsertPageBefore(new SendListOverviewPage {ShowReadyItems = ShowReadyItems}, this);
				await Navigation.PopAsync();
			}
		}

		private async void Send_All(object sender, EventArgs e)
		{
			if (sendAllClicked)
				return;

			sendAllClicked = true;

			if (await Api.ApiClient.IsConnectionAvailable()) {
				// Counts failures, not successes: with three ready reports and one failed send,
				// count is 1 and the partial-failure alert is shown.
				var count = 0;
				// Reloads the ready reports from the repository rather than using the displayed
				// list, and wraps each one in a Report with only Model set.
				var items = Repositories.GlobalRepository.GetAllReadyToSend();

				foreach (var item in items) {
					if (!await Helpers.ReportHelper.SendReport(new Models.Report {
						Model = item
					}))
						count++;
				}

				if (count > 0) {
					await DisplayAlert("Niet alles verzonden", "Niet alle meldingen zijn met succes verzonden, deze staan nog in de verzendlijst.",
						"Ok");
					Navigation.InsertPageBefore(new SendListOverviewPage {ShowReadyItems = ShowReadyItems}, this);
					await Navigation.PopAsync();
				} else {
					await DisplayAlert("Gelukt!", "Alle meldingen zijn verzonden.", "Ok");
					Navigation.InsertPageBefore(new SendListOverviewPage {ShowReadyItems = ShowReadyItems}, this);
					await Navigation.PopAsync();
				}
			} else {
				await DisplayAlert("Geen netwerk", "Er is geen netwerk beschikbaar. De meldingen zijn niet verzonden.", "Ok");
				// sendAllClicked is never cleared; each outcome replaces the page, and the new
				// instance starts with the flag false.
				Navigation.InsertPageBefore(new SendListOverviewPage {ShowReadyItems = ShowReadyItems}, this);
				await Navigation.PopAsync();
			}
		}
	}
}
