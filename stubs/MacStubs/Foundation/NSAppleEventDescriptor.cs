// Stands in for Xamarin.Mac Foundation.NSAppleEventDescriptor, Foundation (macOS base framework): keeps parameters by keyword.
using System;
using System.Collections.Generic;

namespace Foundation
{
    public class NSAppleEventDescriptor : NSObject
    {
        readonly Dictionary<uint, NSAppleEventDescriptor> _params = new Dictionary<uint, NSAppleEventDescriptor>();
        public NSAppleEventDescriptor() { }
        public NSAppleEventDescriptor(string value) { StringValue = value; }
        public static NSAppleEventDescriptor FromString(string value) => new NSAppleEventDescriptor(value);
        public static NSAppleEventDescriptor DescriptorWithEnumCode(uint enumerator) => new NSAppleEventDescriptor { _enumCode = enumerator };
        public string StringValue { get; private set; }
        uint _enumCode;
        public uint EnumCodeValue() => _enumCode;
        public NSAppleEventDescriptor ParamDescriptorForKeyword(uint keyword) => _params.TryGetValue(keyword, out var d) ? d : null;
        public void SetParamDescriptorforKeyword(NSAppleEventDescriptor descriptor, uint keyword) => _params[keyword] = descriptor;
        public override string ToString() => StringValue ?? base.ToString();
        public AEEventID EventID { get; set; }
        public AEEventClass EventClass { get; set; }
    }
}
