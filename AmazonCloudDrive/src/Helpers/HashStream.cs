using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// A stream that computes the MD5 and CRC32 of its content: while it is read from the start
	/// to the end (when hashRead is set), or at once by ComputeHash on a seekable stream.
	/// Md5Hash and Crc32Hash stay null until the whole content has been hashed.
	/// </summary>
	public class HashStream : DelegatingStream
	{
		private static readonly uint[] Crc32Table = CreateCrc32Table();

		private readonly bool _hashRead;
		private IncrementalHash _md5;
		private uint _crc;
		private long _hashedLength;

		/// <param name="useMd5CryptoServiceProvider">Kept for the callers; both ways use the platform MD5.</param>
		public HashStream(Stream innerStream, bool leaveOpen = false, bool useMd5CryptoServiceProvider = true, bool hashRead = true)
			: base(innerStream, !leaveOpen)
		{
			_hashRead = hashRead;
			ResetHash();
		}

		public byte[] Md5Hash { get; private set; }

		public byte[] Crc32Hash { get; private set; }

		public bool IsHashComputed => Md5Hash != null;

		/// <summary>
		/// Reads the whole stream from its start to hash it, then puts the position back. Returns
		/// false when the stream cannot seek (the hash then comes from reading it).
		/// </summary>
		public bool ComputeHash(CancellationToken cancellationToken = default)
		{
			if (IsHashComputed)
				return true;

			if (!InnerStream.CanSeek)
				return false;

			var position = InnerStream.Position;
			InnerStream.Position = 0;
			ResetHash();
			var buffer = new byte[81920];
			int read;
			while ((read = InnerStream.Read(buffer, 0, buffer.Length)) > 0)
			{
				cancellationToken.ThrowIfCancellationRequested();
				Append(buffer, 0, read);
			}

			FinishHash();
			InnerStream.Position = position;
			return true;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			var position = InnerStream.CanSeek ? InnerStream.Position : _hashedLength;
			var read = base.Read(buffer, offset, count);
			if (_hashRead && !IsHashComputed && position == _hashedLength)
			{
				if (read > 0)
					Append(buffer, offset, read);
				// Done at the end of the content: a read of nothing, or the last byte of a seekable stream.
				if ((read == 0 && count > 0) || (InnerStream.CanSeek && _hashedLength == InnerStream.Length))
					FinishHash();
			}

			return read;
		}

		public override int ReadByte()
		{
			var buffer = new byte[1];
			return Read(buffer, 0, 1) == 1 ? buffer[0] : -1;
		}

		public override System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			return System.Threading.Tasks.Task.FromResult(Read(buffer, offset, count));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_md5?.Dispose();

			base.Dispose(disposing);
		}

		private void ResetHash()
		{
			_md5?.Dispose();
			_md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
			_crc = 0xFFFFFFFF;
			_hashedLength = 0;
		}

		private void Append(byte[] buffer, int offset, int count)
		{
			_md5.AppendData(buffer, offset, count);
			_crc = UpdateCrc32(_crc, buffer, offset, count);
			_hashedLength += count;
		}

		private void FinishHash()
		{
			Md5Hash = _md5.GetHashAndReset();
			var crc = ~_crc;
			Crc32Hash = new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
		}

		/// <summary>
		/// Adds bytes to a running CRC32 (IEEE); start with 0xFFFFFFFF and invert the end value.
		/// </summary>
		internal static uint UpdateCrc32(uint crc, byte[] buffer, int offset, int count)
		{
			for (var i = offset; i < offset + count; i++)
				crc = Crc32Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}

		private static uint[] CreateCrc32Table()
		{
			var table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				var c = i;
				for (var k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[i] = c;
			}

			return table;
		}
	}
}
