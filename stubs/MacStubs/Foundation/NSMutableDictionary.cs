// Stands in for Xamarin.Mac Foundation.NSMutableDictionary, Foundation (macOS base framework).
using System;
using ObjCRuntime;

namespace Foundation
{
    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary() { }
        public NSMutableDictionary(NSDictionary other) : base(other) { }
        public override void SetValueForKey(NSObject value, NSString key) => Items[key] = value;
        public void RemoveObjectForKey(NSObject key) => Items.Remove(key);
        public void LowlevelSetObject(NSObject obj, IntPtr key) => Items[Runtime.GetNSObject(key)] = obj;
    }
}
