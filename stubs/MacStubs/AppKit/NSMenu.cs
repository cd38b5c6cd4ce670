// Stands in for Xamarin.Mac AppKit.NSMenu, AppKit (macOS UI framework): keeps its items; opened (PopUpMenu, its status item clicked) it tells its delegate menuWillOpen:, and menuDidClose: once an item is chosen or tracking is cancelled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSMenu : NSObject, IEnumerable<NSMenuItem>
    {
        readonly List<NSMenuItem> _items = new List<NSMenuItem>();
        public NSMenu() : this("") { }
        public NSMenu(string aTitle) { Title = aTitle; }
        public virtual string Title { get; set; }
        public virtual NSMenuItem[] Items { get => _items.ToArray(); set { RemoveAllItems(); foreach (var i in value) AddItem(i); } }
        public virtual nint Count => _items.Count;
        /// <summary>
        /// This stub accepts an item that is already in another menu, which AppKit rejects with an
        /// exception.
        /// </summary>
        public virtual void AddItem(NSMenuItem newItem) { _items.Add(newItem); newItem.Menu = this; }
        public virtual NSMenuItem AddItem(string title, Selector action, string charCode) { var item = new NSMenuItem(title, action, charCode); AddItem(item); return item; }
        public virtual void InsertItem(NSMenuItem newItem, nint index) { _items.Insert((int)index, newItem); newItem.Menu = this; }
        public virtual void RemoveItem(NSMenuItem item) { _items.Remove(item); item.Menu = null; }
        public virtual void RemoveItemAt(nint index) => RemoveItem(_items[(int)index]);
        public virtual void RemoveAllItems() { foreach (var i in _items.ToArray()) RemoveItem(i); }
        public virtual NSMenuItem ItemAt(nint index) => index >= 0 && index < _items.Count ? _items[(int)index] : null;
        public virtual NSMenuItem ItemWithTitle(string title) => _items.FirstOrDefault(i => i.Title == title);
        public virtual nint IndexOf(NSMenuItem item) => _items.IndexOf(item);
        public virtual bool AutoEnablesItems { get; set; } = true;
        public virtual NSFont Font { get; set; }
        NSObject _delegate;
        public virtual INSMenuDelegate Delegate { get => _delegate as INSMenuDelegate; set => _delegate = value as NSObject; }
        public virtual CGSize Size => CGSize.Empty;
        /// <summary>
        /// This stub does nothing here, so items are not validated or auto-enabled when the menu
        /// opens, as AppKit does.
        /// </summary>
        public virtual void Update() { }
        internal bool IsOpen { get; private set; }
        /// <summary>Opens the menu: its delegate hears menuWillOpen:; the menu stays open until an item is chosen or CancelTracking.</summary>
        public virtual bool PopUpMenu(NSMenuItem item, CGPoint location, NSView view)
        {
            if (IsOpen) return true;
            IsOpen = true;
            Update();
            new Selector("menuWillOpen:").TryInvoke(_delegate, this);
            // This stub returns at once and always gives true; AppKit tracks the menu until it
            // closes and returns whether an item was chosen.
            return true;
        }
        /// <summary>Closes the open menu; the delegate hears menuDidClose:.</summary>
        public virtual void CancelTracking()
        {
            if (!IsOpen) return;
            IsOpen = false;
            new Selector("menuDidClose:").TryInvoke(_delegate, this);
        }

        public virtual void PerformActionForItem(nint index) => ItemAt(index)?.PerformAction();
        public IEnumerator<NSMenuItem> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
        public virtual NSObject WeakDelegate { get => _delegate; set => _delegate = value; }
    }
}
