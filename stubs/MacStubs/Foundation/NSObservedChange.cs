// Stands in for Xamarin.Mac Foundation.NSObservedChange, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSObservedChange
    {
        public NSObservedChange(string key, NSKeyValueChange change) { Key = key; Change = change; }
        public string Key { get; }
        public NSKeyValueChange Change { get; }
        public NSObject NewValue { get; set; }
        public NSObject OldValue { get; set; }

    }
}
