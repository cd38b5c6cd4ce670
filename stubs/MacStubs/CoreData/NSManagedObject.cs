// Stands in for Xamarin.Mac CoreData.NSManagedObject, CoreData (macOS object store): its values by key.
using System;
using System.Collections.Generic;
using Foundation;
using ObjCRuntime;

namespace CoreData
{
    public class NSManagedObject : NSObject
    {
        readonly Dictionary<string, NSObject> _values = new Dictionary<string, NSObject>();
        public NSManagedObject() { }
        // A peer made from a handle (as for a fetched object) is that object: its values, entity and context.
        protected internal NSManagedObject(NativeHandle handle) : base(handle)
        {
            if (Lookup(handle) is NSManagedObject obj) { _values = obj._values; Entity = obj.Entity; ManagedObjectContext = obj.ManagedObjectContext; }
        }
        public NSManagedObject(NSEntityDescription entity, NSManagedObjectContext context) { Entity = entity; ManagedObjectContext = context; context?.Insert(this); }
        public virtual NSEntityDescription Entity { get; }
        public virtual NSManagedObjectContext ManagedObjectContext { get; internal set; }
        public override NSObject ValueForKey(NSString key) { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }
        public override void SetValueForKey(NSObject value, NSString key) { lock (_values) _values[key] = value; ManagedObjectContext?.MarkChanged(); }
    }
}
