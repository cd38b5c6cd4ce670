/*
 * A table cell showing a transfer item's status: an icon chosen by the item's UserStatus, a status
 * text and, for items that can be viewed, a link button, all laid out in a horizontal stack given
 * to the base class as its sub-view. Assigning Item runs OnTransferItemUpdated, which resets
 * progress when the item changes, rebuilds the view and, for a file being processed, subscribes to
 * the item's PropertyChanged so the text follows the upload. Progress is kept as a whole
 * percentage in a long field written through Interlocked and only allowed to rise, so event-driven
 * text updates never go backwards. Property events post their label changes to the main thread,
 * and WireEvents sends link clicks to HyperlinkClickAction with the current item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

using AppKit;
using CoreGraphics;
using Foundation;

using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;

using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;

using static Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class TransferItemStatusTableCell : AnimatingIconWithViewTableCell
    {
        /// <summary>
        /// Icons are loaded once and shared by every cell.
        /// </summary>
        private static readonly NSImage _statusSuccessIcon = NSImage.ImageNamed("icon-statusWindow-success22");
        private static readonly NSImage _statusWaitingIcon = NSImage.ImageNamed("icon-statusWindow-waiting");
        private static readonly NSImage _statusErrorIcon = NSImage.ImageNamed("error-circle-filled");
        private static readonly NSImage _statusProcessingIcon = NSImage.ImageNamed("icon-statusWindow-loading");
        private static readonly NSImage _statusCancelIcon = NSImage.ImageNamed("icon-statusWindow-cancel");
        private static readonly NSImage _statusAttentionIcon = NSImage.ImageNamed("icon-statusWindow-attention");

        /// <summary>
        /// Canceled and Skipped share the cancel icon; any status missing from this map falls back
        /// to the waiting icon in UpdateView.
        /// </summary>
        private static readonly Dictionary<UserStatus, NSImage> _statusImages = new Dictionary<UserStatus, NSImage>
        {
            { UserStatus.Completed, _statusSuccessIcon },
            { UserStatus.Failed, _statusErrorIcon},
            { UserStatus.Processing, _statusProcessingIcon},
            { UserStatus.Waiting, _statusWaitingIcon},
            { UserStatus.NeedsUserAttention, _statusAttentionIcon},
            { UserStatus.Canceled, _statusCancelIcon},
            { UserStatus.Skipped, _statusCancelIcon}
        };

        #region Data

        /// <summary>
        /// Holds the link-click subscription; WireEvents disposes it and creates a new one each
        /// time it runs.
        /// </summary>
        private CompositeDisposable _scope;
        private NSStackView _statusInfoView;

        private NSTextField _statusLabel;
        private SimpleButton _hyperlinkButton;
        private IDisplayItem _item;
        /// <summary>
        /// PropertyChanged subscription for the current item; it exists only while a file item is
        /// Processing.
        /// </summary>
        private IDisposable _progressSubscription;

        protected override NSView SubView => _statusInfoView;

        /// <summary>
        /// The setter does not store the value directly: OnTransferItemUpdated does, and it
        /// dereferences the item at once, so a null value throws.
        /// </summary>
        public IDisplayItem Item
        {
            private get { return _item; }
            set { OnTransferItemUpdated(value); }
        }

        public NSColor TextColor
        {
            get => _statusLabel.TextColor;
            set
            {
                if (_statusLabel != null)
                {
                    _statusLabel.TextColor = value;
                }
            }
        }

        /// <summary>
        /// An empty title gives an icon-only link with the "view on web" tooltip; any other text
        /// shows the text without an icon and uses it as the tooltip.
        /// </summary>
        public string HyperLinkTitle
        {
            get => _hyperlinkButton?.Title;
            set
            {
                if (_hyperlinkButton == null)
                {
                    return;
                }
                _hyperlinkButton.Title = value;
                _hyperlinkButton.AttributedTitle = UIExtensions.FromString(value, 14, FontWeight.Bold, Theme.Colors.Accent2.GetNSColor());

                if (value == string.Empty)
                {
                    _hyperlinkButton.ToolTip = Resources.Strings.clouddrive_desktop_statuswindow_viewonweb;
                    _hyperlinkButton.Image = Images.Assets[ImageType.ViewOnWeb16].Resize(new CGSize(18, 18));
                }
                else
                {
                    _hyperlinkButton.ToolTip = value;
                    _hyperlinkButton.Image = null;
                }
                _hyperlinkButton.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Null is stored as an empty identifier.
        /// </summary>
        public string HyperLinkIdentifier
        {
            get => _hyperlinkButton?.Identifier;
            set
            {
                if (_hyperlinkButton != null)
                {
                    _hyperlinkButton.Identifier = value ?? string.Empty;
                }
            }
        }

        public Action<IDisplayItem> HyperlinkClickAction { private get; set; }

        /// <summary>
        /// Progress as a whole percent, read atomically. For example, an item Progress of 0.421
        /// becomes Ceiling(42.1) = 43.
        /// </summary>
        public int CurrentProgress => (int)Interlocked.Read(ref _progress);
        private long _progress = 0;

        /// <summary>
        /// Only raises the value: with 43 stored, 40 or 43 is ignored and 50 replaces it.
        /// </summary>
        public void TryUpdateCurrentProgress(int newValue)
        {
            if (newValue > CurrentProgress)
            {
                Interlocked.Exchange(ref _progress, newValue);
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Comparison is by reference: reassigning the same item keeps the stored progress, while a
        /// different item starts from 0 so its lower percentage is accepted.
        /// </summary>
        private void OnTransferItemUpdated(IDisplayItem item)
        {
            if (_item != item)
            {
                // The old subscription must be disposed before _item is replaced, because the
                // unsubscribe lambda reads _item and would otherwise detach from the new item
                // instead of the old one.
                _progressSubscription?.Dispose();
                Interlocked.Exchange(ref _progress, 0);
            }

            // Every following step reads _item, so it has to be assigned first.
            _item = item;
            TryUpdateCurrentProgress((int)Math.Ceiling(_item.Progress * 100));
            UpdateView();
            SubscribeForProgress();

            _hyperlinkButton.NeedsDisplay = true;
        }

        #endregion

        #region Methods

        private void UpdateView()
        {
            // Once any progress exists, the progress-aware DisplayStatusString is shown; before
            // that, the plain StatusString.
            _statusLabel.StringValue = _item.Progress > 0 ? _item.DisplayStatusString : _item.StatusString;

            Icon = _statusImages.TryGetValue(_item.UserStatus, out var statusImage) ? statusImage : _statusWaitingIcon;
            ToolTip = _item.StatusToolTip;
            // Failed items get ErrorTextColor; any other status keeps whatever colour is already
            // set.
            TextColor = _item.UserStatus == UserStatus.Failed ? ErrorTextColor : TextColor;

            NSView[] viewsToShow = new NSView[] { _statusLabel };

            if (_item.CanViewItem)
            {
                // This case titles the existing link button with the error's short text.
                if (_item.Status == CloudDrive.Database.TransferStatus.Errored && _item.ErrorCode == TransferError.NeedsPhotoLibraryPermissions)
                {
                    _hyperlinkButton.Title = _item.ErrorCode.GetShortString();
                }
                _hyperlinkButton.NeedsDisplay = true;
                viewsToShow = new NSView[] {
                    _statusLabel,
                    _hyperlinkButton
                };
            }
            // SetViews replaces the stack's contents, so the link button disappears again when
            // CanViewItem is false.
            _statusInfoView.SetViews(viewsToShow, NSStackViewGravity.Leading);
        }

        /// <summary>
        /// Subscribes only for file items that are Processing; for a file in any other state it
        /// drops any existing subscription.
        /// </summary>
        private void SubscribeForProgress()
        {
            if (_item.TargetType != TargetType.File)
            {
                return;
            }

            if (_item.Status != CloudDrive.Database.TransferStatus.Processing)
            {
                _progressSubscription?.Dispose();
                return;
            }

            // Catches up immediately with progress already made, since the subscription below only
            // reacts to later changes. The null event args are not used by UpdateProgress.
            if (_item.Progress > 0)
            {
                UpdateProgress(_item, null);
            }

            _progressSubscription?.Dispose();
            // FromEventPattern attaches the handler when subscribed and detaches it when disposed.
            // Every property change, not only progress, triggers UpdateProgress.
            _progressSubscription = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                                                                                                                        h => _item.PropertyChanged += h,
                                                                                                                        h => _item.PropertyChanged -= h)
                                              .Subscribe(e => UpdateProgress(e.Sender, e.EventArgs));
        }

        /// <summary>
        /// The status check reads the cell's current item, while the new percentage comes from the
        /// sender. For example, with 42 stored and a sender Progress of 0.5, 50 &gt; 42, so the
        /// label is updated and 50 is stored on the main thread.
        /// </summary>
        private void UpdateProgress(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is IDisplayItem item))
            {
                throw new ArgumentException("sender object is not of type IDisplayItem");
            }

            var newProgress = (int)Math.Ceiling(item.Progress * 100);

            if (_item.Status == CloudDrive.Database.TransferStatus.Processing && CurrentProgress < newProgress)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    _statusLabel.StringValue = item.DisplayStatusString;
                    TryUpdateCurrentProgress(newProgress);
                });
            }
        }

        /// <summary>
        /// Spins the icon only while Processing and stops it for every other status; Item must have
        /// been set first.
        /// </summary>
        public void AnimateIcon()
        {
            switch (Item.UserStatus)
            {
                case UserStatus.Processing:
                    StartAnimating();
                    break;

                default:
                    StopAnimating();
                    break;
            }
        }

        /// <summary>
        /// Disposing the previous scope first keeps repeated calls from stacking click handlers. A
        /// click passes whichever Item is current at click time.
        /// </summary>
        protected override void WireEvents()
        {
            _scope?.Dispose();
            _scope = new CompositeDisposable();

            _hyperlinkButton.AsObservable().Subscribe(_ => HyperlinkClickAction?.Invoke(Item))
                                           .WithScope(_scope);

            base.WireEvents();
        }

        protected override void InitializeViews()
        {
            // -- Status text
            _statusLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
            };

            _statusLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            // A priority of 900, below required (1000), makes the status text resist horizontal
            // squeezing more strongly than lower-priority content in the stack.
            _statusLabel.SetContentCompressionResistancePriority(900f, NSLayoutConstraintOrientation.Horizontal);

            // -- Hyperlink
            _hyperlinkButton = new SimpleButton
            {
                WantsLayer = true,
                Image = Images.Assets[ImageType.ViewOnWeb16].Resize(new CGSize(18, 18)),
                ToolTip = Resources.Strings.clouddrive_desktop_statuswindow_viewonweb,
                ImagePosition = NSCellImagePosition.ImageLeft,
                MouseEnteredOpacity = 1.0f,
                Opacity = 0.7f,
                Font = GetEmberFontOrDefault(14, FontWeight.Bold)
            };

            _statusInfoView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_statusInfoView",
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Alignment = NSLayoutAttribute.CenterY,
                Spacing = 4
            };

            // The stack starts with only the label; UpdateView adds the link button when the item
            // can be viewed.
            _statusInfoView.SetViews(new NSView[] { _statusLabel }, NSStackViewGravity.Leading);

            base.InitializeViews();
        }

        /// <summary>
        /// Disposing _progressSubscription detaches the handler from the item's PropertyChanged.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _statusLabel?.Dispose();
                _hyperlinkButton?.Dispose();
                _statusInfoView?.Dispose();
                _progressSubscription?.Dispose();
            }

            _scope = null;
            _statusLabel = null;
            _hyperlinkButton = null;
            _statusInfoView = null;
            _progressSubscription = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
