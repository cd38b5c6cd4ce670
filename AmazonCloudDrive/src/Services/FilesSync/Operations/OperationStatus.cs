/*
 * Flags enum for how an operation ended; each did-not-run reason carries DidNotRun (0x400), so
 * ContextCanceled is 0xC00 and CouldNotGetSlot is 0x4400.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    [Flags]
    public enum OperationStatus
    {
        Completed               = 0x001,
        Suspended               = 0x002,
        DidNotRun               = 0x400,
        ContextCanceled         = DidNotRun | 0x800,
        CouldNotRun             = DidNotRun | 0x1000,
        CouldNotSetRunning      = DidNotRun | 0x2000,
        CouldNotGetSlot         = DidNotRun | 0x4000,
        Failed                  = 0x100000,
        FailedForUnknownReason  = Failed    | 0x200000,
        /// <summary>
        /// An alias with the same value, 0x300000, as FailedForUnknownReason.
        /// </summary>
        UnknownError            = FailedForUnknownReason,
        /// <summary>
        /// 0x500000 contains the Failed bit 0x100000, so HasFlag(Failed) is true for this value.
        /// </summary>
        CompletedWithProblems   = 0x500000
    }
}
