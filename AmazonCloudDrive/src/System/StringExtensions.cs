using System;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Packs four characters big-endian into one code, e.g. "abcd" gives 0x61626364. Only the
        /// low byte of each character fits its slot; a character above 0xFF overlaps the slot to
        /// its left.
        /// </summary>
        public static uint GetAppleEventEnumCodeValue(this String s)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            // Anything other than exactly four characters is rejected, since every character fills
            // a fixed eight-bit slot.
            if (s.Length != 4) throw new ArgumentOutOfRangeException(nameof(s), s.Length, "The length of the Apple Enum must be four characters.");
            const int fourthByteOffset = 24;
            const int thirdByteOffset = 16;
            const int secondByteOffset = 8;
            return (((uint)s[0]) << fourthByteOffset) | (((uint)s[1]) << thirdByteOffset) | (((uint)s[2]) << secondByteOffset) | (s[3]);
        }

        /// <summary>
        /// CRC32 of the UTF-8 bytes, used to spread devices (by serial id) over experiment buckets.
        /// </summary>
        public static uint ToCrc32(this String s)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            var bytes = Text.Encoding.UTF8.GetBytes(s);
            return ~Amazon.CloudDrive.Helpers.HashStream.UpdateCrc32(0xFFFFFFFF, bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The device's place, 0 to 99, in a percentage roll-out (compared with a DialUpValue).
        /// </summary>
        public static uint ToDialupValue(this String s)
        {
            return s.ToCrc32() % 100;
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 bytes: a short stable key for a text (crash buckets,
        /// local ids).
        /// </summary>
        public static string ToHashString(this String s)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            return Convert.ToHexString(Security.Cryptography.MD5.HashData(Text.Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
        }

        /// <summary>
        /// The bytes of a hex text, e.g. an MD5 for the Content-MD5 header.
        /// </summary>
        public static byte[] ToByteArray(this String hex)
        {
            if (hex == null) throw new ArgumentNullException(nameof(hex));
            return Convert.FromHexString(hex);
        }

        /// <summary>
        /// Whether the file name has a photo extension the service supports.
        /// </summary>
        public static bool IsImageType(this String fileName) => Amazon.CloudDrive.Helpers.SupportedContentTypes.SupportedMimeMapping.IsImageType(fileName);

        /// <summary>
        /// Whether the file name has a video extension the service supports.
        /// </summary>
        public static bool IsVideoType(this String fileName) => Amazon.CloudDrive.Helpers.SupportedContentTypes.SupportedMimeMapping.IsVideoType(fileName);
    }
}
