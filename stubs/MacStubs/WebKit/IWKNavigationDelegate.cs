// Stands in for Xamarin.Mac WebKit.IWKNavigationDelegate, WebKit (macOS web view).
using System;
using ObjCRuntime;

namespace WebKit
{
    public interface IWKNavigationDelegate : INativeObject
    {
    }
}
