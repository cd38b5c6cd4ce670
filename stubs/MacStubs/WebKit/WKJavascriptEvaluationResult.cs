// Stands in for Xamarin.Mac WebKit.WKJavascriptEvaluationResult, WebKit (macOS web view).
using System;
using Foundation;

namespace WebKit
{
    public delegate void WKJavascriptEvaluationResult(NSObject result, NSError error);
}
