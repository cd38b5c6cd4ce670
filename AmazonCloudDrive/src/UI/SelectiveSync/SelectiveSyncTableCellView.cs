/*
 * A table cell view with a checkbox and a text label wired as outlets, plus a settable disposable
 * group for work tied to the row.
 */
using System;
using System.Reactive.Disposables;
using AppKit;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    [Register("SelectiveSyncTableCellView")]
    public class SelectiveSyncTableCellView : NSView
    {
        [Outlet]
        public NSButton CheckBox { get; set; }

        [Outlet]
        public NSTextField Label { get; set; }

        /// <summary>
        /// Never created or disposed in this class; whoever assigns it owns its lifetime.
        /// </summary>
        public CompositeDisposable Scope { get; set; }

        public SelectiveSyncTableCellView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        // ReSharper disable once UnusedMember.Global
        public SelectiveSyncTableCellView(NSCoder coder) : base(coder)
        {
            _ = coder ?? throw new ArgumentNullException(nameof(coder), @"[NullGuard] coder is null.");
        }

        public SelectiveSyncTableCellView()
        {
        }
    }
}
