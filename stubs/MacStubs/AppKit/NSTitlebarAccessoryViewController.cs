// Stands in for Xamarin.Mac AppKit.NSTitlebarAccessoryViewController, AppKit (macOS UI framework).
using System;

namespace AppKit
{
    public class NSTitlebarAccessoryViewController : NSViewController
    {
        public NSTitlebarAccessoryViewController() { }
        public virtual NSLayoutAttribute LayoutAttribute { get; set; }
        public virtual bool IsHidden { get; set; }
        public virtual nfloat FullScreenMinHeight { get; set; }
    }
}
