// Stand-in for Syncfusion's image editor (assembly Syncfusion.SfImageEditor.XForms) and its
// licence registration. It shows a picture and has the toolbar the app sets up; Save hands the
// picture being edited to ImageSaving as a stream and, unless cancelled, writes it to the
// Pictures folder as the editor does; Reset raises BeginReset. No drawing tools are offered.
using System;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    /// <summary>Accepts no key: every use is unlicensed, which it says once.</summary>
    public static class SyncfusionLicenseProvider
    {
        static bool warned;

        public static void RegisterLicense(string licenseKey)
        {
            if (warned) return;
            warned = true;
            Console.Error.WriteLine("Syncfusion: this application was built using a trial or unlicensed version.");
        }
    }
}

namespace Syncfusion.SfImageEditor.XForms
{
    public class ToolbarItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class HeaderToolbarItem : ToolbarItem { }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        public ToolbarItem ToolbarItem { get; set; }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public Stream Stream { get; set; }
        public bool Cancel { get; set; }
    }

    public class BeginResetEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ToolbarSettings
    {
        public ObservableCollection<ToolbarItem> ToolbarItems { get; } = new ObservableCollection<ToolbarItem>();

        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        /// <summary>A finger on a toolbar item.</summary>
        public void Select(ToolbarItem item)
        {
            ToolbarItemSelected?.Invoke(this, new ToolbarItemSelectedEventArgs { ToolbarItem = item });
        }
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null,
                propertyChanged: (b, o, n) => ((SfImageEditor)b).picture.Source = (ImageSource)n);

        readonly Image picture = new Image();

        public SfImageEditor()
        {
            Content = picture;
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        public event EventHandler<ImageSavingEventArgs> ImageSaving;
        public event EventHandler<BeginResetEventArgs> BeginReset;

        /// <summary>The built-in items hidden by name, e.g. "reset,save".</summary>
        public string HiddenToolbarItems { get; private set; } = "";

        public void SetToolbarItemVisibility(string names, bool visible)
        {
            HiddenToolbarItems = visible ? "" : names;
        }

        public void Save()
        {
            var file = (Source as FileImageSource)?.File;
            if (string.IsNullOrWhiteSpace(file) || !File.Exists(file)) return;
            var args = new ImageSavingEventArgs { Stream = new MemoryStream(File.ReadAllBytes(file)) };
            ImageSaving?.Invoke(this, args);
            if (args.Cancel) return;
            var folder = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Pictures");
            Directory.CreateDirectory(folder);
            args.Stream.Position = 0;
            using (var target = File.Create(Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg")))
                args.Stream.CopyTo(target);
        }

        public void Reset()
        {
            var args = new BeginResetEventArgs();
            BeginReset?.Invoke(this, args);
        }
    }
}
