/*
 * Code-behind for a reusable photo element view defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Views.Misc
{
    public partial class PhotoElementView : ContentView
    {
        public PhotoElementView()
        {
            InitializeComponent();
        }
    }
}
