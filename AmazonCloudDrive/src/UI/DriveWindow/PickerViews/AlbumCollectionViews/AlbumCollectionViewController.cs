/*
 * Provides the album grid as a view controller. LoadView creates the AlbumCollectionView and calls
 * ViewDidLoad itself, which registers AlbumCollectionViewItem under the shared identifier so the
 * data source's MakeItem can produce items. View returns null whenever the base view is not an
 * AlbumCollectionView. Disposing the controller also disposes its view.
 */
using System;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.AlbumPicker;
using AppKit;
using NullGuard;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews {
    public class AlbumCollectionViewController : NSViewController {
        private readonly AlbumPickerViewModel _albumPickerViewModel;

        public AlbumCollectionViewController(AlbumPickerViewModel albumPickerViewModel) {
            if (albumPickerViewModel.IsNull()) {
                throw new ArgumentNullException(nameof(albumPickerViewModel));
            }

            _albumPickerViewModel = albumPickerViewModel;
        }

        [AllowNull]
        public new AlbumCollectionView View {
            get { return base.View as AlbumCollectionView; }
        }

        public override void LoadView() {
            base.View = new AlbumCollectionView(_albumPickerViewModel);

            ViewDidLoad();
        }

        public override void ViewDidLoad() {
            View.RegisterClassForItem(typeof(AlbumCollectionViewItem), AlbumCollectionView.AlbumCollectionViewItemIdentifier);

            base.ViewDidLoad();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
