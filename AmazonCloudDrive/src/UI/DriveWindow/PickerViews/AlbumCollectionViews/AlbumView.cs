/*
 * A single album cell: a cover button, with the album title and item count on one line below it
 * and the creation date under that. The subviews are built once and then rebound by Load, which
 * may run again when the cell is reused. Each Load replaces the Covers subscription, sets the
 * button's covers and selection, and fills the three labels. Later changes to the bound view
 * model's Covers reach the button on the main thread, and Dispose ends the subscription and
 * releases the subviews.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.UI.AlbumPicker;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using NullGuard;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews {
    public class AlbumView : NSView {
        /// <summary>
        /// Holds the current Covers subscription. It is replaced on every Load so a reused cell
        /// stops following its previous album.
        /// </summary>
        private CompositeDisposable _scope;
        private AlbumButton _albumButton;
        private NSTextField _albumTitleView;
        private NSTextField _albumCountView;
        private NSTextField _albumCreatedDateView;
        private NSIndexPath _itemIndex;

        public AlbumView() {
            CreateAndAddViews();
        }

        private void CreateAndAddViews() {
            TranslatesAutoresizingMaskIntoConstraints = false;
            // The button is created disabled. Its selection outline is set through IsSelected,
            // which the collection view's selection callbacks drive via ToggleSelectionState.
            _albumButton = new AlbumButton {
                Enabled = false
            };

            _albumTitleView = new NSTextField {
                Bordered = false,
                Editable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "DownloadView_AlbumTitle_Text",
                Font = NSFont.BoldSystemFontOfSize(13),
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.PrimaryTextColor
            };
            // The title resists compression at priority 1 and the count at 999. When the row is
            // too narrow, the title is truncated in the middle first and the count stays whole.
            _albumTitleView.SetContentCompressionResistancePriority(1f, NSLayoutConstraintOrientation.Horizontal);

            _albumCountView = new NSTextField {
                Bordered = false,
                Editable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_albumCountView",
                Font = NSFont.SystemFontOfSize(12),
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.LightFontColor
            };
            _albumCountView.SetContentCompressionResistancePriority(999f, NSLayoutConstraintOrientation.Horizontal);

            _albumCreatedDateView = new NSTextField {
                Bordered = false,
                Editable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_albumCreatedDateView",
                Font = NSFont.BoldSystemFontOfSize(12),
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = UIExtensions.LightFontColor
            };

            AddSubview(_albumButton);
            AddSubview(_albumTitleView);
            AddSubview(_albumCountView);
            AddSubview(_albumCreatedDateView);

            // The button is pinned to the top-leading corner. The title sits 3 points under it and
            // inset by 4, and the count shares the title's top edge 2 points to its right. The
            // date sits 3 points under the title with the same leading edge. The count and date
            // may not extend past the cell's trailing edge.
            AddConstraints(new[] {
                NSLayoutConstraint.Create(_albumButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1f, 0),
                NSLayoutConstraint.Create(_albumButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1f, 0),
                NSLayoutConstraint.Create(_albumTitleView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _albumButton, NSLayoutAttribute.Bottom, 1f, 3),
                NSLayoutConstraint.Create(_albumTitleView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _albumButton, NSLayoutAttribute.Leading, 1f, 4),
                NSLayoutConstraint.Create(_albumTitleView, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, _albumCountView, NSLayoutAttribute.Leading, 1f, -2f),
                NSLayoutConstraint.Create(_albumCountView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _albumTitleView, NSLayoutAttribute.Top, 1f, 0),
                NSLayoutConstraint.Create(_albumCountView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _albumTitleView, NSLayoutAttribute.Trailing, 1f, 2f),
                NSLayoutConstraint.Create(_albumCountView, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, this, NSLayoutAttribute.Trailing, 1f, 0),
                NSLayoutConstraint.Create(_albumCreatedDateView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _albumTitleView, NSLayoutAttribute.Bottom, 1f, 3),
                NSLayoutConstraint.Create(_albumCreatedDateView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _albumTitleView, NSLayoutAttribute.Leading, 1f, 0),
                NSLayoutConstraint.Create(_albumCreatedDateView, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, this, NSLayoutAttribute.Trailing, 1f, 0)
            });
        }

        private void WireEvents() {
            // Disposing the old scope first ends the previous album's subscription before a new
            // one starts.
            _scope?.Dispose();
            _scope = new CompositeDisposable();

            // ObservableForProperty skips the current value by default, so Load assigns Covers
            // directly and this only delivers later changes.
            AlbumMetadataViewModel.ObservableForProperty(x => x.Covers)
                .Select(c => c.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(newCovers => {
                    _albumButton.Covers = newCovers;
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// Each get returns a new delegate that sets the button's IsSelected, which restyles and
        /// redraws only when the value actually changes.
        /// </summary>
        public Action<bool> ToggleSelectionState {
            get {
                return (isSelected) => {
                    _albumButton.IsSelected = isSelected;
                };
            }
        }

        public AlbumMetadataViewModel AlbumMetadataViewModel { get; private set; }

        /// <summary>
        /// Can be called repeatedly on the same view; each call replaces the previous binding
        /// rather than adding to it.
        /// </summary>
        public void Load(AlbumMetadataViewModel albumMetadataViewModel, NSIndexPath index, bool isSelected) {
            if (albumMetadataViewModel.IsNull()) {
                throw new ArgumentNullException(nameof(albumMetadataViewModel));
            }

            if (index.IsNull()) {
                throw new ArgumentNullException(nameof(index));
            }

            AlbumMetadataViewModel = albumMetadataViewModel;
            _itemIndex = index;

            // Wiring happens after AlbumMetadataViewModel is set, because the subscription reads
            // that property.
            WireEvents();
            _albumButton.Covers = albumMetadataViewModel.Covers;
            _albumButton.IsSelected = isSelected;

            _albumTitleView.StringValue = AlbumMetadataViewModel.AlbumMetadata.Title;
            // The singular format is used only for a count of exactly 1. Zero and counts of 2 or
            // more use the plural format, with the count substituted as argument 0.
            _albumCountView.StringValue = string.Format(AlbumMetadataViewModel.AlbumMetadata.ChildrenCount == 1 ? Strings.clouddrive_desktop_restore_albumcountsingleformat : Strings.clouddrive_desktop_restore_albumcountmultiformat, AlbumMetadataViewModel.AlbumMetadata.ChildrenCount);
            // The month name is spelled out in the current culture, and the day always has two
            // digits, so day 5 prints as 05.
            _albumCreatedDateView.StringValue = AlbumMetadataViewModel.AlbumMetadata.DateCreated.ToString("MMMM dd, yyyy");

            NeedsDisplay = true;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The subscription ends first so no Covers update reaches a disposed button.
                _scope?.Dispose();
                _albumButton?.Dispose();
                _albumTitleView?.Dispose();
                _albumCountView?.Dispose();
                _albumCreatedDateView?.Dispose();
                _itemIndex?.Dispose();
            }

            // Fields are cleared on both disposal paths so nothing later touches released objects.
            _scope = null;
            _albumButton = null;
            _albumTitleView = null;
            _albumCountView = null;
            _albumCreatedDateView = null;
            _itemIndex = null;

            base.Dispose(disposing);
        }
    }
}
