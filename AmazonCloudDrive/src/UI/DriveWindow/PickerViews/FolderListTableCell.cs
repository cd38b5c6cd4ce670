/*
 * Shows one folder row in a picker list: an icon, the folder name, and a size-and-item-count
 * summary for a PathNode, indented by tree depth. Setting PathNode replaces the subscription to
 * that node's property changes. Each change is moved to the main thread and rebuilds the summary
 * label, so it fills in once stats arrive. The subviews and constraints are built once in
 * Initialize, and Depth later changes only the icon's leading offset.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.DriveWindow;
using CoreGraphics;
using JetBrains.Annotations;
using ReactiveUI;
using Strings = Amazon.CloudDrive.Resources.Strings;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    public class FolderListTableCell : NSTableCellView
    {
        private NSImageView _iconImage;
        private NSTextField _folderNameLabel;
        private NSTextField _totalSizeLabel;
        private int _depth;
        /// <summary>
        /// Leading offset of the icon from the cell's edge; Depth rewrites its constant to indent
        /// nested folders.
        /// </summary>
        private NSLayoutConstraint _depthConstraint;
        private PathNode _pathNode;
        /// <summary>
        /// Subscription to the current node's property changes. It is replaced whenever PathNode is
        /// set and disposed with the cell.
        /// </summary>
        private IDisposable _pathNodeSubscription;

        public FolderListTableCell()
        {
            Initialize();
        }

        /// <summary>
        /// Covers the cell frame and both labels, so a long name or summary widens the reported
        /// size.
        /// </summary>
        public override CGSize IntrinsicContentSize => Frame.UnionWith(_folderNameLabel.Frame).UnionWith(_totalSizeLabel.Frame).Size;

        public PathNode PathNode
        {
            get => _pathNode;
            set
            {
                // The old subscription is dropped first, so a reused cell stops reacting to its
                // previous node.
                UnsubscribePathNode();

                _pathNode = value;

                SubscribePathNode(_pathNode);
                // Refreshes right away because the subscription fires only on later changes. A
                // null node gives the calculating text.
                UpdateSizeLabel();
            }
        }

        private void SubscribePathNode([CanBeNull] PathNode pathNode)
        {
            if (pathNode != null)
            {
                // Any property change reruns UpdateSizeLabel; ObserveOn moves the call to the UI
                // thread, where AppKit views must be updated.
                _pathNodeSubscription = pathNode.ObservableForAnyProperty().ObserveOn(RxApp.MainThreadScheduler).Subscribe(args =>
                {
                    UpdateSizeLabel();
                });
            }
        }

        private void UnsubscribePathNode()
        {
            // Exchange reads and clears the field in one step, so the same subscription is not
            // disposed twice.
            var subscription = Interlocked.Exchange(ref _pathNodeSubscription, null);
            subscription?.Dispose();
        }

        public int Depth
        {
            get => _depth;
            set
            {
                // An unchanged depth skips the relayout and redraw.
                if (value != _depth)
                {
                    _depth = value;

                    // Indent is 25 points plus 20 per level: depth 0 gives 25, depth 2 gives 25 +
                    // 40 = 65.
                    _depthConstraint.Constant = 25f + (_depth * 20f);

                    LayoutSubtreeIfNeeded();
                    SetNeedsDisplayInRect(Bounds);
                }
            }
        }

        public string FolderName
        {
            get => _folderNameLabel.StringValue;
            set
            {
                _folderNameLabel.StringValue = value;
                LayoutSubtreeIfNeeded();
            }
        }

        public NSImage IconImage
        {
            get => _iconImage.Image;
            set
            {
                _iconImage.Image = value;
                LayoutSubtreeIfNeeded();
            }
        }

        private void UpdateSizeLabel()
        {
            // When stats bailed, the summary is left blank rather than stuck on the calculating
            // text.
            if (_pathNode?.StatsBailed ?? false)
            {
                _totalSizeLabel.StringValue = string.Empty;
            }
            else if (_pathNode?.Size is long nodeSize &&
                     _pathNode?.Count is long count)
            {
                // Reached only when both Size and Count have values. The formatted size and the
                // item-count text are joined through the format resource.
                var size = FileSize.ToString(nodeSize);
                var items = string.Format(Strings.clouddrive_desktop_clouddrivepicker_items_count, count);
                var sizeString = string.Format(Strings.clouddrive_desktop_clouddrivepicker_nodesizeformat, size, items);
                _totalSizeLabel.StringValue = sizeString;
            }
            else
            {
                // Size or Count is still null, or there is no node, so stats are treated as
                // pending.
                _totalSizeLabel.StringValue = Strings.clouddrive_desktop_clouddrivepicker_calculating;
            }

            NeedsDisplay = true;
        }

        private void Initialize()
        {
            _folderNameLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Identifier = nameof(_folderNameLabel),
                Font = NSFont.SystemFontOfSize(14),
                TextColor = UIExtensions.PrimaryTextColor
            };

            _iconImage = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_iconImage)
            };

            _totalSizeLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Font = NSFont.SystemFontOfSize(10),
                TextColor = UIExtensions.PrimaryTextColor,
                Identifier = nameof(_iconImage),
                StringValue = Strings.clouddrive_desktop_clouddrivepicker_calculating
            };

            AddSubview(_iconImage);
            AddSubview(_folderNameLabel);
            AddSubview(_totalSizeLabel);

            // Kept in a field as well as in the constraint list so Depth can adjust it later; 25
            // matches depth 0.
            _depthConstraint = NSLayoutConstraint.Create(_iconImage, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 25);

            // Icon is centred vertically; the name sits 12 points right of the icon, centred on
            // it; the summary sits 12 points right of the name on the same baseline.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_iconImage, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_folderNameLabel, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _iconImage, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_folderNameLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _iconImage, NSLayoutAttribute.Trailing, 1, 12),

                NSLayoutConstraint.Create(_totalSizeLabel, NSLayoutAttribute.Baseline, NSLayoutRelation.Equal, _folderNameLabel, NSLayoutAttribute.Baseline, 1, 0),
                NSLayoutConstraint.Create(_totalSizeLabel, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _folderNameLabel, NSLayoutAttribute.Trailing, 1, 12),
                _depthConstraint
            });
        }

        public override NSBackgroundStyle BackgroundStyle
        {
            get => base.BackgroundStyle;
            set
            {
                base.BackgroundStyle = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the node subscription so change notifications stop reaching this view.
                _pathNodeSubscription?.Dispose();
                _pathNodeSubscription = null;
            }

            base.Dispose(disposing);
        }
    }
}
