/*
 * Shows albums as a vertically scrolling grid of fixed-size items with multiple selection. A data
 * source builds each item from the current album collection. A flow-layout delegate supplies fixed
 * metrics and copies user selection changes into the view model's SelectedAlbums, which the data
 * source reads back when it configures reused items. Both helpers hold the view model only through
 * weak references, so the view does not keep it alive. Load swaps in a new album collection and
 * reloads, and Dispose releases live items and the helpers.
 */
using System;
using System.Collections.ObjectModel;
using AppKit;
using Amazon.CloudDrive.UI.AlbumPicker;
using CoreGraphics;
using Foundation;
using NullGuard;
using JetBrains.Annotations;
using System.Linq;
using System.Collections.Generic;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews {
    public class AlbumCollectionView : NSCollectionView {
        private readonly AlbumPickerViewModel _albumPickerViewModel;
        /// <summary>
        /// Kept in fields so Load can replace the data and Dispose can release the helpers.
        /// </summary>
        private AlbumCollectionViewDataSource _dataSource;
        private AlbumCollectionViewDelegate _delegate;
        private NSCollectionViewFlowLayout _collectionViewLayout;

        /// <summary>
        /// Shared item identifier. The controller registers the item class under it, the data
        /// source passes it to MakeItem, and the item reports it as its Identifier.
        /// </summary>
        public const string AlbumCollectionViewItemIdentifier = "AlbumCollectionViewItem";

        public AlbumCollectionView(AlbumPickerViewModel albumPickerViewModel) {
            if (albumPickerViewModel.IsNull()) {
                throw new ArgumentNullException(nameof(albumPickerViewModel));
            }

            _albumPickerViewModel = albumPickerViewModel;
            Initialize();
        }

        private void Initialize() {
            Identifier = nameof(AlbumCollectionView);
            TranslatesAutoresizingMaskIntoConstraints = false;

            // Together with the delegate's selection callbacks, this lets the user pick several
            // albums at once.
            AllowsMultipleSelection = true;
            Selectable = true;
            DataSource = _dataSource = new AlbumCollectionViewDataSource(_albumPickerViewModel);
            Delegate = _delegate = new AlbumCollectionViewDelegate(_albumPickerViewModel);

            CollectionViewLayout = _collectionViewLayout = new NSCollectionViewFlowLayout {
                ScrollDirection = NSCollectionViewScrollDirection.Vertical
            };
        }

        public void Load(ObservableCollection<AlbumMetadataViewModel> newAlbumCollection) {
            if (newAlbumCollection.IsNull()) {
                throw new ArgumentNullException(nameof(newAlbumCollection));
            }

            // Selection is cleared before the data changes, because index paths selected in the
            // old collection would point at different albums in the new one.
            DeselectAll(null);
            // The collection itself is stored, not copied. Nothing here listens to its change
            // events, so additions or removals appear only after the next ReloadData.
            _dataSource.Data = newAlbumCollection;
            ReloadData();
        }

        protected override void Dispose(bool disposing) {
            DeselectAll(null);

            if (disposing) {
                // Section 0 is the only one the data source serves, and the count comes from its
                // Data. GetItem(i) can return null, which the null-conditional call skips.
                var numOfItems = _dataSource?.GetNumberofItems(this, 0) ?? 0;
                for (var i = 0; i < numOfItems; i++) {
                    GetItem(i)?.Dispose();
                }

                _dataSource?.Dispose();
                _collectionViewLayout?.Dispose();
                _delegate?.Dispose();
            }

            // Fields are cleared on both disposal paths so later calls see null rather than
            // disposed objects.
            _dataSource = null;
            _collectionViewLayout = null;
            _delegate = null;

            base.Dispose(disposing);
        }

        private class AlbumCollectionViewDelegate : NSCollectionViewDelegateFlowLayout {
            private readonly WeakReference<AlbumPickerViewModel> _apvm;
            /// <summary>
            /// Fixed layout metrics. With 25-point insets and 25-point spacing, three 243-point
            /// items need 25+243+25+243+25+243+25 = 829 points of width to sit on one row.
            /// </summary>
            private static readonly CGSize ItemSize = new CGSize(243, 186);
            private const float SpaceBetweenItems = 25f;
            private static readonly NSEdgeInsets InsetForEachSection = new NSEdgeInsets(SpaceBetweenItems, SpaceBetweenItems, SpaceBetweenItems, SpaceBetweenItems);

            public AlbumCollectionViewDelegate(AlbumPickerViewModel apvm) {
                _apvm = new WeakReference<AlbumPickerViewModel>(apvm);
            }

            /// <summary>
            /// Vertical gap between rows of items.
            /// </summary>
            public override nfloat MinimumLineSpacing([NotNull] NSCollectionView collectionView, [NotNull] NSCollectionViewLayout collectionViewLayout, nint section) {
                if (collectionView.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                if (collectionViewLayout.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionViewLayout));
                }

                return SpaceBetweenItems;
            }

            /// <summary>
            /// Minimum horizontal gap between items on the same row.
            /// </summary>
            public override nfloat MinimumInteritemSpacingForSection([NotNull] NSCollectionView collectionView, [NotNull] NSCollectionViewLayout collectionViewLayout, nint section) {
                if (collectionView.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                if (collectionViewLayout.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionViewLayout));
                }

                return SpaceBetweenItems;
            }

            public override CGSize SizeForItem([NotNull] NSCollectionView collectionView, [NotNull] NSCollectionViewLayout collectionViewLayout, [NotNull] NSIndexPath indexPath) {
                if (collectionView.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                if (collectionViewLayout.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionViewLayout));
                }

                if (indexPath.IsNull()) {
                    throw new ArgumentNullException(nameof(indexPath));
                }

                return ItemSize;
            }

            public override NSEdgeInsets InsetForSection([NotNull] NSCollectionView collectionView, [NotNull] NSCollectionViewLayout collectionViewLayout, nint section) {
                if (collectionView.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                if (collectionViewLayout.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionViewLayout));
                }

                return InsetForEachSection;
            }

            /// <summary>
            /// Runs when items become selected. The view's selection is applied again, then each
            /// affected item is restyled, and its album is added to SelectedAlbums once, with the
            /// Contains check preventing duplicates.
            /// </summary>
            public override void ItemsSelected([NotNull] NSCollectionView collectionView, [NotNull] NSSet indexPaths) {
                if (collectionView.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                if (indexPaths.IsNull()) {
                    throw new ArgumentNullException(nameof(indexPaths));
                }

                if (indexPaths.Count == 0) {
                    return;
                }

                collectionView.SelectItems(indexPaths, NSCollectionViewScrollPosition.None);

                foreach (NSIndexPath indexPath in indexPaths) {
                    // Index paths without an AlbumCollectionViewItem holding an AlbumView are
                    // skipped entirely, so neither their outline nor SelectedAlbums changes for
                    // them.
                    if (collectionView.GetItem(indexPath) is AlbumCollectionViewItem albumCollectionViewItem) {
                        if (albumCollectionViewItem.View is AlbumView albumView) {
                            albumView.ToggleSelectionState(true);

                            // If the view model has already been collected, only the visuals
                            // change.
                            if (_apvm.TryGetTarget(out var albumPickerViewModel)) {
                                if (!albumPickerViewModel.SelectedAlbums.Contains(albumView.AlbumMetadataViewModel)) {
                                    albumPickerViewModel.SelectedAlbums.Add(albumView.AlbumMetadataViewModel);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Mirror of ItemsSelected: it deselects, clears each live item's outline, and removes
            /// the album from SelectedAlbums if it is present.
            /// </summary>
            public override void ItemsDeselected([NotNull] NSCollectionView collectionView, [NotNull] NSSet indexPaths) {
                if (collectionView.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                if (indexPaths.IsNull()) {
                    throw new ArgumentNullException(nameof(indexPaths));
                }

                if (indexPaths.Count == 0) {
                    return;
                }

                collectionView.DeselectItems(indexPaths);

                foreach (NSIndexPath indexPath in indexPaths) {
                    if (collectionView.GetItem(indexPath) is AlbumCollectionViewItem albumCollectionViewItem) {
                        if (albumCollectionViewItem.View is AlbumView albumView) {
                            albumView.ToggleSelectionState(false);

                            if (_apvm.TryGetTarget(out var albumPickerViewModel)) {
                                if (albumPickerViewModel.SelectedAlbums.Contains(albumView.AlbumMetadataViewModel)) {
                                    albumPickerViewModel.SelectedAlbums.Remove(albumView.AlbumMetadataViewModel);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Feeds the view from Data as a single flat list indexed by item number.
        /// </summary>
        private class AlbumCollectionViewDataSource : NSCollectionViewDataSource {
            private readonly WeakReference<AlbumPickerViewModel> _apvm;
            public ObservableCollection<AlbumMetadataViewModel> Data { get; set; }

            public AlbumCollectionViewDataSource(AlbumPickerViewModel apvm) {
                _apvm = new WeakReference<AlbumPickerViewModel>(apvm);
            }

            /// <summary>
            /// Returns null when the view model is gone. When a step throws, it returns null or an
            /// item configured only up to that step, since every exception is logged and swallowed.
            /// </summary>
            [CanBeNull]
            [return: AllowNull]
            public override NSCollectionViewItem GetItem([NotNull] NSCollectionView collectionView, [NotNull] NSIndexPath indexPath) {
                if (collectionView.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                if (indexPath.IsNull()) {
                    throw new ArgumentNullException(nameof(indexPath));
                }

                AlbumCollectionViewItem albumCollectionViewItem = null;
                try {
                    // The section is ignored. A null Data or an index past its end throws here and
                    // ends in the catch, which returns null.
                    var albumMetadataViewModel = Data[(int) indexPath.Item];

                    if (!_apvm.TryGetTarget(out var albumPickerViewModel)) {
                        App.Logger.Warning($"Failed to load AlbumPickerViewModel to create item at index: {indexPath.Item} | Avoiding drawing this item since Selection State cannot be initialized properly");
                        return null;
                    }

                    // Any result that isn't an AlbumCollectionViewItem, including null, is
                    // replaced by a fresh instance.
                    if (!(collectionView.MakeItem(AlbumCollectionViewItemIdentifier, indexPath) is AlbumCollectionViewItem pooledItem)) {
                        albumCollectionViewItem = new AlbumCollectionViewItem();
                    } else {
                        albumCollectionViewItem = pooledItem;
                    }

                    if (albumCollectionViewItem.View is AlbumView albumView) {
                        // Selection is read from SelectedAlbums, so a reused item shows the right
                        // outline for the album it now displays.
                        albumView.Load(albumMetadataViewModel, indexPath, albumPickerViewModel.SelectedAlbums.Contains(albumMetadataViewModel));
                    }
                } catch (Exception exception) {
                    App.Logger.Error(exception, $"Failed to load item at index: {indexPath.Item}");
                }

                return albumCollectionViewItem;
            }

            public override nint GetNumberofItems([NotNull] NSCollectionView collectionView, nint section) {
                if (collectionView.IsNull()) {
                    throw new ArgumentNullException(nameof(collectionView));
                }

                // A null Data reports zero items, so the view shows nothing until Load sets it.
                return Data?.Count ?? 0;
            }
        }
    }
}
