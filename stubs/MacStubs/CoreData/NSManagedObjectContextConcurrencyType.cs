// Stands in for Xamarin.Mac CoreData.NSManagedObjectContextConcurrencyType, CoreData (macOS object store).
using System;

namespace CoreData
{
    public enum NSManagedObjectContextConcurrencyType : ulong
    {
        ConfinementConcurrencyType = 0,
        PrivateQueueConcurrencyType = 1,
        MainQueueConcurrencyType = 2,
    }
}
