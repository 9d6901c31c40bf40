/*
 * Shows the status of one repair record held in Global. On appearing it sets the image from
 * ImageString and builds label texts and a status color from Global's fields into a BindingVM for
 * the page's bindings. Global is saved through the repository whenever the page disappears. Next
 * hands Global to a new PhotoBeforePage and pushes it, and Back pops this page once.
 */
using System;
using Xamarin.Forms;

namespace JalmeRio.Pages
{
	public partial class ReparationStatusPage : ContentPage
	{
		private PhotoBeforePage photoBeforePage;
		/// <summary>
		/// Set on the first Back tap and never reset, so later taps cannot pop a second page.
		/// </summary>
		private bool backed = false;
        public ReparationStatusPage()
		{
			InitializeComponent();
		}
		public string ImageString { get; set; }
		public Models.Global Global { get; set; }

        protected override void OnDisappearing()
        {
			// Runs on every disappearance, including when PhotoBeforePage is pushed on top, not
			// only when leaving.
			Repositories.GlobalRepository.InsertOrUpdateGlobal(Global);
		}

        protected override void OnAppearing()
        {
			Device.BeginInvokeOnMainThread(() =>
			{
				image.Source = ImageString;
			});
			var mainLabelText = "Reparatie " + Global.VolgNummer + ". Status: ";
            var statusLabelText = "•";
			var color = Color.Red;
            // The bullet is green only when Maatregel is 1, and red for any other value.
            if(Global.Maatregel == 1)
            {
				color = Color.Green;
			}
			var partLabelText = "Onderdeel: ";
            // An empty or whitespace-only Onderdeel shows "N.V.T." instead.
            if (!string.IsNullOrWhiteSpace(Global.Onderdeel))
            {
				partLabelText += Global.Onderdeel;
            }
            else
            {
				partLabelText += "N.V.T.";
			}
			var descriptionLabelText = "Opmerking: ";
            if (!string.IsNullOrWhiteSpace(Global.Opmerking))
            {
				descriptionLabelText += Global.Opmerking;
			}
			else
			{
				descriptionLabelText += "N.V.T.";
			}

            this.BindingContext = new BindingVM { MainLabelText = mainLabelText, StatusLabelText = statusLabelText, StatusColor = color, PartLabelText = partLabelText, DescriptionLabelText = descriptionLabelText };
		}

		void Next_Clicked(System.Object sender, System.EventArgs e)
		{
            // One before-photo page at a time: it is made before the push is queued, so repeated
            // taps return early until it disappears.
            if (photoBeforePage != null)
            {
                return;
            }
            photoBeforePage = new PhotoBeforePage
            {
                Global = Global,
            };
            photoBeforePage.Disappearing += (sender2, e2) => { photoBeforePage = null; };
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(photoBeforePage);
            });
        }

		void Back_Clicked(object sender, EventArgs e)
		{
			if (backed)
			{
				return;
			}
			backed = true;
			Navigation.PopAsync();
		}
	}
}
