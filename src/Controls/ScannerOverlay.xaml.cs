/*
 * Exposes the XAML overlay's two labels and flash button through plain properties that read and
 * write the named controls directly. Its two click handlers forward button taps to public events,
 * and nothing happens when no one subscribes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Controls
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScannerOverlay : ContentView
    {
        /// <summary>
        /// The scanner's overlay: a text above and below the camera view, a flash and a cancel
        /// button.
        /// </summary>
        public ScannerOverlay()
        {
            // This must run before any property is used, since TopText, BottomText and
            // ShowFlashButton dereference controls this call creates.
            InitializeComponent();
        }

        public event Action<Button, EventArgs> FlashButtonClicked;

        public event EventHandler CancelButtonClicked;

        public string TopText { get => topText.Text; set => topText.Text = value; }

        public string BottomText { get => bottomText.Text; set => bottomText.Text = value; }

        public bool ShowFlashButton { get => flashButton.IsVisible; set => flashButton.IsVisible = value; }

        /// <summary>
        /// The cast relies on the handler being wired only to a Button, and it hands subscribers
        /// the tapped button itself.
        /// </summary>
        void flashButton_Clicked(object sender, EventArgs e) => FlashButtonClicked?.Invoke((Button)sender, e);

        void cancelButton_Clicked(object sender, EventArgs e) => CancelButtonClicked?.Invoke(sender, e);
    }
}
