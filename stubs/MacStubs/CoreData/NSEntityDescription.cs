// Stands in for Xamarin.Mac CoreData.NSEntityDescription, CoreData (macOS object store).
using System;
using Foundation;

namespace CoreData
{
    public class NSEntityDescription : NSObject
    {
        NSEntityDescription(string name) { Name = name; }
        public static NSEntityDescription EntityForName(string entityName, NSManagedObjectContext context) => new NSEntityDescription(entityName);
        public static NSObject InsertNewObjectForEntityForName(string entityName, NSManagedObjectContext context) => new NSManagedObject(EntityForName(entityName, context), context);
        public virtual string Name { get; }
    }
}
