// Stands in for Xamarin.Mac WebKit.WebFrameTitleEventArgs, WebKit (macOS web view).
using System;

namespace WebKit
{
    public class WebFrameTitleEventArgs : EventArgs
    {
        public WebFrameTitleEventArgs(string title, WebFrame forFrame) { Title = title; ForFrame = forFrame; }
        public string Title { get; }
        public WebFrame ForFrame { get; }
    }
}
