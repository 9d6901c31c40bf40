/*
 * Lets the user pick an inspection status, writes the matching InspectionStatus, Maatregel,
 * Afwijking and sometimes Opmerking values onto the shared Global object, then moves to the next
 * page. OnAppearing restores the picker from Global.InspectionStatus, and that change runs the
 * picker handler, which re-applies the values for that status. Global is saved through
 * GlobalRepository when the next button is pressed and each time the page disappears. Global must
 * be assigned before the page appears, because OnAppearing reads it.
 */
using System;
using JalmeRio.Models;
using JalmeRio.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChooseStatusPage : ContentPage
	{
		/// <summary>
		/// Besides holding the pushed page, a non-null field marks a push still in progress and
		/// blocks further presses.
		/// </summary>
		PhotoAfterPage photoAfterPage;
		ExtraInfoPage extraInfoPage;

		/// <summary>
		/// Set on the first back press and never reset, so this page is popped at most once.
		/// </summary>
		bool backed;

		public ChooseStatusPage()
		{
			InitializeComponent();
			// Indexes map 0 to not started, 1 to started, 2 to Ready, 3 to Checked and 4 to
			// waiting for report; cases 0 to 2 leave Opmerking as it was.
			statusPicker.SelectedIndexChanged += (sender, e) => 
			{
				switch (statusPicker.SelectedIndex)
				{
					case 0:
						nextButton.IsVisible = true;
						Global.InspectionStatus = InspectionStatus.ReparationNeededAndNotStarted;
						Global.Maatregel = 0;
						Global.Afwijking = 1;
						break;
					case 1:
						nextButton.IsVisible = true;
						Global.InspectionStatus = InspectionStatus.ReparationNeededAndStarted;
						Global.Maatregel = 0;
						Global.Afwijking = 1;
						break;
					case 2:
						nextButton.IsVisible = true;
						Global.InspectionStatus = InspectionStatus.Ready;
						Global.Maatregel = 1;
						Global.Afwijking = 0;
						break;
					case 3:
						nextButton.IsVisible = true;
						Global.InspectionStatus = InspectionStatus.Checked;
						Global.Maatregel = 0;
						Global.Afwijking = 0;
						Global.Opmerking = "Gecontroleerd";
						break;
					case 4:
						nextButton.IsVisible = true;
						Global.InspectionStatus = InspectionStatus.WaitingForReport;
						Global.Maatregel = 0;
						Global.Afwijking = 1;
						Global.Opmerking = "Wacht op rapportage";
						break;
					// Covers index -1 (no selection); Maatregel, Afwijking and Opmerking keep
					// their earlier values.
					default:
						nextButton.IsVisible = false;
						Global.InspectionStatus = InspectionStatus.NotSelected;
						break;
				}
			};
		}

		public Global Global { get; set; }

		protected override void OnDisappearing()
		{
			GlobalRepository.InsertOrUpdateGlobal(Global);
		}

		protected override void OnAppearing()
		{
			// Must mirror the handler's index mapping, where Ready is index 2, not 5.
			switch (Global.InspectionStatus)
			{
				case InspectionStatus.NotSelected:
					statusPicker.SelectedIndex = -1;
					nextButton.IsVisible = false;
					break;
				case InspectionStatus.ReparationNeededAndNotStarted:
					statusPicker.SelectedIndex = 0;
					break;
				case InspectionStatus.ReparationNeededAndStarted:
					statusPicker.SelectedIndex = 1;
					break;
				case InspectionStatus.Checked:
					statusPicker.SelectedIndex = 3;
					break;
				case InspectionStatus.WaitingForReport:
					statusPicker.SelectedIndex = 4;
					break;
				case InspectionStatus.Ready:
					statusPicker.SelectedIndex = 2;
					break;
			}
		}

		void send_Clicked(object sender, EventArgs e)
		{
			// Null checks to prevent doing the following code if it's still processing and possibly have duplicate pushes
			if (photoAfterPage != null || extraInfoPage != null)
				return;
			
			if (Global.InspectionStatus != InspectionStatus.NotSelected)
			{
				GlobalRepository.InsertOrUpdateGlobal(Global); 

				// If chosen for reparation needed and not started, add Extra Info to the process
				if (Global.InspectionStatus == InspectionStatus.ReparationNeededAndNotStarted)
				{
					// Only ReparationNeededAndNotStarted goes through ExtraInfoPage; every other
					// chosen status goes straight to PhotoAfterPage, and both receive the same
					// Global instance.
					Device.BeginInvokeOnMainThread(async () => 
					{
						extraInfoPage = new ExtraInfoPage
						{
							Global = Global
						};
						// Clearing the field when the page disappears lets the next button work
						// again.
						extraInfoPage.Disappearing += (object sender2, EventArgs e2) => { extraInfoPage = null; };
						await Navigation.PushAsync(extraInfoPage);
					});
				}
				else // Continue to Photo After process
				{
					Device.BeginInvokeOnMainThread(async () => 
					{
						photoAfterPage = new PhotoAfterPage
						{
							Global = Global
						};
						photoAfterPage.Disappearing += (object sender2, EventArgs e2) => { photoAfterPage = null; };
						await Navigation.PushAsync(photoAfterPage);
					});
				}
			}
			else
			{
				// In case user makes incorrect status
				photoAfterPage = null;
				extraInfoPage = null;
			}
		}

		async void back_Clicked(object sender, EventArgs e)
		{
			if (backed)
				return;
			
			backed = true;

			await Navigation.PopAsync();
		}
	}
}
