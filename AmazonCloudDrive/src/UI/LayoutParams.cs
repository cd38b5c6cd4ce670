/*
 * Holds four float edge values, left, top, right and bottom, with NaN in all four fields marking
 * an unset value.
 */
using System;

namespace Amazon.CloudDrive.UI
{
    public struct LayoutParams
    {
        public float L { get; set; }
        public float T { get; set; }
        public float R { get; set; }
        public float B { get; set; }
        /// <summary>
        /// For example, FromLTRB(8) sets all four edges to 8.
        /// </summary>
        public static LayoutParams FromLTRB(float value)
        {
            return new LayoutParams { L = value, T = value, R = value, B = value };
        }

        public static LayoutParams Empty
        {
            get
            {
                return new LayoutParams { L = Single.NaN, T = Single.NaN, R = Single.NaN, B = Single.NaN };
            }
        }

        /// <summary>
        /// A zero-initialized default struct is not empty, because its fields are 0 and not NaN.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Single.IsNaN(L) && Single.IsNaN(T) && Single.IsNaN(R) && Single.IsNaN(B);
            }
        }

    }
}
