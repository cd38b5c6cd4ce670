// Stands in for Xamarin.Mac Foundation.NSUndoManager, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSUndoManager : NSObject
    {
        public NSUndoManager() { }
        public virtual void RemoveAllActions() { }
    }
}
