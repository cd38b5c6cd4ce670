// Stands in for Xamarin.Mac CoreData.NSPersistentStore, CoreData (macOS object store).
using System;
using Foundation;

namespace CoreData
{
    public class NSPersistentStore : NSObject
    {
        public virtual string Type { get; internal set; }
        public virtual NSUrl Url { get; internal set; }
    }
}
