/*
 * A rounded, bordered tile for one default folder: a circular checkbox in a 38-point header strip,
 * an 80 by 80 icon that overlaps that strip by 16 points, and a title centred under the icon and
 * truncated in the middle. Callers push state in through the write-only Title, Icon and Selected
 * setters and listen to OnSelectionChanged for clicks. The tile keeps no selection state of its
 * own beyond what the button holds.
 */
using System;
using System.Reactive;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class DefaultFolderView : RoundedNSView
    {
        /// <summary>
        /// Loaded once and shared by every tile.
        /// </summary>
        private static readonly NSImage CheckedImage = Images.Assets[ImageType.CheckmarkActive];
        private static readonly NSImage UncheckedImage = Images.Assets[ImageType.CheckmarkUnchecked];

        private NSBox _border;
        private NSView _titleContainer;
        private NSTextField _folderTitle;
        private ImageCheckboxButton _selectionButton;
        private NSImageView _iconView;

        public DefaultFolderView()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Layout comes only from the constraints added in AddSubviews.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "DefaultFolderView";
            AddSubviews();
        }

        private void AddSubviews()
        {
            // The divider is pinned to all four edges to draw an 8-point rounded outline with a
            // clear fill behind the other subviews, which are added after it.
            _border = UIExtensions.NewDivider();
            _border.CornerRadius = 8;
            _border.BorderWidth = 1;
            _border.BorderColor = Theme.Colors.Secondary4.GetNSColor(255);
            _border.FillColor = NSColor.Clear;
            AddSubview(_border);

            // Only hosts the checkbox, giving it a fixed band 38 high, inset 4 from the tile's
            // top, leading and trailing edges.
            _titleContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_titleContainer"
            };

            // The constraints below size this button to 24 by 24, centre it vertically in the
            // header band and place it 12 from the band's leading edge.
            _selectionButton = new ImageCheckboxButton
            {
                Dimension = 40,
                Style = CheckboxStyle.Circle,
                TrueImage = CheckedImage,
                FalseImage = UncheckedImage
            };

            _folderTitle = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(15),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_folderTitle",
                TextColor = UIExtensions.PrimaryTextColor
            };

            _iconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_iconView"
            };

            // The button must sit inside _titleContainer before constraints against that container
            // are added; the other three views are direct children of the tile.
            _titleContainer.AddSubview(_selectionButton);
            AddSubview(_titleContainer);
            AddSubview(_folderTitle);
            AddSubview(_iconView);

            // Worked positions: the header top is at 4 with height 38, so its bottom is at 42; the
            // icon starts 16 above that, at 26, and ends at 106; the title starts 8 lower, at 114.
            // No constraint here sets the tile's own height or pins the title's bottom.
            AddConstraints(
                _border.SameTopAs(this),
                _border.SameBottomAs(this),
                _border.SameLeftAs(this),
                _border.SameRightAs(this),

                NSLayoutConstraint.Create(_titleContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 4), 
                NSLayoutConstraint.Create(_titleContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 4),
                NSLayoutConstraint.Create(_titleContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, -4),
                NSLayoutConstraint.Create(_titleContainer, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 38),
                
                NSLayoutConstraint.Create(_selectionButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _titleContainer, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_selectionButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _titleContainer, NSLayoutAttribute.Leading, 1, 12),
                NSLayoutConstraint.Create(_selectionButton, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 24),
                NSLayoutConstraint.Create(_selectionButton, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 24),

                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _titleContainer, NSLayoutAttribute.Bottom, 1, -16),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 80),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 80),

                NSLayoutConstraint.Create(_folderTitle, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_folderTitle, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _iconView, NSLayoutAttribute.Bottom, 1, 8)
            );
        }

        public string Title
        {
            set
            {
                // Marks the tile for redraw after the text changes.
                _folderTitle.StringValue = value;

                NeedsDisplay = true;
            }
        }

        public NSImage Icon
        {
            set
            {
                // Resized to 80 by 80 to match the icon view's fixed width and height constraints.
                _iconView.Image = value.Resize(new CGSize(80, 80));

                NeedsDisplay = true;
            }
        }

        public bool Selected
        {
            set
            {
                // Only pushes the state into the button; the tile never reads it back.
                _selectionButton.Selected = value;

                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// After Dispose has nulled the button, this yields null instead of a stream.
        /// </summary>
        public IObservable<Unit> OnSelectionChanged => _selectionButton?.AsObservable();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _titleContainer?.Dispose();
                _folderTitle?.Dispose();
                _selectionButton?.Dispose();
                _iconView?.Dispose();
            }

            // Nulled on both paths, so OnSelectionChanged returns null once disposal has run.
            _titleContainer = null;
            _folderTitle = null;
            _selectionButton = null;
            _iconView = null;

            base.Dispose(disposing);
        }
    }
}
