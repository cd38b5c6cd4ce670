/*
 * Hands out upload slots one at a time to a parallel runner. The slot sequence is taken from the
 * upload strategy once, at construction. Each slot handed out is marked as processing in the
 * manual-upload database with the current time. Enumeration ends when the sequence runs out, when
 * the caller's token is cancelled, or after StopEnumerating cancels the internal token. Dispose
 * releases the strategy.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.ManualUpload.UploadStrategy;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.ManualUpload
{
    public class ManualUploadContext : IParallelEnumerator<Slot>, IManualUploadContext, IDisposable
    {
        public ManualUploadContext(IUploadStrategy uploadStrategy, IManualUploadDatabase db)
        {
            App.NullGuard(uploadStrategy, db);

            _uploadStrategy = uploadStrategy;
            _breakLoopToken = new CancellationTokenSource();
            _db = db;
            _slotQueue = _uploadStrategy.GetSlots().GetEnumerator();
        }

        private readonly IUploadStrategy _uploadStrategy;
        private readonly IManualUploadDatabase _db;

        private readonly CancellationTokenSource _breakLoopToken;
        private readonly IEnumerator<Slot> _slotQueue;

        public void Dispose()
        {
            _uploadStrategy.Dispose();
        }

        public void StopEnumerating() { _breakLoopToken.Cancel(); }

        public bool TryMoveNext(int index, int runningCount, [CanBeNull] out Slot value, CancellationToken cancellationToken)
        {
            // Both tokens are checked before the enumerator advances, so a stopped context
            // consumes no further slots and marks none as processing.
            if (cancellationToken.IsCancellationRequested || _breakLoopToken.IsCancellationRequested)
            {
                value = null;
                return false;
            }

            if (_slotQueue.MoveNext())
            {
                value = _slotQueue.Current;
                _db.SetProcessing(value.Record, DateTimeOffset.Now);
                return true;
            }

            value = null;
            return false;
        }
    }
}
