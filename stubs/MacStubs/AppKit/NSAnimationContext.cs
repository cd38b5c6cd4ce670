// Stands in for Xamarin.Mac AppKit.NSAnimationContext, AppKit (macOS UI framework): changes happen at once; the completion runs right after.
using System;
using Foundation;
using CoreAnimation;

namespace AppKit
{
    public class NSAnimationContext : NSObject
    {
        public static NSAnimationContext CurrentContext { get; } = new NSAnimationContext();
        public virtual double Duration { get; set; }
        public virtual bool AllowsImplicitAnimation { get; set; }
        public virtual CAMediaTimingFunction TimingFunction { get; set; }
        public virtual Action CompletionHandler { get; set; }
        public static void RunAnimation(Action<NSAnimationContext> changes, Action completionHandler) { changes?.Invoke(CurrentContext); completionHandler?.Invoke(); }
        public static void RunAnimation(Action<NSAnimationContext> changes) => changes?.Invoke(CurrentContext);
        public static void BeginGrouping() { }
        public static void EndGrouping() { var h = CurrentContext.CompletionHandler; CurrentContext.CompletionHandler = null; h?.Invoke(); }
    }
}
