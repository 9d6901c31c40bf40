using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio
{
    public partial class App : Application
    {
    }
}
