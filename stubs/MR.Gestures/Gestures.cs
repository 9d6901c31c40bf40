// Stand-in for the MR.Gestures library (assembly MR.Gestures): an AbsoluteLayout that raises
// Tapped with the place of the tap. The phone stand-in calls RaiseTapped for `tap X x y`.
using System;

namespace MR.Gestures
{
    public class TapEventArgs : EventArgs
    {
        public TapEventArgs(Xamarin.Forms.Point center) { Center = center; }

        public Xamarin.Forms.Point Center { get; }
    }

    public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout
    {
        public event EventHandler<TapEventArgs> Tapped;

        public void RaiseTapped(Xamarin.Forms.Point center)
        {
            Android.Settings.WarnUnlicensed();
            Tapped?.Invoke(this, new TapEventArgs(center));
        }
    }
}

namespace MR.Gestures.Android
{
    /// <summary>
    /// The library's licence setting. This stand-in checks no key: every use is unlicensed, which
    /// it says once, and the gestures keep working.
    /// </summary>
    public static class Settings
    {
        static bool warned;

        public static string LicenseKey { get; set; }

        internal static void WarnUnlicensed()
        {
            if (warned) return;
            warned = true;
            Console.Error.WriteLine("MR.Gestures: no valid licence key, running unlicensed.");
        }
    }
}
