// Stands in for Xamarin.Mac CoreData.NSPersistentStoreCoordinator, CoreData (macOS object store): keeps the store's address; the objects live in the context's memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Foundation;

namespace CoreData
{
    public class NSPersistentStoreCoordinator : NSObject
    {
        public static readonly NSString SQLiteStoreType = new NSString("SQLite");
        public static readonly NSString InMemoryStoreType = new NSString("InMemory");
        public NSPersistentStoreCoordinator(NSManagedObjectModel model) { ManagedObjectModel = model; }
        public virtual NSManagedObjectModel ManagedObjectModel { get; }
        public virtual NSPersistentStore[] PersistentStores => _stores.ToArray();
        readonly List<NSPersistentStore> _stores = new List<NSPersistentStore>();
        public virtual NSPersistentStore AddPersistentStore(NSString storeType, string configuration, NSUrl storeUrl, NSDictionary options, out NSError error)
        {
            error = null;
            if (storeUrl?.Path != null) Directory.CreateDirectory(Path.GetDirectoryName(storeUrl.Path));
            var store = new NSPersistentStore { Type = storeType, Url = storeUrl };
            _stores.Add(store);
            return store;
        }
    }
}
