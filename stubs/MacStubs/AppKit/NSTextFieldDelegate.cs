// Stands in for Xamarin.Mac AppKit.NSTextFieldDelegate, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSTextFieldDelegate : NSObject, INSTextFieldDelegate
    {
        public virtual void Changed(NSNotification notification) { }
        public virtual void EditingBegan(NSNotification notification) { }
        public virtual void EditingEnded(NSNotification notification) { }
    }
}
