// Stands in for Xamarin.Mac ObjCRuntime.NativeHandle, ObjCRuntime (Xamarin.Mac Objective-C bridge).
using System;

namespace ObjCRuntime
{
    public struct NativeHandle : IEquatable<NativeHandle>
    {
        public static readonly NativeHandle Zero = default;
        readonly IntPtr _handle;
        public NativeHandle(IntPtr handle) { _handle = handle; }
        public IntPtr Handle => _handle;
        public static implicit operator IntPtr(NativeHandle value) => value._handle;
        public static implicit operator NativeHandle(IntPtr value) => new NativeHandle(value);
        public static bool operator ==(NativeHandle left, NativeHandle right) => left._handle == right._handle;
        public static bool operator !=(NativeHandle left, NativeHandle right) => left._handle != right._handle;
        public bool Equals(NativeHandle other) => _handle == other._handle;
        public override bool Equals(object obj) => obj is NativeHandle other && Equals(other);
        public override int GetHashCode() => _handle.GetHashCode();
        public override string ToString() => "0x" + _handle.ToString("x");
    }
}
