// Stands in for Xamarin.Mac Foundation.NSArray, Foundation (macOS base framework): a list of NSObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        protected readonly List<NSObject> Items = new List<NSObject>();
        public NSArray() { }
        internal NSArray(IEnumerable<NSObject> items) { Items.AddRange(items); }
        public static NSArray FromObjects(params object[] items) => new NSArray(items.Select(FromObject));
        public static NSArray FromNSObjects(params NSObject[] items) => new NSArray(items);
        public static NSArray FromStrings(params string[] items) => new NSArray(items.Select(s => (NSObject)new NSString(s)));
        public static NSArray FromArray<T>(T[] items) where T : NSObject => new NSArray(items);
        public static T[] ArrayFromHandle<T>(IntPtr handle) where T : NSObject => (Runtime.GetNSObject(handle) as NSArray)?.Items.OfType<T>().ToArray();
        public nuint Count => (nuint)Items.Count;
        public T GetItem<T>(nuint index) where T : NSObject => Items[(int)index] as T;
        public IntPtr ValueAt(nuint index) => Items[(int)index]?.Handle ?? IntPtr.Zero;
        public T[] ToArray<T>() where T : NSObject => Items.OfType<T>().ToArray();
        public IEnumerator<NSObject> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }
}
