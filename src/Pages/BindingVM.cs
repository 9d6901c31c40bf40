/*
 * Holds the texts and status color that a page's labels can bind to, as plain settable properties
 * that raise no change notification.
 */
using ZXing.Net.Mobile.Forms;
using JalmeRio.Models;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;

namespace JalmeRio.Pages
{
    public class BindingVM
    {
        public string MainLabelText { get; set; }

        /// <summary>
        /// Null until assigned, like every string property here.
        /// </summary>
        public string StatusLabelText { get; set; }

        public Color StatusColor { get; set; }

        public string PartLabelText { get; set; }

        public string DescriptionLabelText { get; set; }
    }
}
