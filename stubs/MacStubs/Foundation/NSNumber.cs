// Stands in for Xamarin.Mac Foundation.NSNumber, Foundation (macOS base framework): holds a double and the kind of number it was made from.
using System;

namespace Foundation
{
    public class NSNumber : NSObject, IComparable<NSNumber>
    {
        /// <summary>
        /// Held as a double, so integers beyond 2^53 lose precision here, unlike Cocoa's NSNumber,
        /// which keeps 64-bit integers exact.
        /// </summary>
        readonly double _value;
        readonly TypeCode _kind;
        public NSNumber(double value) : this(value, TypeCode.Double) { }
        public NSNumber(int value) : this(value, TypeCode.Int32) { }
        public NSNumber(long value) : this(value, TypeCode.Int64) { }
        public NSNumber(bool value) : this(value ? 1 : 0, TypeCode.Boolean) { }
        public NSNumber(float value) : this(value, TypeCode.Single) { }
        public NSNumber(nfloat value) : this((double)value, TypeCode.Double) { }
        internal NSNumber(double value, TypeCode kind) { _value = value; _kind = kind; }
        // Like Cocoa's shared @YES and @NO, so a boolean read back is the same object.
        static readonly NSNumber True = new NSNumber(true), False = new NSNumber(false);
        public static NSNumber FromBoolean(bool value) => value ? True : False;
        public static NSNumber FromInt64(long value) => new NSNumber(value);
        public static NSNumber FromUInt64(ulong value) => new NSNumber(value, TypeCode.UInt64);
        public static NSNumber FromDouble(double value) => new NSNumber(value);
        public bool BoolValue => _value != 0;
        public int Int32Value => (int)_value;
        public long Int64Value => (long)_value;
        public uint UInt32Value => (uint)_value;
        public double DoubleValue => _value;
        public float FloatValue => (float)_value;
        public string StringValue => ToString();
        public static implicit operator NSNumber(int value) => new NSNumber(value);
        public static implicit operator NSNumber(long value) => new NSNumber(value);
        public static implicit operator NSNumber(double value) => new NSNumber(value);
        public static implicit operator NSNumber(bool value) => new NSNumber(value);
        public static explicit operator int(NSNumber value) => value.Int32Value;
        public static explicit operator long(NSNumber value) => value.Int64Value;
        public static explicit operator double(NSNumber value) => value.DoubleValue;
        public static explicit operator bool(NSNumber value) => value.BoolValue;
        public int CompareTo(NSNumber other) => _value.CompareTo(other?._value ?? double.MinValue);
        public override bool Equals(NSObject obj) => obj is NSNumber other && other._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _kind == TypeCode.Boolean ? (_value != 0 ? "1" : "0") : _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public long LongValue => (long)_value;
    }
}
