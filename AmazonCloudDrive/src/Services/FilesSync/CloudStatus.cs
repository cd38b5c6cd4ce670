/*
 * Flags enum for an item's cloud sync state; NotSelected combines with Unsynced into 0x401 and
 * with Synced into 0x420, as the two named pairs show.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync
{
    [Flags]
    public enum CloudStatus
    {
        None = 0x00,
        Unsynced = 0x001,
        ColdBoot = 0x002,
        Synced = 0x020,
        NotSelected = 0x400,
        NotSelectedAndUnsynced = Unsynced | NotSelected,
        NotSelectedAndSynced = Synced | NotSelected
    }
}
