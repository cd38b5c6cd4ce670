// Stands in for Xamarin.Mac AppKit.INSDraggingInfo, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public interface INSDraggingInfo : INativeObject
    {
        NSPasteboard DraggingPasteboard { get; }
        CGPoint DraggingLocation { get; }
        NSDragOperation DraggingSourceOperationMask { get; }
        NSObject DraggingSource { get; }
        nint DraggingSequenceNumber { get; }
        NSWindow DraggingDestinationWindow { get; }
    }
}
