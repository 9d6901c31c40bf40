/*
 * Starts the Android app as its single launcher activity, locked to portrait. It registers
 * licenses, a certificate check, platform services and plugins, then loads the shared App and asks
 * for camera permission. Permission results are forwarded to Xamarin.Essentials, ZXing and the
 * Permissions plugin.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using JalmeRio.Droid;
using MR.Gestures.Android;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using PCLStorage;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms.Android;

namespace JalmeRio.Droid
{
    [Activity(Label = "Reparatie", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");


            base.OnCreate(bundle);

            // The callback accepts a certificate only when the platform reported no SSL policy
            // errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

            // Installs a VM policy built from a default builder, which enables no checks.
            Android.OS.StrictMode.SetVmPolicy(new Android.OS.StrictMode.VmPolicy.Builder().Build());

            Xamarin.Essentials.Platform.Init(this, bundle);

            // Services are registered before Forms.Init and LoadApplication so that shared code
            // can resolve them. Any exception here is caught, and startup still loads the app.
            try
            {

                DependencyService.Register<CallaTraHTTPClientImplementation>();

                DependencyService.Register<ImageRotationService>();

                DependencyService.Register<ScreenshotManager>();

                DependencyService.Register<EditorImplementation>();

                DependencyService.Register<ImageSizeCalculator>();

                DependencyService.Register<FileHelper>();

                DependencyService.Register<VersionControlImplementation>();

                global::Xamarin.Forms.Forms.Init(this, bundle);

                Settings.LicenseKey = "YOUR_MR_GESTURES_LICENSE_KEY";
                CrossCurrentActivity.Current.Init(this, bundle);

                ZXing.Net.Mobile.Forms.Android.Platform.Init();

                // The registered screenshot service is handed this activity.
                var scrManager = DependencyService.Get<ScreenshotManager>();
                scrManager.SetActivity(this);

            }
            catch
            { 
            }


            LoadApplication(new App());

            GetCameraPermission(this);

        }

        /// <summary>
        /// Requests the permission with request code 123 and returns the state at call time.
        /// Because the request is asynchronous, a first-run prompt that is still pending makes this
        /// return false.
        /// </summary>
        public static bool GetCameraPermission(Activity activity)
        {

            ActivityCompat.RequestPermissions(activity, new[] { Android.Manifest.Permission.Camera }, 123);

            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Every result is passed to all three handlers in turn.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
