// Stands in for Xamarin.Mac AppKit.NSTitlebarAccessoryViewController, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public class NSTitlebarAccessoryViewController : NSViewController
    {
        public NSTitlebarAccessoryViewController() { }
        public virtual bool IsHidden { get; set; }
    }
}
