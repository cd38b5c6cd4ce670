/*
 * Extension helpers that test byte arrays against fixed signature prefixes held in static arrays,
 * and format bytes as lower-case hex. The Is* checks all go through ByteCompare, which matches
 * only a prefix, so callers may pass a whole read buffer.
 */
using System;

namespace Amazon.CloudDrive.Helpers {
  public static class ByteExtensions {
    static readonly byte[] JpegHeader = { 0xFF, 0xD8, 0xFF, 0xE0 };
    static readonly byte[] JpegTrailer = { 0xFF, 0xD9 };
    static readonly byte[] PngHeader = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

    /// <summary>
    /// Unlike the other checks, this accepts only an array of exactly two bytes and compares it
    /// with the first two bytes of JpegHeader, so three matching bytes return false.
    /// </summary>
    public static bool IsJpegBom(this byte[] byteOrderMark) {
      if (byteOrderMark == null)
        throw new ArgumentNullException(nameof(byteOrderMark), "[NullGuard] byteOrderMark is null.");

      if (byteOrderMark.Length != 2) {
        return false;
      }
      return byteOrderMark[0] == JpegHeader[0] && byteOrderMark[1] == JpegHeader[1];
    }

    public static bool IsJpegHeader(this byte[] buffer) {
      if (buffer == null)
        throw new ArgumentNullException(nameof(buffer), "[NullGuard] buffer is null.");

      return ByteCompare(buffer, JpegHeader);
    }

    public static bool IsJpegTrailer(this byte[] buffer) {
      if (buffer == null)
        throw new ArgumentNullException(nameof(buffer), "[NullGuard] buffer is null.");

      return ByteCompare(buffer, JpegTrailer);
    }

    public static bool IsPngHeader(this byte[] buffer) {
      if (buffer == null)
        throw new ArgumentNullException(nameof(buffer), "[NullGuard] buffer is null.");

      return ByteCompare(buffer, PngHeader);
    }

    /// <summary>
    /// Prefix match: a buffer longer than expected can still match, while a shorter one, including
    /// an empty array, returns false before any indexing.
    /// </summary>
    static bool ByteCompare(byte[] buffer, byte[] expected) {
      if (buffer.Length < expected.Length) {
        return false;
      }

      for (int i = 0; i < expected.Length; i++) {
        if (expected[i] != buffer[i]) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Lower-case hex of the bytes, as the cloud reports MD5 sums.
    /// </summary>
    public static string ToHexString(this byte[] bytes) {
      if (bytes == null)
        throw new ArgumentNullException(nameof(bytes), "[NullGuard] bytes is null.");

      // Convert.ToHexString yields upper case, so the result is lowered; for example {0xAB, 0x01}
      // gives "ab01".
      return Convert.ToHexString(bytes).ToLowerInvariant();
    }
  }
}
