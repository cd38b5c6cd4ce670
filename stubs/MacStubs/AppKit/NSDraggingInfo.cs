// Stands in for Xamarin.Mac AppKit.NSDraggingInfo, AppKit (macOS UI framework): a drag a caller makes up: the pasteboard holds what is dropped.
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSDraggingInfo : NSObject, INSDraggingInfo
    {
        public NSDraggingInfo(NSPasteboard pasteboard, NSDragOperation mask = NSDragOperation.Copy) { DraggingPasteboard = pasteboard; DraggingSourceOperationMask = mask; }
        public NSPasteboard DraggingPasteboard { get; }
        public CGPoint DraggingLocation { get; set; }
        public NSDragOperation DraggingSourceOperationMask { get; }
        public NSObject DraggingSource { get; set; }
        public nint DraggingSequenceNumber { get; set; }
        public NSWindow DraggingDestinationWindow { get; set; }
    }
}
