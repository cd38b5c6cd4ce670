// Stands in for Xamarin.Mac Foundation.NSEnumerator, Foundation (macOS base framework).
using System;
using System.Collections.Generic;

namespace Foundation
{
    public class NSEnumerator : NSObject
    {
        readonly IEnumerator<NSObject> _items;
        internal NSEnumerator(IEnumerable<NSObject> items) { _items = items.GetEnumerator(); }
        public NSObject NextObject() => _items.MoveNext() ? _items.Current : null;
    }
}
