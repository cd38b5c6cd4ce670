// Stands in for Xamarin.Mac AppKit.NSPopUpButton, AppKit (macOS UI framework): keeps its items and the selected one; selecting raises Activated and the action.
using System;
using System.Linq;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSPopUpButton : NSButton
    {
        public NSPopUpButton() { Menu = new NSMenu(); }
        public NSPopUpButton(CGRect buttonFrame, bool pullsDown) : base(buttonFrame) { Menu = new NSMenu(); PullsDown = pullsDown; }
        protected internal NSPopUpButton(NativeHandle handle) : base(handle) { Menu = new NSMenu(); }
        public virtual bool PullsDown { get; set; }
        public virtual bool AutoenablesItems { get; set; } = true;
        public virtual NSMenuItem[] Items() => Menu.Items;
        public virtual nint ItemCount => Menu.Count;
        public virtual string[] ItemTitles => Menu.Items.Select(i => i.Title).ToArray();
        public virtual void AddItem(string title) => Menu.AddItem(new NSMenuItem(title));
        public virtual void AddItems(string[] itemTitles) { foreach (var t in itemTitles) AddItem(t); }
        public virtual void InsertItem(string title, nint index) => Menu.InsertItem(new NSMenuItem(title), index);
        public virtual void RemoveItem(string title) { var i = Menu.ItemWithTitle(title); if (i != null) Menu.RemoveItem(i); }
        public virtual void RemoveItem(nint index) => Menu.RemoveItemAt(index);
        public virtual void RemoveAllItems() { Menu.RemoveAllItems(); _selected = -1; }
        public virtual NSMenuItem ItemAtIndex(nint index) => Menu.ItemAt(index);
        public virtual NSMenuItem ItemWithTitle(string title) => Menu.ItemWithTitle(title);
        public virtual nint IndexOfItem(string title) => Menu.Items.ToList().FindIndex(i => i.Title == title);
        public virtual nint IndexOfItem(NSMenuItem item) => Menu.IndexOf(item);
        nint _selected = -1;
        public virtual nint IndexOfSelectedItem => _selected >= 0 && _selected < Menu.Count ? _selected : (Menu.Count > 0 ? 0 : -1);
        public virtual NSMenuItem SelectedItem => Menu.ItemAt(IndexOfSelectedItem);
        public virtual string TitleOfSelectedItem => SelectedItem?.Title;
        public virtual void SelectItem(nint index) => _selected = index;
        public virtual void SelectItem(string title) => _selected = IndexOfItem(title);
        public virtual void SelectItem(NSMenuItem item) => _selected = Menu.IndexOf(item);
        public virtual bool SelectItemWithTag(nint tag) { var i = Menu.ItemWithTag(tag); if (i == null) return false; SelectItem(i); return true; }
        public virtual nint SelectedTag => SelectedItem?.Tag ?? -1;
        public override string StringValue { get => TitleOfSelectedItem ?? ""; set => SelectItem(value); }
        public override string Title { get => TitleOfSelectedItem ?? ""; set => SelectItem(value); }
        /// <summary>What choosing an item does: selects it, runs the item's action, then the button's Activated and action.</summary>
        public virtual void Choose(nint index) { SelectItem(index); SelectedItem?.PerformAction(); SendAction(Action, Target); }
    }
}
