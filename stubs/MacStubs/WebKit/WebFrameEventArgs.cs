// Stands in for Xamarin.Mac WebKit.WebFrameEventArgs, WebKit (macOS web view).
using System;

namespace WebKit
{
    public class WebFrameEventArgs : EventArgs
    {
        public WebFrameEventArgs(WebFrame forFrame) { ForFrame = forFrame; }
        public WebFrame ForFrame { get; }
    }
}
