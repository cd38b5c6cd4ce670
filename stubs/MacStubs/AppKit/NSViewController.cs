// Stands in for Xamarin.Mac AppKit.NSViewController, AppKit (macOS UI framework): keeps its view (LoadView, ViewDidLoad on first access), title and children; a nib name (or a storyboard scene) gives a view with the outlets connected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSViewController : NSResponder
    {
        NSView _view;
        readonly List<NSViewController> _children = new List<NSViewController>();
        public NSViewController() { }
        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; }
        public virtual string NibName { get; }
        public NSViewController(NSCoder coder) { }
        protected NSViewController(NSObjectFlag t) { }
        protected internal NSViewController(NativeHandle handle) { }
        public virtual NSView View
        {
            get { if (_view == null) { LoadView(); if (_view == null) _view = new NSView(); ViewDidLoad(); } return _view; }
            set => _view = value;
        }
        public virtual bool IsViewLoaded => _view != null;
        /// <summary>What loading the nib does here: a plain view holding one new control for each view outlet the controller declares (a table with its one column).</summary>
        public virtual void LoadView()
        {
            if (NibName == null && Storyboard == null) return;
            var view = new NSView();
            foreach (var outlet in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                         .Where(p => p.CanWrite && p.IsDefined(typeof(OutletAttribute), true) && typeof(NSView).IsAssignableFrom(p.PropertyType) && p.PropertyType.GetConstructor(Type.EmptyTypes) != null))
            {
                var control = (NSView)Activator.CreateInstance(outlet.PropertyType);
                (control as NSTableView)?.AddColumn(new NSTableColumn());
                view.AddSubview(control);
                outlet.SetValue(this, control);
            }
            View = view;
        }
        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void ViewDidDisappear() { }
        public virtual void ViewDidLayout() { }
        public virtual string Title { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual NSStoryboard Storyboard { get; set; }
        public virtual NSViewController ParentViewController { get; private set; }
        public virtual void RemoveFromParentViewController() { ParentViewController?._children.Remove(this); ParentViewController = null; }
        public virtual bool ViewLoaded => IsViewLoaded;
    }
}
