// Stands in for Xamarin.Mac AppKit.NSPasteboardItem, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSPasteboardItem : NSObject
    {
        public virtual string[] Types => new string[0];
        public virtual string GetStringForType(string type) => null;
    }
}
