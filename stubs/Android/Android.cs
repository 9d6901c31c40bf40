// Stand-in for the Android host, as far as MainActivity touches it. The device has a camera and
// grants the permissions it is asked for, answering through OnRequestPermissionsResult as
// Android does: after the request returns, on the UI thread.
using System;
using System.Collections.Generic;
using Xamarin.Forms.Platform.Android;

namespace Android.OS
{
    public class Bundle { }

    public static class StrictMode
    {
        public static VmPolicy CurrentVmPolicy { get; private set; }

        public static void SetVmPolicy(VmPolicy policy) { CurrentVmPolicy = policy; }

        public class VmPolicy
        {
            public class Builder
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}

namespace Android.Content
{
    public class Context { }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();

        /// <summary>The permissions this device has granted.</summary>
        internal static readonly HashSet<string> Granted = new HashSet<string>();
    }

    public class Activity : Android.Content.Context
    {
        /// <summary>
        /// Empty in this stub; Android's Activity.onCreate does the activity's own setup and fails
        /// an override that does not call it.
        /// </summary>
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>What Android does to start the activity.</summary>
        public void Create(Android.OS.Bundle savedInstanceState)
        {
            PhonePlatform.Ui.Invoke(() => OnCreate(savedInstanceState));
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            // Every entry stays 0, which is Permission.Granted, so nothing is refused; Android
            // asks the user, who may deny.
            var results = new Android.Content.PM.Permission[permissions.Length];
            foreach (var permission in permissions) Android.App.Application.Granted.Add(permission);
            PhonePlatform.Ui.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
        {
            // Grants live only in this process's memory, while Android keeps a granted permission
            // across launches.
            return Android.App.Application.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Does nothing here; Xamarin.Essentials records the activity at this point for its
        /// platform APIs.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init() { }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public global::Android.App.Activity Activity { get; private set; }

        public void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { Activity = activity; }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
