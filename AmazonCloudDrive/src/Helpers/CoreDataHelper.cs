/*
 * Sets up a Core Data stack over a SQLite store and saves its changes. The model is loaded eagerly
 * in the constructor. The store coordinator and the private-queue context are created lazily the
 * first time GetManagedObjectContext runs, and the coordinator is built from inside the context's
 * initialization. SaveContext works only after that first call; before it, the save is reported as
 * failed.
 */
namespace Amazon.CloudDrive.Helpers
{
    using System;

    using AppKit;
    using CoreData;
    using Foundation;

    public class CoreDataHelper
    {
        #region fields

        private readonly NSUrl _coreDataModelUrl;

        private readonly NSUrl _persistentDataStoreUrl;

        private readonly NSManagedObjectModel _managedObjectModel;

        /// <summary>
        /// Stays null until GetManagedObjectContext first runs; SaveContext checks it to decide
        /// whether there is anything to save.
        /// </summary>
        private NSManagedObjectContext _managedObjectContext;

        private NSPersistentStoreCoordinator _persistentStoreCoordinator;

        #endregion fields

        #region constructors

        public CoreDataHelper(NSUrl coreDataModelUrl, NSUrl persistentDataStoreUrl)
        {
            if (coreDataModelUrl == null) throw new ArgumentNullException("coreDataModelUrl");
            if (persistentDataStoreUrl == null) throw new ArgumentNullException("persistentDataStoreUrl");

            _coreDataModelUrl = coreDataModelUrl;
            _persistentDataStoreUrl = persistentDataStoreUrl;
            _managedObjectModel = new NSManagedObjectModel(_coreDataModelUrl);
        }

        #endregion constructors

        #region methods

        private void InitializePersistentStoreCoordinator()
        {
            _persistentStoreCoordinator = new NSPersistentStoreCoordinator(ManagedObjectModel);
            NSError error;
            // The store is opened as SQLite at the given URL with no configuration name and no
            // options. If adding it fails, the error is logged but the coordinator is still kept,
            // so later work on the context runs against a coordinator without that store.
            _persistentStoreCoordinator.AddPersistentStore(NSPersistentStoreCoordinator.SQLiteStoreType, null, _persistentDataStoreUrl, null, out error);
            if (error != null)
            {
                App.Logger.Error(
                    "Error with persistent datastore coordinator {0}. {1}",
                    error,
                    error.UserInfo);
            }
        }

        private void InitializeManagedObjectContext()
        {
            // A private-queue context must have its work run through Perform or PerformAndWait,
            // which is why SaveContext wraps the save in PerformAndWait.
            _managedObjectContext = new NSManagedObjectContext(NSManagedObjectContextConcurrencyType.PrivateQueueConcurrencyType);
            _managedObjectContext.PersistentStoreCoordinator = GetPersistentStoreCoordinator();
            // With no undo manager, changes made in this context are not recorded for undo.
            _managedObjectContext.UndoManager = null;
        }

        private NSPersistentStoreCoordinator GetPersistentStoreCoordinator()
        {
            if (_persistentStoreCoordinator == null)
            {
                InitializePersistentStoreCoordinator();
            }
            return _persistentStoreCoordinator;
        }

        public void SaveContext(Action<bool> onCompletion)
        {
            if (onCompletion == null) throw new ArgumentNullException("onCompletion");

            if (_managedObjectContext == null)
            {
                App.Logger.Error("Managed Object context is null");
                onCompletion.Invoke(false);
                return;
            }

            var success = true;
            // PerformAndWait blocks the caller until the block finishes on the context's queue, so
            // success is settled before onCompletion runs on the calling thread. When the context
            // has no changes, Save is skipped and the result stays true.
            _managedObjectContext.PerformAndWait(
                () =>
                {
                    NSError error;
                    if (_managedObjectContext.HasChanges && !_managedObjectContext.Save(out error))
                    {
                        App.Logger.Error("Error saving context to disk. {0}. {1}", error, error.UserInfo);
                        success = false;
                    }
                });
            onCompletion.Invoke(success);
        }

        public NSManagedObjectModel ManagedObjectModel
        {
            get { return _managedObjectModel; }
        }

        public NSManagedObjectContext GetManagedObjectContext()
        {
            if (_managedObjectContext == null)
            {
                InitializeManagedObjectContext();
            }
            return _managedObjectContext ?? throw new InvalidOperationException("[NullGuard] Return value of method 'CoreData.NSManagedObjectContext Amazon.CloudDrive.Helpers.CoreDataHelper::GetManagedObjectContext()' is null.");
        }

        #endregion methods
    }
}
