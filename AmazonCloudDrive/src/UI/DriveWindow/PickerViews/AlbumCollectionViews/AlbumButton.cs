/*
 * Draws an album thumbnail as a button. It shows either one placeholder that fills the area, or a
 * set of covers placed by their CoverType and drawn from a file on disk or from the matching
 * static placeholder. Setting Covers or changing IsSelected marks the view for redraw, and the
 * draw pass insets the rect by ContentPadding before handing it to PlaceCovers. Images read from
 * disk are cached by path for the life of the button and are disposed together when it is
 * disposed. Hovering dims the button to 80% opacity until the pointer leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Photos;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews.AlbumCollectionViews {
    public class AlbumButton : Controls.Buttons.PhotosButton {
        /// <summary>
        /// Cache of images loaded from thumbnail paths. Only files that load successfully are
        /// stored, so the shared placeholders never enter it and are never disposed through it.
        /// </summary>
        private readonly IDictionary<string, NSImage> _loadedImagesMapByPath;
        private Cover[] _covers;
        private bool _isSelected;

        /// <summary>
        /// The base receives the single-cover placeholder's size. This reads the static dictionary,
        /// which is initialized before any instance is built even though it is declared further
        /// down.
        /// </summary>
        public AlbumButton() : base(PlaceholderIconsByCoverType[CoverType.Single].Size) {
            _loadedImagesMapByPath = new Dictionary<string, NSImage>();
            ContentPadding = 2f;
        }

        public bool IsSelected {
            get { return _isSelected; }
            set {
                // Assigning the current value does nothing, so repeated Load calls with an
                // unchanged selection don't restyle or redraw.
                if (_isSelected != value) {
                    _isSelected = value;
                    ToggleSelectionState(value);
                    NeedsDisplay = true;
                }
            }
        }

        public Cover[] Covers {
            get { return _covers; }
            set {
                // There is no equality check here, so every assignment, even of the same array,
                // schedules a redraw.
                _covers = value;
                NeedsDisplay = true;
            }
        }

        protected override void DrawSubviewInRect(CGRect rect) {
            // Each side shrinks by ContentPadding. For example, a 100×80 rect at the origin
            // becomes 96×76 at (2, 2).
            var drawRect = rect.Inset(ContentPadding, ContentPadding);

            PlaceCovers(drawRect);
        }

        protected override void HandleMouseEvent(NSEventType type) {
            switch (type) {
                case NSEventType.MouseEntered:
                    AlphaValue = 0.8f;
                    break;
                case NSEventType.MouseExited:
                    AlphaValue = 1f;
                    break;
            }

            base.HandleMouseEvent(type);
        }

        protected override void Dispose(bool disposing) {
            ClearAndDisposeCoverImages();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Selection is shown only through the stroke: a 2-point accent outline when selected and
        /// none otherwise.
        /// </summary>
        private void ToggleSelectionState(bool isSelected) {
            if (isSelected) {
                StrokeWidth = 2f;
                StrokeColor = UIExtensions.AccentColor;
            } else {
                StrokeWidth = 0f;
                StrokeColor = NSColor.Clear;
            }
        }

        private void PlaceCovers(CGRect parentRect) {
            // With no covers, the single placeholder is stretched over the whole padded rect.
            if (_covers == null || !_covers.Any()) {
                PlaceholderIconsByCoverType[CoverType.Single].Draw(parentRect);
                return;
            }

            foreach (var cover in _covers) {
                // Each cover is sized by its own placeholder image, which is looked up by direct
                // indexing, so every CoverType drawn here needs an entry in
                // PlaceholderIconsByCoverType.
                var coverDimensions = new CGSize(PlaceholderIconsByCoverType[cover.CoverType].Size.Width, PlaceholderIconsByCoverType[cover.CoverType].Size.Height);

                CGRect coverRect;
                switch (cover.CoverType) {
                    case CoverType.Left:
                        // Left is anchored at the rect's min corner, and its height is clamped to
                        // the rect so a tall placeholder can't spill past it.
                        coverRect = new CGRect(parentRect.GetMinX(), parentRect.GetMinY(), coverDimensions.Width, Math.Min(coverDimensions.Height, parentRect.Height));
                        break;
                    case CoverType.Right:
                    case CoverType.TopRight:
                        // Right-side tiles align their right edge with the rect's. For example,
                        // with a 96-wide rect at x 2 and a 40-wide tile, x = 98 - 40 = 58. Right
                        // and TopRight share the min-y edge.
                        coverRect = new CGRect(parentRect.GetMaxX() - coverDimensions.Width, parentRect.GetMinY(), coverDimensions.Width, coverDimensions.Height);
                        break;
                    case CoverType.BottomRight:
                        // Placed at the max-x, max-y corner of the padded rect.
                        coverRect = new CGRect(parentRect.GetMaxX() - coverDimensions.Width, parentRect.GetMaxY() - coverDimensions.Height, coverDimensions.Width, coverDimensions.Height);
                        break;
                    default:
                        // Single, and any other type, fills the whole padded rect.
                        coverRect = parentRect;
                        break;
                }

                NSImage coverImage;
                // A missing path falls back to the placeholder without touching the cache.
                if (string.IsNullOrEmpty(cover.ThumbnailPath)) {
                    coverImage = PlaceholderIconsByCoverType[cover.CoverType];
                } else {
                    if (_loadedImagesMapByPath.TryGetValue(cover.ThumbnailPath, out coverImage)) {
                        // no-op
                    } else {
                        // A failed load logs the error and uses the placeholder but caches
                        // nothing, so the same path is tried again on every redraw.
                        try {
                            coverImage = new NSImage(NSUrl.FromFilename(cover.ThumbnailPath));
                            _loadedImagesMapByPath[cover.ThumbnailPath] = coverImage;
                        } catch (Exception e) {
                            App.Logger.Error(e, $"Failed to load image at path: {cover.ThumbnailPath} to position {cover.CoverType}");
                            coverImage = PlaceholderIconsByCoverType[cover.CoverType];
                        }
                    }
                }

                coverImage.Draw(coverRect);
            }
        }

        private void ClearAndDisposeCoverImages() {
            foreach (var image in _loadedImagesMapByPath.Values) {
                image.Dispose();
            }

            // Cleared after disposal so the cache never hands back a disposed image.
            _loadedImagesMapByPath.Clear();
        }

        /// <summary>
        /// One placeholder per CoverType, loaded by name and shared by every button. These images
        /// also supply the tile sizes that PlaceCovers uses.
        /// </summary>
        private static readonly IDictionary<CoverType, NSImage> PlaceholderIconsByCoverType = new Dictionary<CoverType, NSImage> {
            {CoverType.Single, NSImage.ImageNamed("album-placeholder-single")},
            {CoverType.Left, NSImage.ImageNamed("album-placeholder-left")},
            {CoverType.Right, NSImage.ImageNamed("album-placeholder-right")},
            {CoverType.TopRight, NSImage.ImageNamed("album-placeholder-topright")},
            {CoverType.BottomRight, NSImage.ImageNamed("album-placeholder-bottomright")}
        };
    }
}
