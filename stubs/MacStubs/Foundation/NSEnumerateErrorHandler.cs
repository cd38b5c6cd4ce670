// Stands in for Xamarin.Mac Foundation.NSEnumerateErrorHandler, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public delegate bool NSEnumerateErrorHandler(NSUrl url, NSError error);
}
