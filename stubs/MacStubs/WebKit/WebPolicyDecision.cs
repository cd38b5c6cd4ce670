// Stands in for Xamarin.Mac WebKit.WebPolicyDecision, WebKit (macOS web view): the decision token handed to the policy delegate.
using System;
using Foundation;

namespace WebKit
{
    public class WebPolicyDecision : NSObject
    {
        internal bool Use { get; set; } = true;
    }
}
