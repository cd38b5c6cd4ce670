// Stands in for Xamarin.Mac WebKit.WebFrameErrorEventArgs, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public class WebFrameErrorEventArgs : EventArgs
    {
        public WebFrameErrorEventArgs(WebFrame forFrame, NSError error) { ForFrame = forFrame; Error = error; }
        public WebFrame ForFrame { get; }
        public NSError Error { get; }
    }
}
