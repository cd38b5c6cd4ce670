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
    }
}
