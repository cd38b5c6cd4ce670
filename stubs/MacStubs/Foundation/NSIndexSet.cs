// Stands in for Xamarin.Mac Foundation.NSIndexSet, Foundation (macOS base framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        readonly SortedSet<nuint> _items = new SortedSet<nuint>();
        public NSIndexSet() { }
        public NSIndexSet(nuint index) { _items.Add(index); }
        public NSIndexSet(nint index) { _items.Add((nuint)index); }
        public NSIndexSet(int index) { _items.Add((nuint)index); }
        public static NSIndexSet FromNSRange(NSRange range) { var s = new NSIndexSet(); for (var i = range.Location; i < range.Location + range.Length; i++) s._items.Add((nuint)i); return s; }
        public static NSIndexSet FromArray(nuint[] items) { var s = new NSIndexSet(); foreach (var i in items) s._items.Add(i); return s; }
        public nuint Count => (nuint)_items.Count;
        public nuint FirstIndex => _items.Count == 0 ? nuint.MaxValue : _items.Min;
        public nuint LastIndex => _items.Count == 0 ? nuint.MaxValue : _items.Max;
        public bool Contains(nuint index) => _items.Contains(index);
        public nuint[] ToArray() => _items.ToArray();
        public IEnumerator<nuint> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
