/*
 * Generic inclusive interval whose constructor, using CompareTo, rejects a Start greater than End.
 */
using System;

namespace Amazon.CloudDrive.Intervals {
    public class Range<T> where T : IComparable<T> {
        public T Start { get; set; }

        public T End { get; set; }

        public Range(T start, T end) {
            if (start.CompareTo(end) > 0) {
                throw new ArgumentException($"Invalid Range: Start[{start}] of a range cannot be greater than End[{end}]");
            }

            Start = start;
            End = end;
        }

        public bool IsWithinRange(T value) {
            // Both ends count: Range(9, 17) contains 9 and 17.
            return value.CompareTo(Start) >= 0 && value.CompareTo(End) <= 0;
        }
    }
}
