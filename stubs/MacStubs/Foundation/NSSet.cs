// Stands in for Xamarin.Mac Foundation.NSSet, Foundation (macOS base framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSSet : NSObject, IEnumerable<NSObject>
    {
        readonly HashSet<NSObject> _items;
        public NSSet(params NSObject[] objs) { _items = new HashSet<NSObject>(objs); }
        public nuint Count => (nuint)_items.Count;
        public bool Contains(NSObject obj) => _items.Contains(obj);
        public NSObject AnyObject => _items.FirstOrDefault();
        public T[] ToArray<T>() where T : NSObject => _items.OfType<T>().ToArray();
        public IEnumerator<NSObject> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
