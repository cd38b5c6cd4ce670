// Stands in for Xamarin.Mac AppKit.NSSavePanel, AppKit (macOS UI framework): a panel with a path field and OK/Cancel buttons; RunModal makes it the modal window until the user types a path (one a line) and performs OK (1) or Cancel (0).
using System;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSSavePanel : NSPanel
    {
        readonly NSTextField _path = new NSTextField { Identifier = "NSSavePanel_Path" };
        readonly NSTextField _error = new NSTextField { Identifier = "NSSavePanel_Error", Editable = false, Bezeled = false };
        readonly NSButton _ok = new NSButton { Title = "OK", Tag = 1, KeyEquivalent = "\r" };
        readonly NSButton _cancel = new NSButton { Title = "Cancel", Tag = 0 };
        Action<nint> _ended;
        public NSSavePanel()
        {
            _ok.Activated += (s, e) => Confirm();
            _cancel.Activated += (s, e) => End(0);
        }
        public virtual NSUrl Url { get; set; }
        public virtual NSUrl DirectoryUrl { get; set; }
        public virtual string Prompt { get; set; }
        public virtual string Message { get; set; }
        public virtual bool CanCreateDirectories { get; set; } = true;
        public virtual NSView AccessoryView { get; set; }
        public virtual INSOpenSavePanelDelegate Delegate { get; set; }
        public virtual nint RunModal()
        {
            Layout();
            try { return NSApplication.SharedApplication.RunModalForWindow(this); }
            finally { OrderOut(this); NSApplication.SharedApplication.RemoveWindow(this); }
        }
        public virtual void BeginSheet(NSWindow window, Action<nint> onComplete) { Layout(); _ended = onComplete; window.BeginSheet(this, code => _ended?.Invoke(code)); }
        public virtual void Begin(Action<nint> onComplete) { Layout(); _ended = onComplete; MakeKeyAndOrderFront(this); }
        void Layout()
        {
            _ok.Title = Prompt ?? "OK";
            _path.StringValue = "";
            _error.StringValue = "";
            var views = new NSView[] { new NSTextField { StringValue = Message ?? "", Editable = false, Bezeled = false }, _path, _error, AccessoryView, _cancel, _ok };
            foreach (var v in views.Where(v => v != null)) v.RemoveFromSuperview();
            ContentView.Subviews = views.Where(v => v != null).ToArray();
        }
        /// <summary>OK: the typed paths (relative ones in Directory), else the Url or Directory set, as the panel and its delegate accept them.</summary>
        void Confirm()
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // A leading ~ stands for the home folder, and relative paths resolve against
            // DirectoryUrl, else home; for example, "a.txt" with DirectoryUrl /tmp gives
            // /tmp/a.txt.
            var typed = (_path.StringValue ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(p => p == "~" || p.StartsWith("~/") ? home + p.Substring(1) : p)
                .Select(p => NSUrl.FromFilename(Path.GetFullPath(p, DirectoryUrl?.Path ?? home))).ToArray();
            var urls = typed.Length > 0 ? typed : new[] { Url ?? DirectoryUrl }.Where(u => u != null).ToArray();
            var error = urls.Length == 0 ? "Choose an item." : Refuse(urls);
            foreach (var url in error == null ? urls : new NSUrl[0])
            {
                var d = Delegate as NSOpenSavePanelDelegate;
                if (d != null && !d.ShouldEnableUrl(this, url)) { error = $"\"{url.Path}\" can't be chosen."; break; }
                if (d != null && !d.ValidateUrl(this, url, out var e)) { error = e?.LocalizedDescription ?? $"\"{url.Path}\" can't be chosen."; break; }
            }
            _error.StringValue = error ?? "";
            if (error != null) return;
            Url = urls[0];
            Chose(urls);
            End(1);
        }
        /// <summary>Why the panel refuses the chosen items (null: accepted); a save panel takes any path.</summary>
        internal virtual string Refuse(NSUrl[] urls) => urls.Length > 1 ? "Choose one item." : null;
        internal virtual void Chose(NSUrl[] urls) { }
        /// <summary>
        /// A sheet ends through its parent, and a modal run ends through EndModal; otherwise the
        /// panel hides itself and calls the stored handler once, clearing it before the call.
        /// </summary>
        void End(nint code)
        {
            if (SheetParent is { } parent) { parent.EndSheet(this, code); return; }
            if (NSApplication.SharedApplication.EndModal(this, code)) return;
            OrderOut(this);
            var ended = _ended;
            _ended = null;
            ended?.Invoke(code);
        }
    }
}
