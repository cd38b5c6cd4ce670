// Stands in for Xamarin.Mac AppKit.NSStoryboard, AppKit (macOS UI framework): the app builds its UI in code: no storyboard file is loaded.
using System;
using Foundation;

namespace AppKit
{
    public class NSStoryboard : NSObject
    {
        NSStoryboard(string name) { Name = name; }
        public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil) => new NSStoryboard(name);
        internal string Name { get; }
        public virtual NSObject InstantiateInitialController() => null;
        public virtual NSObject InstantiateControllerWithIdentifier(string identifier) => null;
    }
}
