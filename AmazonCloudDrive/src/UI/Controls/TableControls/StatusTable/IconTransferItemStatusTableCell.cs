/*
 * Shows one transfer item's status as a row in a horizontal stack view: a status icon, a text
 * label and, for viewable items, a web button wrapped in a tooltip container. Assigning Item runs
 * OnTransferItemUpdated, which rebuilds the row in UpdateView and then calls SubscribeForProgress.
 * File items are watched through PropertyChanged. Folder items are watched through their
 * Children's CollectionChanged, sampled every 250 ms on the main scheduler, and recounted over the
 * whole tree. Both paths write a percentage label on the main thread and store it in the
 * interlocked _progress field, which only rises while the same item is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.TableControls;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using CoreGraphics;
using Foundation;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class IconTransferItemStatusTableCell : TableCell
    {
        /// <summary>
        /// Holds the button click subscription made in WireEvents; it is replaced on each
        /// WireEvents call and released in Dispose.
        /// </summary>
        private CompositeDisposable _scope;
        private NSStackView _statusInfoView;
        private NSTextField _statusLabel;
        private SimpleButton _hyperlinkButton;
        private IDisplayItem _item;
        /// <summary>
        /// The single live PropertyChanged or CollectionChanged subscription for the current item,
        /// disposed before any replacement.
        /// </summary>
        private IDisposable _progressSubscription;
        /// <summary>
        /// Highest percentage shown for the current item, kept as a long so Interlocked.Read and
        /// Interlocked.Exchange can guard it against progress callbacks.
        /// </summary>
        private long _progress = 0;

        /// <summary>
        /// Width and height constraints for _iconView, removed and re-added in UpdateView so they
        /// are active only while the icon is in the stack view.
        /// </summary>
        private NSLayoutConstraint[] _iconConstraints;

        private static readonly NSImage _statusSuccessIcon = Images.Assets[ImageType.CloudBackedUp].Resize(new CGSize(16, 16));
        private static readonly NSImage _statusWaitingIcon = NSImage.ImageNamed("icon-statusWindow-waiting");
        private static readonly NSImage _statusErrorIcon = NSImage.ImageNamed("error-circle-filled");
        private static readonly NSImage _statusProcessingIcon = NSImage.ImageNamed("icon-statusWindow-loading");
        private static readonly NSImage _statusCancelIcon = NSImage.ImageNamed("icon-statusWindow-cancel");
        private static readonly NSImage _statusAttentionIcon = NSImage.ImageNamed("icon-statusWindow-attention");
        private static readonly NSImage WebsiteIcon = Images.Assets[ImageType.Website].Resize(new CGSize(12, 12));
        private static readonly NSFont FontAmazonEmber10 = UIExtensions.GetEmberFontOrDefault(10.0f);
        private static readonly NSColor TooltipTextColor = UIExtensions.GetNSColor(Theme.Colors.Primary);

        private static readonly NSImage ViewOnWeb16Icon = Images.Assets[ImageType.ViewOnWeb16].Resize(new CGSize(16, 16));

        /// <summary>
        /// Canceled and Skipped share the cancel icon; any status missing here, such as Unknown,
        /// falls back to the waiting icon in UpdateView.
        /// </summary>
        private static readonly Dictionary<UserStatus, NSImage> _statusImages = new Dictionary<UserStatus, NSImage>()
        {
            {UserStatus.Completed, _statusSuccessIcon},
            {UserStatus.Failed, _statusErrorIcon},
            {UserStatus.Processing, _statusProcessingIcon},
            {UserStatus.Waiting, _statusWaitingIcon},
            {UserStatus.NeedsUserAttention, _statusAttentionIcon},
            {UserStatus.Canceled, _statusCancelIcon},
            {UserStatus.Skipped, _statusCancelIcon},
        };

        private CustomTooltipView _hyperlinkContainer;
        private BaseTooltipView _hyperlinkTooltipView;
        private NSImageView _websiteIcon;
        private NSTextField _hyperlinkTooltipText;
        private NSImageView _iconView;

        public float IconSize { get; set; } = 16f;
        public NSColor TextColor { get; set; } = UIExtensions.GetNSColor(Theme.Colors.Secondary1);
        public NSColor ErrorTextColor { get; set; } = UIExtensions.ErrorTextColor;

        public IconTransferItemStatusTableCell(NFloat? horizontalPadding = null) : base(horizontalPadding)
        {
            IconSize = 16f;
        }

        /// <summary>
        /// The setter does not store the value itself; OnTransferItemUpdated first compares it with
        /// the previous item so progress can be reset.
        /// </summary>
        public IDisplayItem Item
        {
            private get => _item;
            set => OnTransferItemUpdated(value);
        }

        /// <summary>
        /// An empty title gives an icon-only button with the "view on web" hover tooltip; any other
        /// title, null included, shows only text and no tooltip. After Dispose has nulled the
        /// button, the setter does nothing.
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

                // Only an exact string.Empty takes this branch; null goes to the text-only branch.
                if (value == string.Empty)
                {
                    _hyperlinkContainer.TooltipView = _hyperlinkTooltipView;
                    _hyperlinkButton.Image = ViewOnWeb16Icon;
                }
                else
                {
                    _hyperlinkContainer.TooltipView = null;
                    _hyperlinkButton.Image = null;
                }
            }
        }

        public string HyperLinkIdentifier
        {
            get => _hyperlinkButton?.Identifier;
            set
            {
                if (_hyperlinkButton != null)
                {
                    // A null identifier is stored as an empty string.
                    _hyperlinkButton.Identifier = value ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// The WireEvents subscription invokes this with the current Item on each click; when it is
        /// unset, clicks do nothing.
        /// </summary>
        public Action<IDisplayItem> HyperlinkClickAction { private get; set; }

        /// <summary>
        /// Narrows the atomically read long to int; with a 0 to 1 progress fraction the value stays
        /// between 0 and 100.
        /// </summary>
        public int CurrentProgress => (int)Interlocked.Read(ref _progress);

        /// <summary>
        /// Only raises the stored value: with 40 stored, 35 is ignored and 43 replaces it.
        /// </summary>
        public void TryUpdateCurrentProgress(int newValue)
        {
            if (newValue > CurrentProgress)
            {
                Interlocked.Exchange(ref _progress, newValue);
            }
        }

        private void OnTransferItemUpdated(IDisplayItem item)
        {
            // The old subscription is dropped and the stored progress cleared when the item
            // changes. For the same item, SubscribeForProgress disposes _progressSubscription
            // before replacing it.
            if (_item != item)
            {
                _progressSubscription?.Dispose();
                Interlocked.Exchange(ref _progress, 0);
            }

            _item = item;

            // Progress is a 0 to 1 fraction rounded up, so 0.421 becomes 43. The stored value
            // never falls while the cell shows the same item.
            TryUpdateCurrentProgress((int)Math.Ceiling(_item.Progress * 100));

            // UpdateView runs first because SubscribeForProgress may write a percentage right
            // away, and that text must replace the status string instead of being overwritten by
            // it.
            UpdateView();
            SubscribeForProgress();
        }

        /// <summary>
        /// Rebuilds the row on every item update: it sets the text, icon and colour, empties the
        /// stack, then adds the icon (except for Unknown), the label and, for viewable items, the
        /// button container.
        /// </summary>
        private void UpdateView()
        {
            // Completed always reads as the uploaded string. Unknown leaves the previous label
            // text in place. For other statuses, DisplayStatusString is used once any progress
            // exists, otherwise StatusString.
            if (_item.UserStatus == UserStatus.Completed)
            {
                _statusLabel.StringValue = Strings.clouddrive_desktop_uploaded;
            }
            else if (_item.UserStatus != UserStatus.Unknown)
            {
                _statusLabel.StringValue = _item.Progress > 0.0 ? _item.DisplayStatusString : _item.StatusString;
            }

            _iconView.Image = _statusImages.TryGetValue(_item.UserStatus, out var image) ? image : _statusWaitingIcon;
            _statusLabel.TextColor = _item.UserStatus == UserStatus.Failed ? ErrorTextColor : TextColor;
            _statusInfoView.RemoveAllSubviews();

            // With Unknown status the icon is left out of the stack, so its constraints must be
            // inactive as well; removing them first also keeps repeated updates from adding them
            // twice.
            RemoveConstraints(_iconConstraints);
            _hyperlinkContainer.RemoveAllSubviews();

            if (_item.UserStatus != UserStatus.Unknown)
            {
                _statusInfoView.AddView(_iconView, NSStackViewGravity.Leading);
                AddConstraints(_iconConstraints);
            }

            _statusInfoView.AddView(_statusLabel, NSStackViewGravity.Leading);

            if (_item.CanViewItem)
            {
                // The photo library permission error overrides HyperLinkTitle: the button shows
                // the error's short text, with no icon and no tooltip.
                if (_item.Status == TransferStatus.Errored && _item.ErrorCode == TransferError.NeedsPhotoLibraryPermissions)
                {
                    // A button is created only if none exists.
                    _hyperlinkButton = _hyperlinkButton ?? new SimpleButton();
                    _hyperlinkButton.Image = null;
                    _hyperlinkButton.Title = _item.ErrorCode.GetShortString();
                    _hyperlinkContainer.TooltipView = null;
                }

                _hyperlinkButton.Opacity = 0.6f;
                _hyperlinkButton.NeedsDisplay = true;

                _hyperlinkContainer.AddSubview(_hyperlinkButton);
                // Pins the container's height to IconSize, which is 16 by default.
                _hyperlinkContainer.HeightAnchor.ConstraintEqualTo(IconSize).Active = true;
                _statusInfoView.AddView(_hyperlinkContainer, NSStackViewGravity.Leading);
            }
        }

        /// <summary>
        /// Chooses how progress is watched. Targets that are neither file nor folder get no new
        /// subscription. Items that are not Processing lose any subscription they had. Items that
        /// are Processing are subscribed again after the previous subscription is disposed.
        /// </summary>
        private void SubscribeForProgress()
        {
            if (_item.TargetType != TargetType.File && _item.TargetType != TargetType.Folder)
            {
                return;
            }

            if (_item.Status != TransferStatus.Processing)
            {
                _progressSubscription?.Dispose();
                return;
            }

            _progressSubscription?.Dispose();

            if (_item.TargetType == TargetType.Folder)
            {
                // The subscription fires only on later changes, so any progress that already
                // exists is shown now.
                if (_item.Progress > 0.0)
                {
                    UpdateFolderProgress(_item, null);
                }

                // Folder targets are expected to be AutoSaveFolderNode; the Children handlers
                // below dereference this cast result.
                var itemAsFolderNode = _item as AutoSaveFolderNode;

                // Child collection changes are moved to the main scheduler, and Sample passes on
                // only the latest change in each 250 ms window, so a burst of changes causes one
                // tree recount. Disposing the subscription removes the handler.
                _progressSubscription = Observable
                    .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                                        h => itemAsFolderNode.Children.CollectionChanged += h,
                                        h => itemAsFolderNode.Children.CollectionChanged -= h)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Sample(TimeSpan.FromMilliseconds(250))
                    .Subscribe(e => UpdateFolderProgress(e.Sender, e.EventArgs));
            }
            else
            {
                if (_item.Progress > 0.0)
                {
                    UpdateProgress(_item, null);
                }
                // Every PropertyChanged event, for any property, triggers a recompute;
                // UpdateProgress does its own hop to the main thread.
                _progressSubscription = Observable
                    .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => _item.PropertyChanged += h, h => _item.PropertyChanged -= h)
                    .Subscribe(e => UpdateProgress(e.Sender, e.EventArgs));
            }
        }

        /// <summary>
        /// Computes the percentage from the sender's Progress but checks the cell's own item
        /// status. For example, Progress 0.5 gives 50; if 43 is stored, the label becomes the
        /// formatted 50 followed by "...". A sender that is not an IDisplayItem throws
        /// ArgumentException.
        /// </summary>
        private void UpdateProgress(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is IDisplayItem item))
            {
                throw new ArgumentException("sender object is not of type IDisplayItem");
            }

            var newProgress = (int)Math.Ceiling(item.Progress * 100);
            if (_item.Status == TransferStatus.Processing && CurrentProgress < newProgress)
            {
                // The label write and the store happen on the main thread, and
                // TryUpdateCurrentProgress compares again there, so a queued older value cannot
                // lower the stored one.
                BeginInvokeOnMainThread(() =>
                {
                    var newStatus = string.Format(Strings.clouddrive_desktop_percentuploadedformat, newProgress) + "...";
                    _statusLabel.StringValue = newStatus;
                    TryUpdateCurrentProgress(newProgress);
                });
            }
        }

        /// <summary>
        /// Ignores the sender and the event arguments and recounts the whole tree under _item. For
        /// a folder with three files of which two are Completed, completed is 2 and total is 4,
        /// because the folder counts itself, so the result is ceil(50) = 50.
        /// </summary>
        private void UpdateFolderProgress(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(_item is IDisplayItem item))
            {
                throw new ArgumentException("sender object is not of type IDisplayItem");
            }

            long completed = 0;
            long total = 0;

            CalculateNestedCompleted(item, ref completed, ref total);
            var newProgress = 0;
            // Leaves 0 when nothing was counted, which avoids a division by zero.
            if (total > 0)
            {
                newProgress = (int)(Math.Ceiling((float)completed / total * 100));
            }

            if (_item.Status == TransferStatus.Processing && CurrentProgress < newProgress)
            {
                BeginInvokeOnMainThread(() =>
                {
                    var newStatus = string.Format(Strings.clouddrive_desktop_percentuploadedformat, newProgress) + "...";
                    _statusLabel.StringValue = newStatus;
                    TryUpdateCurrentProgress(newProgress);
                });
            }
        }

        /// <summary>
        /// Walks the tree depth first, adding 1 to total for every node (folders included) and 1 to
        /// completed for each node whose Status is Completed. An exception in one node's call, such
        /// as a null Children when the cast fails, is logged there: that node's own count is
        /// skipped, while its siblings and parents keep counting.
        /// </summary>
        private void CalculateNestedCompleted(IDisplayItem displayItem, ref long completed, ref long total)
        {
            try
            {
                if (displayItem.TargetType == TargetType.Folder)
                {
                    var children = (displayItem as AutoSaveFolderNode).Children;
                    foreach (var child in children)
                    {
                        CalculateNestedCompleted(child, ref completed, ref total);
                    }
                }

                total += 1;

                if (displayItem.Status == TransferStatus.Completed)
                {
                    completed += 1;
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error("Error calculating nested completed count {0}", ex.Message);
            }
        }

        /// <summary>
        /// The base class adds the stack view as a subview and pads it horizontally.
        /// </summary>
        protected override NSView TableCellView => _statusInfoView;

        /// <summary>
        /// Runs from the base constructor after InitializeViews, so _iconView already exists. The
        /// icon constraints are added before the base padding constraints.
        /// </summary>
        protected override void CreateConstraints()
        {
            _iconConstraints = new NSLayoutConstraint[]
            {
                _iconView.WithWidth(IconSize),
                _iconView.WithHeight(IconSize),
            };
            AddConstraints(_iconConstraints);

            base.CreateConstraints();
        }

        protected override void WireEvents()
        {
            // Disposing the previous scope keeps repeated calls from stacking click handlers.
            _scope?.Dispose();
            _scope = new CompositeDisposable();

            _hyperlinkButton.AsObservable().Subscribe(_ => HyperlinkClickAction?.Invoke(Item)).WithScope(_scope);

            base.WireEvents();
        }

        /// <summary>
        /// _statusInfoView must be created before base.InitializeViews, because the base reads
        /// TableCellView to add it as a subview.
        /// </summary>
        protected override void InitializeViews()
        {
            _iconView = new NSImageView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            _statusLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
            };

            _statusLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            // Horizontal compression resistance sits just below Required, so the label gives way
            // only to required constraints and then truncates in the middle.
            _statusLabel.SetContentCompressionResistancePriority((float)NSLayoutPriority.Required - 100, NSLayoutConstraintOrientation.Horizontal);

            // The default button is the web icon at 0.6 opacity, rising to full opacity on mouse
            // over.
            _hyperlinkButton = new SimpleButton()
            {
                Image = ViewOnWeb16Icon,
                ImagePosition = NSCellImagePosition.ImageLeading,
                MouseEnteredOpacity = 1f,
                Opacity = 0.6f,
            };

            _hyperlinkContainer = new CustomTooltipView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };

            InitializeTooltipViewOnWeb();

            _statusInfoView = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_statusInfoView),
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Alignment = NSLayoutAttribute.CenterY,
                Spacing = 4f,
            };

            base.InitializeViews();
        }

        /// <summary>
        /// Builds the tooltip used when HyperLinkTitle is empty: the icon sits 8 points from the
        /// left, the text 4 points right of it, and the view is 24 high. Its width is the text's
        /// fitting width plus 32, measured after the localized text is set.
        /// </summary>
        private void InitializeTooltipViewOnWeb()
        {
            _hyperlinkTooltipView = new BaseTooltipView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
            };

            _websiteIcon = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = WebsiteIcon,
                Identifier = "DetailView_Website_Icon",
            };

            _hyperlinkTooltipText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = FontAmazonEmber10,
                TextColor = TooltipTextColor,
                Identifier = "DetailView_Hyperlink_Text",
                StringValue = Strings.clouddrive_desktop_statuswindow_viewonweb
            };

            _hyperlinkTooltipView.AddSubview(_websiteIcon);
            _hyperlinkTooltipView.AddSubview(_hyperlinkTooltipText);

            _hyperlinkTooltipView.AddConstraints(new[]
            {
                _websiteIcon.SameLeftAs(_hyperlinkTooltipView).Plus(8),
                _websiteIcon.CenteredVertically(_hyperlinkTooltipView),
                _hyperlinkTooltipText.ToTheRightOf(_websiteIcon).Plus(4),
                _hyperlinkTooltipText.CenteredVertically(_hyperlinkTooltipView),
                _hyperlinkTooltipView.WithWidth(_hyperlinkTooltipText.FittingSize.Width).Plus(32),
                _hyperlinkTooltipView.WithHeight(24)
            });
        }

        /// <summary>
        /// Child views and subscriptions are disposed only when disposing is true, but the fields
        /// are nulled either way, so the hyperlink setters become no-ops afterwards.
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
                _hyperlinkContainer?.Dispose();
                _hyperlinkTooltipView?.Dispose();
                _websiteIcon?.Dispose();
                _hyperlinkTooltipText?.Dispose();
            }

            _scope = null;
            _statusLabel = null;
            _hyperlinkButton = null;
            _statusInfoView = null;
            _progressSubscription = null;
            _hyperlinkContainer = null;
            _hyperlinkTooltipView = null;
            _websiteIcon = null;
            _hyperlinkTooltipText = null;

            base.Dispose(disposing);
        }
    }
}
