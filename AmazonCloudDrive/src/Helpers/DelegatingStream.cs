using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// A stream that hands every call on to an inner stream; subclasses override what they watch.
	/// The inner stream is disposed with this one only when disposeStream is set.
	/// </summary>
	public abstract class DelegatingStream : Stream
	{
		/// <summary>
		/// False by default: the caller keeps owning the inner stream and must dispose it.
		/// </summary>
		private readonly bool _disposeStream;

		protected DelegatingStream(Stream innerStream, bool disposeStream = false)
		{
			InnerStream = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
			_disposeStream = disposeStream;
		}

		public Stream InnerStream { get; }

		/// <summary>
		/// The file name of the inner stream, or its type name when it is no file.
		/// </summary>
		public string Name => (InnerStream as FileStream)?.Name ?? (InnerStream as DelegatingStream)?.Name ?? InnerStream.GetType().Name;

		public override bool CanRead => InnerStream.CanRead;

		public override bool CanSeek => InnerStream.CanSeek;

		public override bool CanWrite => InnerStream.CanWrite;

		public override bool CanTimeout => InnerStream.CanTimeout;

		/// <summary>
		/// Length and Position are the inner stream's, so a subclass that changes the byte count
		/// must override them too.
		/// </summary>
		public override long Length => InnerStream.Length;

		public override long Position
		{
			get => InnerStream.Position;
			set => InnerStream.Position = value;
		}

		public override int ReadTimeout
		{
			get => InnerStream.ReadTimeout;
			set => InnerStream.ReadTimeout = value;
		}

		public override int WriteTimeout
		{
			get => InnerStream.WriteTimeout;
			set => InnerStream.WriteTimeout = value;
		}

		public override void Flush() => InnerStream.Flush();

		public override Task FlushAsync(CancellationToken cancellationToken) => InnerStream.FlushAsync(cancellationToken);

		public override long Seek(long offset, SeekOrigin origin) => InnerStream.Seek(offset, origin);

		public override void SetLength(long value) => InnerStream.SetLength(value);

		/// <summary>
		/// ReadByte and ReadAsync go straight to the inner stream rather than through Read, so a
		/// subclass that overrides only Read does not see bytes read those ways.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) => InnerStream.Read(buffer, offset, count);

		public override int ReadByte() => InnerStream.ReadByte();

		public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
			InnerStream.ReadAsync(buffer, offset, count, cancellationToken);

		public override void Write(byte[] buffer, int offset, int count) => InnerStream.Write(buffer, offset, count);

		public override void WriteByte(byte value) => InnerStream.WriteByte(value);

		public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
			InnerStream.WriteAsync(buffer, offset, count, cancellationToken);

		protected override void Dispose(bool disposing)
		{
			// Only on an explicit Dispose; a finalizer run never touches the inner stream.
			// base.Dispose is called in every case.
			if (disposing && _disposeStream)
				InnerStream.Dispose();

			base.Dispose(disposing);
		}
	}
}
