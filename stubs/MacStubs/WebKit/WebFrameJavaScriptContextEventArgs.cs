// Stands in for Xamarin.Mac WebKit.WebFrameJavaScriptContextEventArgs, WebKit (macOS web view).
using System;

namespace WebKit
{
    public class WebFrameJavaScriptContextEventArgs : EventArgs
    {
        public WebFrameJavaScriptContextEventArgs(WebFrame forFrame) { ForFrame = forFrame; }
        public WebFrame ForFrame { get; }
    }
}
