// Stands in for Xamarin.Mac CoreText.WebFrameJavaScriptContextEventArgs, CoreText (macOS text).
using System;
using WebKit;

namespace CoreText
{
    public class WebFrameJavaScriptContextEventArgs : EventArgs
    {
        public WebFrameJavaScriptContextEventArgs(WebFrame forFrame) { ForFrame = forFrame; }
        public WebFrame ForFrame { get; }

    }
}
