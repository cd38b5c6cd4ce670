// Stands in for Xamarin.Mac Foundation.NSMutableDictionary, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary() { }
        public NSMutableDictionary(NSDictionary other) : base(other) { }
        public override void SetValueForKey(NSObject value, NSString key) => Items[key] = value;
    }
}
