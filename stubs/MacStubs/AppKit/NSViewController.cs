// Stands in for Xamarin.Mac AppKit.NSViewController, AppKit (macOS UI framework): keeps its view (LoadView, ViewDidLoad on first access), title and children.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSViewController : NSResponder
    {
        NSView _view;
        readonly List<NSViewController> _children = new List<NSViewController>();
        public NSViewController() { }
        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) { }
        public NSViewController(NSCoder coder) { }
        protected NSViewController(NSObjectFlag t) { }
        protected internal NSViewController(NativeHandle handle) { }
        public virtual NSView View
        {
            get { if (_view == null) { LoadView(); if (_view == null) _view = new NSView(); ViewDidLoad(); } return _view; }
            set => _view = value;
        }
        public virtual bool IsViewLoaded => _view != null;
        public virtual void LoadView() { }
        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void ViewDidDisappear() { }
        public virtual void ViewWillLayout() { }
        public virtual void ViewDidLayout() { }
        public virtual void UpdateViewConstraints() { }
        public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender) { }
        public virtual string Title { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual CGSize PreferredContentSize { get; set; }
        public virtual NSStoryboard Storyboard { get; set; }
        public virtual NSViewController ParentViewController { get; private set; }
        public virtual NSViewController[] ChildViewControllers { get => _children.ToArray(); set { _children.Clear(); foreach (var c in value) AddChildViewController(c); } }
        public virtual void AddChildViewController(NSViewController childViewController) { childViewController.RemoveFromParentViewController(); _children.Add(childViewController); childViewController.ParentViewController = this; }
        public virtual void RemoveFromParentViewController() { ParentViewController?._children.Remove(this); ParentViewController = null; }
        public virtual void PresentViewControllerAsSheet(NSViewController viewController) { }
        public virtual void PresentViewControllerAsModalWindow(NSViewController viewController) { }
        public virtual void DismissViewController(NSViewController viewController) { }
        public virtual void DismissController(NSObject sender) { }
        public virtual void PerformSegue(string identifier, NSObject sender) { }
        public virtual bool ViewLoaded => IsViewLoaded;
    }
}
