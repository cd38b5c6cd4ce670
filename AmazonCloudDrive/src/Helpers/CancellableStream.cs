/*
 * Wraps a stream so that reads, writes, seeks, flushes and the async and Begin calls first check
 * for cancellation and throw instead of reaching the inner stream. The stream counts as cancelled
 * once its token source is cancelled, once an exception has been set through Cancel(Exception), or
 * once it is disposed. Cancel() cancels the token and notifies OnCancel subscribers. One lock
 * guards the stored exception, the disposed flag and the token source, so cancelling, disposing
 * and checking do not interleave.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Implements a stream with a cancellation token support
    /// </summary>
    public class CancellableStream : ObservableStream
    {
        /// <summary>
        /// Owned by this stream and disposed with it, even when the caller supplied it.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Emits one value for each Cancel() call made before disposal.
        /// </summary>
        private readonly Subject<Unit> _onCancel;
        private readonly object _disposeLock = new object();

        /// <summary>
        /// Once set, every guarded call throws this same exception instance.
        /// </summary>
        private Exception _cancelException;
        private bool _disposed;

        /// <summary>
        /// The stream owns the token source (a new one when none is given) and disposes it.
        /// </summary>
        public CancellableStream(Stream innerStream, CancellationTokenSource cancellationTokenSource, bool disposeStream = false)
            : base(innerStream, disposeStream)
        {
            _onCancel = new Subject<Unit>();
            // A null source is replaced with a fresh one, so later code never sees a null source.
            _cancellationTokenSource = cancellationTokenSource ?? new CancellationTokenSource();
            _disposed = false;
        }

        /// <summary>
        /// Follows the given token through a linked source that the stream owns.
        /// </summary>
        public CancellableStream(Stream innerStream, CancellationToken cancellationToken, bool disposeStream = false)
            : this(innerStream, CancellationTokenSource.CreateLinkedTokenSource(cancellationToken), disposeStream)
        {
        }

        /// <summary>
        /// Repeated Cancel() calls emit repeatedly, because nothing checks whether the token was
        /// already cancelled.
        /// </summary>
        public IObservable<Unit> OnCancel
        {
            get
            {
                return _onCancel;
            }
        }

        public CancellationToken CancellationToken
        {
            get
            {
                return _cancellationTokenSource.Token;
            }
        }

        public override string ToString()
        {
            return "CancellableStream(" + Name + ")";
        }

        /// <summary>
        /// The base stream is disposed first. The flag makes repeated Dispose calls dispose the
        /// token source only once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            lock (_disposeLock)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _cancellationTokenSource?.Dispose();
                }
            }
        }

        /// <summary>
        /// Each synchronous override checks once before delegating; an operation already in
        /// progress is not interrupted by this check.
        /// </summary>
        public override void Flush()
        {
            EnsureNotCancelled();
            base.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            EnsureNotCancelled();
            return base.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            EnsureNotCancelled();
            base.SetLength(value);
        }

        public override void WriteByte(byte value)
        {
            EnsureNotCancelled();
            base.WriteByte(value);
        }

        public override int ReadByte()
        {
            EnsureNotCancelled();
            return base.ReadByte();
        }

        /// <summary>
        /// Cancellation is checked only before the call starts. The caller's token is forwarded
        /// unchanged and is not linked to this stream's source.
        /// </summary>
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            EnsureNotCancelled();
            return base.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            EnsureNotCancelled();
            return base.ReadAsync(buffer, offset, count, cancellationToken);
        }

        public override Task CopyToAsync(Stream destination, int bufferSize, CancellationToken cancellationToken)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            EnsureNotCancelled();
            return base.CopyToAsync(destination, bufferSize, cancellationToken);
        }

        /// <summary>
        /// Null callback and state are rejected here, before the cancellation check.
        /// </summary>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            EnsureNotCancelled();
            return base.BeginWrite(buffer, offset, count, callback, state);
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            EnsureNotCancelled();
            return base.BeginRead(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// The exception filter runs only when the stream is cancelled. EnsureNotCancelled then
        /// throws the stored exception or OperationCanceledException in place of the inner failure.
        /// For example, an IOException raised after Cancel() reaches the caller as
        /// OperationCanceledException.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            try
            {
                EnsureNotCancelled();
                return base.Read(buffer, offset, count);
            }
            catch (Exception e) when (IsCanceled)
            {
                App.Logger.Debug(e, "caught an exception, but the stream was canceled so it is being rethrown as the default canceled exception.");
                EnsureNotCancelled();
                throw;
            }
        }

        /// <summary>
        /// Same replacement rule as Read: a failure after cancellation surfaces as the cancellation
        /// exception.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            try
            {
                EnsureNotCancelled();
                base.Write(buffer, offset, count);
            }
            catch (Exception e) when (IsCanceled)
            {
                App.Logger.Debug(e, "caught an exception, but the stream was canceled so it is being rethrown as the default canceled exception.");
                EnsureNotCancelled();
                throw;
            }
        }

        /// <summary>
        /// Read without the lock, which is enough for the catch filters that only choose whether to
        /// translate an exception.
        /// </summary>
        private bool IsCanceled
        {
            get
            {
                return (_cancelException != null) || _disposed || _cancellationTokenSource.IsCancellationRequested;
            }
        }

        /// <summary>
        /// The order sets precedence. After Cancel(new IOException()), both the stored exception
        /// and the token are set, so callers get the IOException rather than
        /// OperationCanceledException.
        /// </summary>
        private void EnsureNotCancelled()
        {
            lock (_disposeLock)
            {
                if (_cancelException != null)
                {
                    throw _cancelException;
                }

                if (_disposed)
                {
                    throw new OperationCanceledException(_cancellationTokenSource.Token);
                }

                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Stores the exception and cancels inside one lock, so no check can see the cancelled
        /// token without the exception. The nested lock in Cancel() re-enters the same monitor.
        /// After disposal the exception is still stored.
        /// </summary>
        public void Cancel(Exception exc)
        {
            if (exc == null)
            {
                throw new ArgumentNullException("exc");
            }
            lock (_disposeLock)
            {
                _cancelException = exc;
                Cancel();
            }
        }

        /// <summary>
        /// Does nothing after disposal. Token callbacks and OnCancel subscribers run synchronously
        /// while the lock is held.
        /// </summary>
        public void Cancel()
        {
            lock (_disposeLock)
            {
                if (!_disposed)
                {
                    _cancellationTokenSource.Cancel();
                    _onCancel.OnNext(Unit.Default);
                }
            }
        }
    }
}
