using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Controls
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanOverlay : ContentView
    {
        /// <summary>
        /// Builds the view from its XAML, which declares no child elements.
        /// </summary>
        public ScanOverlay()
        {
            InitializeComponent();
        }
    }
}
