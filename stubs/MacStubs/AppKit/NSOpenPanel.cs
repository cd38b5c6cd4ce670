// Stands in for Xamarin.Mac AppKit.NSOpenPanel, AppKit (macOS UI framework): the save panel's path field and buttons, choosing existing files or folders as allowed.
using System;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSOpenPanel : NSSavePanel
    {
        NSUrl[] _urls;
        public NSOpenPanel() { }
        public virtual bool CanChooseFiles { get; set; } = true;
        public virtual bool CanChooseDirectories { get; set; }
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual NSUrl[] Urls { get => _urls ?? (Url == null ? new NSUrl[0] : new[] { Url }); }
        public virtual string Directory { get => DirectoryUrl?.Path; set => DirectoryUrl = value == null ? null : NSUrl.FromFilename(value); }
        internal override string Refuse(NSUrl[] urls)
        {
            if (urls.Length > 1 && !AllowsMultipleSelection) return "Choose one item.";
            foreach (var url in urls)
            {
                var folder = System.IO.Directory.Exists(url.Path);
                if (!folder && !File.Exists(url.Path)) return $"\"{url.Path}\" doesn't exist.";
                if (folder ? !CanChooseDirectories : !CanChooseFiles) return $"\"{url.Path}\" can't be chosen.";
            }
            return null;
        }
        internal override void Chose(NSUrl[] urls) => _urls = urls;
    }
}
