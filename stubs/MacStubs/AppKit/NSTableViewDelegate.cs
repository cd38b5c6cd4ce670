// Stands in for Xamarin.Mac AppKit.NSTableViewDelegate, AppKit (macOS UI framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using CoreFoundation;
using CoreAnimation;
using WebKit;
using CoreImage;
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace AppKit
{
    public class NSTableViewDelegate : NSObject, INSTableViewDelegate
    {
    public NSTableViewDelegate() { }
    public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
    public virtual NSTableRowView CoreGetRowView(NSTableView tableView, nint row) => null;
    public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
    public virtual void SelectionDidChange(NSNotification notification) { }
    public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => tableView.RowHeight;
    public virtual bool ShouldSelectTableColumn(NSTableView tableView, NSTableColumn tableColumn) => true;
    public virtual void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
    public virtual void DidRemoveRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
    }
}
