/*
 * Disposable source of upload slots, returned as a sequence.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    public interface IUploadStrategy : IDisposable
    {
        IEnumerable<Slot> GetSlots();
    }
}
