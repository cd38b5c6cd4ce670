// Stands in for Xamarin.Mac CoreData.NSFetchRequest, CoreData (macOS object store).
using System;
using Foundation;

namespace CoreData
{
    /// <summary>
    /// Holds settings only; the context stub here ignores SortDescriptors and FetchBatchSize.
    /// </summary>
    public class NSFetchRequest : NSObject
    {
        public NSFetchRequest() { }
        public NSFetchRequest(string entityName) { EntityName = entityName; }
        public virtual string EntityName { get; set; }
        public virtual NSPredicate Predicate { get; set; }
        public virtual NSSortDescriptor[] SortDescriptors { get; set; }
        public virtual bool ReturnsObjectsAsFaults { get; set; } = true;
        public virtual nuint FetchBatchSize { get; set; }
        public virtual nuint FetchLimit { get; set; }
        public virtual NSEntityDescription Entity { get; set; }
    }
}
