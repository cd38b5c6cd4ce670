// Stands in for Xamarin.Mac AppKit.NSStoryboard, AppKit (macOS UI framework): no storyboard file is loaded; a scene is the project's controller class registered under its identifier, its view with the outlets connected.
using System;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSStoryboard : NSObject
    {
        NSStoryboard(string name) { Name = name; }
        public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil) => new NSStoryboard(name);
        internal string Name { get; }
        /// <summary>The initial scene: a window controller with a new window, its content the one view controller registered under a name starting with the storyboard's name, else a plain view.</summary>
        public virtual NSObject InstantiateInitialController()
        {
            var contents = Registered(typeof(NSViewController), n => n.StartsWith(Name, StringComparison.OrdinalIgnoreCase)).ToList();
            return new NSWindowController(new NSWindow()) { Storyboard = this, ContentViewController = contents.Count == 1 ? Make(contents[0]) : new NSViewController() };
        }
        /// <summary>The scene of that identifier: the view controller registered under the identifier, or under the storyboard's name, the identifier and "ViewController" (letter case aside).</summary>
        public virtual NSObject InstantiateControllerWithIdentifier(string identifier)
        {
            var type = Registered(typeof(NSViewController), n => string.Equals(n, identifier, StringComparison.OrdinalIgnoreCase) || string.Equals(n, Name + identifier + "ViewController", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            return type == null ? null : Make(type);
        }
        /// <summary>Made as from the storyboard (initWithCoder, else from its native handle), so loading its view connects the outlets.</summary>
        NSViewController Make(Type type)
        {
            var controller = (NSViewController)Activator.CreateInstance(type, type.GetConstructor(new[] { typeof(NSCoder) }) != null ? new NSCoder() : (object)IntPtr.Zero);
            controller.Storyboard = this;
            return controller;
        }
        /// <summary>The project's classes of that kind registered under a name that answers.</summary>
        internal static System.Collections.Generic.IEnumerable<Type> Registered(Type kind, Func<string, bool> name) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => kind.IsAssignableFrom(t) && (t.GetCustomAttributes(typeof(RegisterAttribute), false).FirstOrDefault() as RegisterAttribute)?.Name is string n && name(n));
    }
}
