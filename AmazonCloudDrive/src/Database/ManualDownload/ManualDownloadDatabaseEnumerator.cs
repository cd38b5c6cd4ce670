/*
 * Hands out download records whose status is Waiting or Retrying, one at a time, fetching them
 * from the database in batches of up to 250. MoveNext refills a local queue only when it is empty,
 * then takes the next record as current. Reading Current asks the database to mark that record as
 * processing and skips ahead until a record actually reaches Processing status. Reset and Dispose
 * drop the queued records and the current one.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Database.ManualDownload
{
    public class ManualDownloadDatabaseEnumerator : IEnumerator<DownloadRecord>
    {
        /// <summary>
        /// Maximum number of records requested from GetAll per refill.
        /// </summary>
        private const int Count = 250;
        private readonly IManualDownloadDatabase _db;
        private readonly Queue<DownloadRecord> _queue;
        private readonly object _currentLock;

        private DownloadRecord _current;

        public ManualDownloadDatabaseEnumerator(
            IManualDownloadDatabase db)
        {
            if (db == null)
            {
                throw new ArgumentNullException(
                    nameof(db),
                    "[NullGuard] db is null.");
            }

            _currentLock = new object();

            _db = db;
            _queue = new Queue<DownloadRecord>();
            _current = null;
        }

        public void Dispose()
        {
            Reset();
        }

        public DownloadRecord Current
        {
            get
            {
                lock (_currentLock)
                {
                    // If SetProcessing leaves a record unchanged, MoveNext replaces it, so the
                    // loop returns null once no records remain.
                    while (_current != null)
                    {
                        _db.SetProcessing(_current, DateTimeOffset.Now);
                        if (_current.Status == TransferStatus.Processing)
                        {
                            return _current;
                        }
                        MoveNext();
                    }

                    return _current;
                }
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            // A new batch is queried only after the previous one is used up; an empty result
            // leaves _current null, so MoveNext returns false.
            if (_queue.Count == 0)
            {
                var records = _db.GetAll(TransferStatus.Waiting | TransferStatus.Retrying, Count, null, false);
                foreach (var record in records)
                {
                    _queue.Enqueue(record);
                }
            }

            lock (_currentLock)
            {
                _current = null;
                if (_queue.Count > 0)
                {
                    _current = _queue.Dequeue();
                }

                return _current != null;
            }
        }

        public void Reset()
        {
            _queue.Clear();
            lock (_currentLock)
            {
                _current = null;
            }
        }
    }
}
