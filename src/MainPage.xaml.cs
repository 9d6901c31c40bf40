/*
 * Code-behind for the main page, which builds its layout from XAML.
 */
using System.ComponentModel;

using Xamarin.Forms;

namespace JalmeRio
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
