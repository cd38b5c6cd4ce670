/*
 * Tries to resolve an upload record's error automatically. A missing file or folder removes the
 * record from the manual upload database, and an over-quota error publishes an intent to show the
 * plan upsell. The return value tells the caller whether a fix was applied.
 */
using System;
using System.Diagnostics;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.UpsellWindow;

namespace Amazon.CloudDrive.Services.AutoFixError;

public class AutoFixErrorService : IAutoFixErrorService
{
    private readonly IEventService _eventService;
    /// <summary>
    /// Serializes the deletions made through this instance.
    /// </summary>
    private readonly object _dbLock;
    private readonly LateBound<IManualUploadDatabase> _manualUploadDatabase;

    public AutoFixErrorService(IEventService eventService,
        LateBound<IManualUploadDatabase> manualUploadDatabase)
    {
        if (eventService == null) throw new ArgumentNullException(nameof(eventService));
        if (manualUploadDatabase == null) throw new ArgumentNullException(nameof(manualUploadDatabase));

        _dbLock = new object();
        _eventService = eventService;
        _manualUploadDatabase = manualUploadDatabase;
    }

    public bool TryFixError(UploadRecord record)
    {
        if (record == null) throw new ArgumentNullException(nameof(record));

        var errorCode = record.ErrorCode;
        // Debug-only check. In release builds, an error not listed as fixable falls to the default
        // branch and returns false.
        Debug.Assert(AutoFixErrorHelper.FixableErrors.ContainsKey(errorCode));

        bool result;
        switch (errorCode)
        {
            case TransferError.FileNotFound:
            case TransferError.FolderNotFound:
                lock (_dbLock)
                {
                    // The database is resolved on each call, inside the lock, not at construction.
                    var manualUploadDatabase = _manualUploadDatabase.Invoke();
                    var entriesDeleted = manualUploadDatabase.DeleteUploadRecord(record);
                    // False when no row matched, such as a record that was already deleted.
                    result = entriesDeleted > 0;
                }

                break;
            case TransferError.CloudDriveOverQuota:
                _eventService.Publish(new ShowYourPlanIntent(UpsellType.OverQuotaUpload));
                // Counts as fixed once the intent is published.
                result = true;
                break;
            default:
                result = false;
                break;
        }

        return result;
    }
}
