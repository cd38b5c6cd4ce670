/*
 * Holds the application's color palette and text size constants. Colors for the light and dark
 * themes are kept as six-digit hex strings in two arrays indexed by the Colors enum value. Each
 * array's order must match the enum's member order. GetByteArrayFromColorToken looks up a token's
 * string for a theme and turns it into three bytes through StringToByteArray and GetHexVal.
 */
using System;

namespace Amazon.CloudDrive.UI
{
    public static class Theme
    {
        /// <summary>
        /// Alpha byte values out of 255, for example 0x33 is 51, which is 20 percent.
        /// </summary>
        public static byte Transparency10 = 0x19;
        public static byte Transparency20 = 0x33;
        public static byte Transparency70 = 0xB2;

        /// <summary>
        /// Each member's numeric value is its index into _light and _dark, which both hold 30
        /// entries; a new member needs an entry at the same position in both arrays, or the lookup
        /// throws IndexOutOfRangeException.
        /// </summary>
        public enum Colors
        {
            Primary,
            Background,
            Secondary1,
            Secondary2,
            Secondary3,
            Secondary4,
            Secondary5,
            Accent1,
            Accent2,
            Accent3,
            Accent4,
            Accent5,
            FAB,
            Elevation1,
            Elevation2,
            SuccessSmallText,
            Success,
            SuccessDisabled,
            WarningSmallText,
            Warning,
            WarningDisabled,
            DangerSmallText,
            Danger,
            DangerDisabled,
            InfoBannerBlue,
            SimplificationUploadingError,
            BackgroundWindow,
            BackgroundComponent,
            TableHeaderBackground,
            BackgroundDragDrop
        }

        /// <summary>
        /// Light palette, one entry per Colors member in declaration order.
        /// </summary>
        private static string[] _light = new string[]
        {
            // Primary
            "111111", // Primary 100

            // Background
            "FFFFFF", // Grayscale 0

            // Secondary
            "747474", // Grayscale 55
            "A9A9A9", // Grayscale 40
            "C6C6C6", // Grayscale 30
            "E4E4E4", // Grayscale 20
            "F1F1F1", // Grayscale 10

            // Accent
            "00524E", // Teal 100
            "027D76", // Teal 60
            "18A599", // Teal 40
            "31DCCD", // Teal 30
            "99F1ED", // Teal 10

            // FAB
            "FFFFFF", // Grayscale 0

            // Elevation
            "FFFFFF", // Grayscale 0
            "FFFFFF", // Grayscale 0

            // Success
            "3C7E1F", // Spring Blossom 100
            "68BC44", // Spring Blossom 60
            "68BC44", // Spring Blossom 60

            // Warning
            "CC4C32", // Sunset 100
            "FFA724", // Sunset 60
            "FFA724", // Sunset 60

            // Danger
            "AD0A30", // Cherry Blossom 100
            "EB1144", // Cherry Blossom 60
            "EB1144", // Cherry Blossom 60

            // Info
            "D1F1FE", // Midnight 10

            // Simplification uploading Error
            "CC4C32", // Sunset 100

            // Backgrounds
            "FAFAFA",
            "F8F8F8",
            "FCFCFC",
            "EFF9F8", // Teal 10, Mixed 80%
        };

        /// <summary>
        /// Dark palette, in the same order as _light and the Colors enum.
        /// </summary>
        private static string[] _dark = new string[]
        {
            // Primary
            "FFFFFF",

            // Background
            "111111",

            // Secondary
            "A9A9A9",
            "7A7A7A",
            "4B4B4B",
            "2B2B2B",
            "1D1D1D",

            // Accent
            "00524E", // Teal 100
            "027D76", // Teal 60
            "18A599", // Teal 40
            "31DCCD", // Teal 30
            "99F1ED", // Teal 10

            // FAB
            "111111",

            // Elevation
            "1D1D1D",
            "1D1D1D",

            // Success
            "448C25", // Spring Blossom 100
            "68BC44", // Spring Blossom 60
            "DCFFCC", // Spring Blossom 30

            // Warning
            "CC4C32", // Sunset 100
            "FFA724", // Sunset 60
            "FFA724", // Sunset 60  

            // Danger
            "AD0A30", // Cherry Blossom 100
            "EB1144", // Cherry Blossom 60
            "F9D5E2", // Cherry Blossom 30

            // Info
            "D1F1FE", // Midnight 10

            // Simplification uploading Error
            "CC4C32", // Sunset 100

            // Backgrounds
            "050505",
            "050505",
            "030303",
            "100708", // Cherry Red 100, Mixed 5%
        };

        public static string GetThemeColorHexStringValue(ThemeMode usingTheme, Colors index)
        {
            // Any ThemeMode other than Light or Dark falls back to the light palette; for example,
            // Colors.Accent1 casts to 7 and reads the eighth entry.
            return usingTheme switch
            {
                ThemeMode.Light =>  _light[((int)index)   ],        
                ThemeMode.Dark =>   _dark[((int)index)    ],
                _ =>                _light[((int)index)   ],        
            };  
        }

        /// <summary>
        /// Maps a character by its code: below 58 ("0" to "9") subtracts 48, below 97 subtracts 55
        /// so "A" to "F" give 10 to 15, and anything from 97 up, including lowercase hex digits,
        /// returns -1; for example, "B" is 66 and gives 11.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            int val = hex;
            return val < 58 ? val - 48 : (val < 97 ? val - 55 : -1);
        }

        public static byte[] StringToByteArray(string hex)
        {
            if (hex == null) throw new ArgumentNullException(nameof(hex));
            // A string of odd length, such as five characters, is rejected before any conversion.
            if (hex.Length % 2 == 1) throw new Exception("Must supply two chars per hex value");
            var arr = new byte[hex.Length >> 1];
            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // The first character of each pair is the high nibble shifted left by 4, and the
                // second is added to it; for example, "A9" gives (10 << 4) + 9 = 169.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }
            return arr!;
        }

        /// <summary>
        /// Returns one byte per character pair, so a six-character palette entry gives three bytes
        /// in the order they appear in the string.
        /// </summary>
        public static byte[] GetByteArrayFromColorToken(ThemeMode theme, Colors colorToken)
        {
            string hexValueString = GetThemeColorHexStringValue(theme, colorToken);
            return StringToByteArray(hexValueString)!;
        }

        // Constants from style guide
        public const int Size1 = 34;
        public const int Size2 = 28;
        public const int Size3 = 22;
        public const int Size4 = 20;
        public const int Size5 = 16;
        public const int Size6 = 14;
        public const int Size7 = 12;
        public const int Size8 = 11;

        // constants used on common properties across components
        public const int FontSizeSmall = 14;

        // constants to be used on login page
        public const int FontSize2 = 24;
        public const int FtueTitleSize = 36;
        public const int FtueDescriptionSize = 20;
        public const int FtueDescriptionSize2 = 16;
        public const int FtueLinkSize = 15;
    }
}
