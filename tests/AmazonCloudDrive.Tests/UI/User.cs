using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using Xunit;

namespace AmazonCloudDrive.Tests.UI
{
    /// <summary>
    /// Answers the app's alert or folder panel as a user does: waits for the modal window (or a
    /// panel run as a sheet), types paths into a panel's path field, and performs the button on the main thread.
    /// Buttons by title (Strings.X) or by AppKit's code: an alert's first button 1000, second 1001;
    /// a panel's OK 1, Cancel 0.
    /// </summary>
    public static class User
    {
        public static NSWindow Answer(string buttonTitle, params string[] paths) => Answer(b => b.Title == buttonTitle, paths);

        public static NSWindow Answer(int code, params string[] paths) => Answer(b => b.Tag == code, paths);

        /// <summary>The alert or panel waiting for the user's answer (waits up to 10 s for one).</summary>
        public static NSWindow Dialog()
        {
            NSWindow window = null;
            for (var deadline = DateTime.UtcNow.AddSeconds(10); window == null && DateTime.UtcNow < deadline; Thread.Sleep(10))
            {
                window = NSApplication.SharedApplication.ModalWindow
                    ?? NSApplication.SharedApplication.Windows.LastOrDefault(w => w.IsVisible && w is NSSavePanel);
            }

            Assert.NotNull(window);
            return window;
        }

        public static IEnumerable<NSView> Views(NSView view) => view.Subviews.SelectMany(v => Views(v).Prepend(v));

        private static NSWindow Answer(Func<NSButton, bool> button, string[] paths)
        {
            var window = Dialog();
            var views = Views(window.ContentView).ToList();
            new NSObject().InvokeOnMainThread(() =>
            {
                if (paths.Length > 0)
                {
                    views.OfType<NSTextField>().Single(f => f.Identifier == "NSSavePanel_Path").TypeText(string.Join("\n", paths));
                }

                views.OfType<NSButton>().First(button).PerformClick(null);
            });
            return window;
        }
    }
}
