/*
 * A reusable header view exposes a title, a sync-indicator flag and a background color as bindable
 * properties, and handles taps that ask to return to the main menu. On a confirmed tap it clears
 * the API client's last-added global value and broadcasts a message for other code to act on.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AiHeader : ContentView
	{
		/// <summary>
		/// Defaults to "LOGISTIEK" and binds two-way by default, as do the other two properties.
		/// </summary>
		public static readonly BindableProperty TitleLabelProperty = BindableProperty.Create(nameof(TitleLabel),
			typeof(string), typeof(AiHeader), "LOGISTIEK", BindingMode.TwoWay);

		public string TitleLabel
		{
			get { return (string)GetValue(TitleLabelProperty); }
			set
			{
				SetValue(TitleLabelProperty, value);
			}
		}

		public static readonly BindableProperty SyncVisibleProperty = BindableProperty.Create(nameof(SyncVisible),
			typeof(bool), typeof(AiHeader), false, BindingMode.TwoWay);

		public bool SyncVisible
		{
			get { return (bool)GetValue(SyncVisibleProperty); }
			set
			{
				SetValue(SyncVisibleProperty, value);
			}
		}

		public static readonly BindableProperty HeaderColorProperty = BindableProperty.Create(nameof(HeaderColor),
			typeof(Color), typeof(AiHeader), Color.FromHex("#e9a000"), BindingMode.TwoWay);

		public Color HeaderColor
		{
			get { return (Color)GetValue(HeaderColorProperty); }
			set
			{
				SetValue(HeaderColorProperty, value);
			}
		}

		public AiHeader()
		{
			// Setting the context to this control makes the bindings in its XAML resolve against
			// the properties declared here.
			BindingContext = this;
			InitializeComponent();
		}

		async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// The alert is shown on the application's main page, not necessarily the page hosting
			// this header; it returns true only for "Ja".
			var confirmation = await Application.Current.MainPage.DisplayAlert("Weet u het zeker?",
			  "Weet u zeker dat u terug wilt gaan naar het hoofdmenu? De wijzigingen in het huidige scherm gaan verloren.",
			  "Ja", "Nee");

			if (confirmation)
			{
				Api.ApiClient.LastAddedGlobal = null;
				// The sender type is ContentView, so only subscribers registered with ContentView
				// and this exact message name receive it.
				MessagingCenter.Send<ContentView>(this, "homebutton_pressed");
			}
		}
	}
}
