// Stands in for Xamarin.Mac Foundation.NSMutableAttributedString, Foundation (macOS base framework).
using System;
using AppKit;

namespace Foundation
{
    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() { }
        public NSMutableAttributedString(string str) : base(str) { }
        public NSMutableAttributedString(NSAttributedString other) : base(other?.Value, other?.Attributes) { }
        public NSMutableAttributedString(string str, NSStringAttributes attributes) : base(str, attributes) { }
        public void Append(NSAttributedString attrString) => Value += attrString?.Value;
        public void Append(NSAttributedString attrString, params object[] attributes) => Append(attrString);
        public void AddAttribute(NSString attributeName, NSObject value, NSRange range) => Attributes.Dictionary[attributeName] = value;
        public void AddAttributes(NSStringAttributes attrs, NSRange range) { foreach (var kv in attrs.Dictionary) Attributes.Dictionary[kv.Key] = kv.Value; }
        public void SetAttributes(NSStringAttributes attrs, NSRange range) => Attributes = attrs;
        public void RemoveAttribute(string name, NSRange range) => Attributes.Dictionary.Remove(new NSString(name));
        public void BeginEditing() { }
        public void EndEditing() { }
        public void Replace(NSRange range, string newValue) => Value = Value.Remove((int)range.Location, (int)range.Length).Insert((int)range.Location, newValue ?? "");

    }
}
