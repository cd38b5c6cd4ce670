/*
 * A collection view item that always reports the shared album identifier and creates an AlbumView
 * on its first LoadView. The IntPtr constructor wraps an existing native instance.
 */
using System;
using AppKit;
using Foundation;
using NullGuard;
using ObjCRuntime;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews {
    public class AlbumCollectionViewItem : NSCollectionViewItem {
        public AlbumCollectionViewItem() { }
        public AlbumCollectionViewItem(IntPtr handle) : base(handle) { }

        public override string Identifier {
            get { return AlbumCollectionView.AlbumCollectionViewItemIdentifier; }
        }

        public override void LoadView() {
            if (ViewLoaded) {
                return;
            }

            View = new AlbumView();
        }
    }
}
