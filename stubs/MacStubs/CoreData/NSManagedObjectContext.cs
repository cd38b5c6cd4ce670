// Stands in for Xamarin.Mac CoreData.NSManagedObjectContext, CoreData (macOS object store): holds the objects in memory; fetches match "key == %@" predicates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundation;

namespace CoreData
{
    public class NSManagedObjectContext : NSObject
    {
        readonly List<NSManagedObject> _objects = new List<NSManagedObject>();
        readonly object _lock = new object();
        public NSManagedObjectContext() { }
        public NSManagedObjectContext(NSManagedObjectContextConcurrencyType ct) { ConcurrencyType = ct; }
        public virtual NSManagedObjectContextConcurrencyType ConcurrencyType { get; }
        public virtual NSPersistentStoreCoordinator PersistentStoreCoordinator { get; set; }
        public virtual NSUndoManager UndoManager { get; set; }
        public virtual bool HasChanges { get; private set; }
        internal void MarkChanged() => HasChanges = true;
        internal void Insert(NSManagedObject obj) { lock (_lock) _objects.Add(obj); HasChanges = true; }
        public virtual void InsertObject(NSManagedObject obj) { obj.ManagedObjectContext = this; Insert(obj); }
        public virtual void DeleteObject(NSManagedObject obj) { lock (_lock) _objects.Remove(obj); obj.IsDeleted = true; HasChanges = true; }
        public virtual bool Save(out NSError error) { error = null; HasChanges = false; return true; }
        public virtual void Perform(Action action) => System.Threading.Tasks.Task.Run(() => { lock (_lock) action(); });
        public virtual void PerformAndWait(Action action) { lock (_lock) action(); }
        public virtual void Reset() { lock (_lock) _objects.Clear(); HasChanges = false; }
        public virtual NSObject[] ExecuteFetchRequest(NSFetchRequest request, out NSError error)
        {
            error = null;
            lock (_lock)
            {
                IEnumerable<NSManagedObject> found = _objects.Where(o => o.Entity?.Name == request.EntityName);
                var m = request.Predicate == null ? null : System.Text.RegularExpressions.Regex.Match(request.Predicate.PredicateFormat, @"^\s*(\w+)\s*==\s*%@\s*$");
                if (m != null && m.Success) found = found.Where(o => Equals(o.ValueForKey(new NSString(m.Groups[1].Value))?.ToString(), request.Predicate.Arguments.FirstOrDefault()?.ToString()));
                if (request.FetchLimit > 0) found = found.Take((int)request.FetchLimit);
                return found.ToArray();
            }
        }
        public virtual nuint CountForFetchRequest(NSFetchRequest request, out NSError error) => (nuint)ExecuteFetchRequest(request, out error).Length;
    }
}
