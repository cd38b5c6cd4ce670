/*
 * Handles a RetryFailedSyncItemsIntent by calling ResetErroredToWaiting on the files sync database
 * injected through the constructor.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.UI.Intents;
using Autofac;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class RetryFailedSyncItemsIntentHandler : IntentEventHandler<RetryFailedSyncItemsIntent>
    {
        private readonly IFilesSyncDatabase _syncDatabase;

        public RetryFailedSyncItemsIntentHandler(IFilesSyncDatabase syncDatabase)
        {
            // A null database is rejected here, so the handler cannot be built without one.
            _syncDatabase = syncDatabase ?? throw new ArgumentNullException(nameof(syncDatabase));
        }

        protected override void Execute(RetryFailedSyncItemsIntent value)
        {
            // The intent's contents are ignored; the handler's whole effect is this one database
            // call.
            _syncDatabase.ResetErroredToWaiting();
        }
    }
}
