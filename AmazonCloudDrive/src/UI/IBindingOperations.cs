/*
 * Enables synchronization for a collection using a context object; disabling it needs only the
 * collection.
 */
using System.Collections;
using System.Collections.Generic;

namespace Amazon.CloudDrive.UI
{
    public interface IBindingOperations
    {
        void EnableCollectionSynchronization(IEnumerable collection, object context);
        void DisableCollectionSynchronization(IEnumerable collection);
    }
}
