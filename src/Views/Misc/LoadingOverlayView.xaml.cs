/*
 * Code-behind for a reusable loading overlay view defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Views.Misc
{
    public partial class LoadingOverlayView : ContentView
    {
        public LoadingOverlayView()
        {
            InitializeComponent();
        }
    }
}
