// Stands in for Xamarin.Mac Foundation.NSString, Foundation (macOS base framework): holds a .NET string.
using System;
using System.Linq;
using System.IO;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace Foundation
{
    public class NSString : NSObject, IComparable<NSString>
    {
        public static readonly NSString Empty = new NSString("");
        readonly string _value;
        public NSString() : this("") { }
        public NSString(string value) { _value = value ?? ""; }
        public NSString(NSData data, NSStringEncoding encoding) { _value = data?.ToString() ?? ""; }
        public nint Length => _value.Length;
        public static NSString FromData(NSData data, NSStringEncoding encoding) => data == null ? null : new NSString(data.ToString());
        public static string FromHandle(IntPtr handle) => Runtime.GetNSObject(handle)?.ToString();
        public static implicit operator string(NSString value) => value?._value;
        public static explicit operator NSString(string value) => value == null ? null : new NSString(value);
        public NSString StringByAppendingPathComponent(string component) => new NSString(Path.Combine(_value, component));
        public NSString ExpandTildeInPath() => new NSString(_value.StartsWith("~") ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + _value.Substring(1) : _value);
        public string PathExtension => Path.GetExtension(_value).TrimStart('.');
        public string LastPathComponent => Path.GetFileName(_value.TrimEnd('/'));
        public NSData Encode(NSStringEncoding encoding, bool allowLossyConversion = false) => NSData.FromString(_value);
        public int CompareTo(NSString other) => string.CompareOrdinal(_value, other?._value);
        public override bool Equals(NSObject obj) => obj is NSString other && other._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value;
        public NSString CreateStringByAddingPercentEscapes(NSStringEncoding encoding) => new NSString(Uri.EscapeUriString(_value));
        public NSString DeleteLastPathComponent() => new NSString(Path.GetDirectoryName(_value.TrimEnd('/')) ?? "");
        public bool Contains(NSString str) => _value.Contains(str?._value ?? "");
        public bool Contains(string str) => _value.Contains(str ?? "");
        public CGRect GetBoundingRect(CGSize size, NSStringDrawingOptions options, NSStringAttributes attributes, NSObject context) => new CGRect(CGPoint.Empty, MeasureText(attributes?.Font?.PointSize ?? 13));
        public void DrawString(CGRect rect, NSDictionary attributes) { }
        public void DrawString(CGPoint point, NSDictionary attributes) { }
        public CGSize StringSize(NSDictionary attributes) => MeasureText(13);
        CGSize MeasureText(nfloat pointSize) { var lines = _value.Split('\n'); return new CGSize(Math.Ceiling(lines.Max(l => l.Length) * (double)pointSize * 0.55), Math.Ceiling(lines.Length * (double)pointSize * 1.2)); }
    }
}
