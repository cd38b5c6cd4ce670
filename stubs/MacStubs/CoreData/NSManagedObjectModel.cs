// Stands in for Xamarin.Mac CoreData.NSManagedObjectModel, CoreData (macOS object store).
using System;
using Foundation;

namespace CoreData
{
    public class NSManagedObjectModel : NSObject
    {
        public NSManagedObjectModel() { }
        public NSManagedObjectModel(NSUrl url) { Url = url; }
        internal NSUrl Url { get; }
    }
}
