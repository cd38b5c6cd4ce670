// Stands in for Xamarin.Mac AppKit.NSStoryboardSegue, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSStoryboardSegue : NSObject
    {
        public NSStoryboardSegue() { }
        public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController) { Identifier = identifier; SourceController = sourceController; DestinationController = destinationController; }
        public NSStoryboardSegue(NativeHandle handle) : base(handle) { }
        public virtual string Identifier { get; }
        public virtual NSObject SourceController { get; }
        public virtual NSObject DestinationController { get; }
        /// <summary>
        /// Does nothing here, unlike AppKit, which carries out the segue's transition.
        /// </summary>
        public virtual void Perform() { }
        protected NSStoryboardSegue(NSObjectFlag t) { }

    }
}
