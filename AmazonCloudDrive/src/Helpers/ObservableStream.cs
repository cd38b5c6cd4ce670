/*
 * A stream wrapper that reports through observables the byte count of each Read and of each Write.
 * Disposing it completes both observables once, guarded by a lock and flag, before base disposal.
 */
using System;
using System.IO;
using System.Reactive.Subjects;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
	[PublicAPI]
	public class ObservableStream : DelegatingStream
	{
		private readonly object _disposeLock;
		private readonly Subject<int> _onRead;
		private readonly Subject<int> _onWrite;

		private bool _disposed;

		public ObservableStream([NotNull] Stream innerStream, bool disposeStream = false)
			: base(innerStream, disposeStream)
		{
			if (innerStream == null)
				throw new ArgumentNullException(nameof(innerStream), "[NullGuard] innerStream is null.");

			_disposeLock = new object();
			_onRead = new Subject<int>();
			_onWrite = new Subject<int>();
			_disposed = false;
		}

		public IObservable<int> OnRead => _onRead;

		public IObservable<int> OnWrite => _onWrite;

		[NotNull]
		public override string ToString()
		{
			return "ObservableStream(" + Name + ")";
		}

		protected void ReadCompleted()
		{
			_onRead?.OnCompleted();
		}

		protected void WriteCompleted()
		{
			_onWrite?.OnCompleted();
		}

		protected override void Dispose(bool disposing)
		{
			lock (_disposeLock)
			{
				// The flag, checked under the lock, keeps a repeated Dispose from completing the
				// subjects again.
				if (!_disposed)
				{
					ReadCompleted();
					WriteCompleted();
					_disposed = true;
				}
			}

			// Observers complete while the inner stream can still be read for its length.
			base.Dispose(disposing);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer), "[NullGuard] buffer is null.");

			// The reported value is what base.Read returns, which may be less than count.
			var read = base.Read(buffer, offset, count);
			_onRead.OnNext(read);
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer), "[NullGuard] buffer is null.");

			base.Write(buffer, offset, count);
			// Write returns nothing, so the requested count is what gets reported.
			_onWrite.OnNext(count);
		}
	}
}
