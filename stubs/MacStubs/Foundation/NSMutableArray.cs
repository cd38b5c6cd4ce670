// Stands in for Xamarin.Mac Foundation.NSMutableArray, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSMutableArray : NSArray
    {
        public NSMutableArray() { }
        public void Add(NSObject obj) => Items.Add(obj);
        public void RemoveObject(nint index) => Items.RemoveAt((int)index);
        public void RemoveAllObjects() => Items.Clear();
        public void Insert(NSObject obj, nint index) => Items.Insert((int)index, obj);
        public void AddObjects(params NSObject[] objects) => Items.AddRange(objects);
        public void InsertObjects(NSObject[] objects, NSIndexSet atIndexes) { var i = 0; foreach (var index in atIndexes) Items.Insert((int)index, objects[i++]); }
        public void ReplaceObject(nint index, NSObject withObject) => Items[(int)index] = withObject;
    }
}
