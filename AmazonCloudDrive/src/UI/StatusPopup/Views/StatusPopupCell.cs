/*
 * Lays out one status row: an 18-point icon at the leading edge, then a message, optional detail
 * text, an optional trailing call-to-action link, and an optional alternate action button with a
 * "|" separator that appear only while the mouse is over the row. `RefreshView` is the entry
 * point. It rebuilds the message, details, CTA and alternate CTA in that order, because details
 * anchor to the message and the separator and alternate button anchor to the CTA. It then
 * recomputes the trailing limits that keep text from running under the buttons. Each piece keeps
 * its own constraint array so it can be removed before being rebuilt, and click handlers run on
 * the main-thread scheduler.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using JetBrains.Annotations;
using static Amazon.CloudDrive.Helpers.UIExtensions;
using static Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;


namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class StatusPopupCell : NSView
    {
        private NSImageView _iconView;
        private NSView _messageView;
        private NSLayoutConstraint[] _messageViewConstraints;
        private NSTextField _detailView;
        private NSLayoutConstraint[] _detailConstraints;
        private DriveButton _ctaButton;
        private NSLayoutConstraint[] _ctaButtonConstraints;
        private NSButton _alternateCtaButton;
        private NSLayoutConstraint[] _alternateCtaButtonConstraints;
        private NSTextField _ctaSeparator;
        private NSLayoutConstraint[] _ctaSeparatorConstraints;
        /// <summary>
        /// These are less-than-or-equal limits on the trailing edges of the message and detail
        /// views. They are rebuilt after every `RefreshView`, and the previous set is removed
        /// first.
        /// </summary>
        private NSLayoutConstraint[] _necessaryTrailingConstraints;

        /// <summary>
        /// `UpdateTrackingAreas` replaces this area, and `MouseExited` compares against it to react
        /// only to leaving the row itself.
        /// </summary>
        private NSTrackingArea _trackingArea;
        private IDisposable _messageClickSubscription;
        private IDisposable _ctaClickSubscription;
        private IDisposable _alternateCtaClickSubscription;

        public StatusPopupCell()
        {
            Initialize();
        }

        /// <summary>
        /// Only the icon is created up front; the other subviews are created and replaced by
        /// `RefreshView`.
        /// </summary>
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            _iconView = new NSImageView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                Identifier = nameof(_iconView),
            };
            AddSubview(_iconView);
            AddConstraints(
                _iconView.CenteredVertically(this),
                _iconView.SameLeadingAs(this),
                _iconView.WithHeight(18),
                _iconView.WithWidth(18));
        }

        private void UpdateMessage(string message, Action messageClickAction)
        {
            // An empty message returns before anything is torn down, so the previous message view
            // and its click handler stay in place and the following steps keep anchoring to them.
            if (string.IsNullOrEmpty(message))
            {
                Assume.ShouldNotHappen("Cannot update message without a message text");
                return;
            }

            // The old subscription is disposed before the old view, so its handler cannot fire
            // during or after teardown.
            _messageClickSubscription?.Dispose();
            _messageView?.RemoveFromSuperview();
            _messageView?.Dispose();
            _messageView = null;
            if (_messageViewConstraints != null)
            {
                RemoveConstraints(_messageViewConstraints);
                _messageViewConstraints = null;
            }

            // A null action gives a plain, non-selectable label. Otherwise the text becomes a
            // hyperlink button whose clicks call the action.
            if (messageClickAction == null)
            {
                _messageView = new NSTextField
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    BackgroundColor = NSColor.Clear,
                    Bordered = false,
                    Editable = false,
                    Selectable = false,
                    Alignment = NSTextAlignment.Left,
                    LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                    TextColor = LightFontColor,
                    Font = NSFont.SystemFontOfSize(12),
                    Identifier = nameof(_messageView),
                    StringValue = message,
                    ToolTip = message,
                };

                // The low horizontal compression resistance lets Auto Layout shrink this label
                // first, and the shrunk text is truncated in the middle. The full text stays
                // visible through the tooltip.
                _messageView.SetContentCompressionResistancePriority(1.0f, NSLayoutConstraintOrientation.Horizontal);
            } else
            {
                var hyperlinkButton = DriveButton.HyperlinkButton(message, 14);
                hyperlinkButton.TextUnderlineStyle = NSUnderlineStyle.None;
                hyperlinkButton.ToolTip = message;
                hyperlinkButton.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
                _messageClickSubscription = hyperlinkButton.AsObservable().
                    ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).
                    Subscribe(_ =>
                {
                    messageClickAction();
                });

                _messageView = hyperlinkButton;
            }

            // Only the vertical centre and the 10-point gap from the icon are set here; the
            // trailing limit comes from `ReevaluateTrailingConstraints`.
            _messageViewConstraints = new[]
            {
                _messageView.CenteredVertically(this),
                _messageView.ToTheRightOf(_iconView).Plus(10),
            };

            AddSubview(_messageView);
            AddConstraints(_messageViewConstraints);
        }

        private void UpdateDetails(string details)
        {
            // Details are positioned relative to the message view, which is why `RefreshView`
            // calls `UpdateMessage` first.
            if (_messageView == null)
            {
                Assume.ShouldNotHappen("Details need to be displayed relatively to the message view");
                return;
            }

            // Null or empty details remove the detail view completely, so the next non-empty value
            // creates a fresh one with the default faded colour.
            if (string.IsNullOrEmpty(details))
            {
                _detailView?.RemoveFromSuperview();
                _detailView?.Dispose();
                _detailView = null;
                if (_detailConstraints != null)
                {
                    RemoveConstraints(_detailConstraints);
                    _detailConstraints = null;
                }
                return;
            }

            // The detail field is created once and reused; on later calls only its text and its
            // anchoring to the current message view change.
            if (_detailView == null)
            {
                _detailView = new NSTextField
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    BackgroundColor = NSColor.Clear,
                    Bordered = false,
                    Editable = false,
                    Selectable = false,
                    Alignment = NSTextAlignment.Left,
                    LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                    TextColor = FadedTextColor,
                    Font = NSFont.SystemFontOfSize(11),
                    Identifier = nameof(_detailView),
                };

                _detailView.SetContentCompressionResistancePriority(1.0f, NSLayoutConstraintOrientation.Horizontal);

                AddSubview(_detailView);
            }

            // The old anchoring is removed because `UpdateMessage` may have just replaced the
            // message view these constraints referred to.
            if (_detailConstraints != null)
            {
                RemoveConstraints(_detailConstraints);
            }

            _detailConstraints = new[]
            {
                _detailView.CenteredVertically(this),
                _detailView.ToTheRightOf(_messageView).Plus(5),
            };

            AddConstraints(_detailConstraints);
            // The text is also set as the tooltip, so middle-truncated details can still be read
            // in full.
            _detailView.StringValue = _detailView.ToolTip = details;
        }

        private void UpdateCta(string ctaText, Action cta)
        {
            // The CTA is torn down on every call and rebuilt only when there is text.
            _ctaClickSubscription?.Dispose();
            _ctaButton?.RemoveFromSuperview();
            _ctaButton?.Dispose();
            _ctaButton = null;
            if (_ctaButtonConstraints != null)
            {
                RemoveConstraints(_ctaButtonConstraints);
                _ctaButtonConstraints = null;
            }

            if (string.IsNullOrEmpty(ctaText))
            {
                return;
            }

            // Non-empty text with a null `cta` still shows the link, but clicking it does nothing
            // because of `cta?.Invoke()`.
            _ctaButton = DriveButton.HyperlinkButton(ctaText, 14);
            _ctaButton.TextUnderlineStyle = NSUnderlineStyle.None;
            _ctaClickSubscription = _ctaButton.AsObservable().
                ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).
                Subscribe(_ =>
            {
                cta?.Invoke();
            });

            // The CTA sits 5 points in from the cell's trailing edge and is the rightmost element.
            _ctaButtonConstraints = new[]
            {
                _ctaButton.CenteredVertically(this),
                _ctaButton.SameTrailingAs(this).Plus(-5),
            };

            AddSubview(_ctaButton);
            AddConstraints(_ctaButtonConstraints);
        }

        private void UpdateAlternateCta(string alternateCtaText, Action alternateCta)
        {
            _ctaSeparator?.RemoveFromSuperview();
            _ctaSeparator?.Dispose();
            _ctaSeparator = null;
            if (_ctaSeparatorConstraints != null)
            {
                RemoveConstraints(_ctaSeparatorConstraints);
                _ctaSeparatorConstraints = null;
            }

            _alternateCtaClickSubscription?.Dispose();
            _alternateCtaButton?.RemoveFromSuperview();
            _alternateCtaButton?.Dispose();
            _alternateCtaButton = null;
            if (_alternateCtaButtonConstraints != null)
            {
                RemoveConstraints(_alternateCtaButtonConstraints);
                _alternateCtaButtonConstraints = null;
            }

            // Unlike the main CTA, the alternate button needs both text and an action; if either
            // is missing, nothing is shown.
            if (string.IsNullOrEmpty(alternateCtaText) || alternateCta == null)
            {
                // Alternate CTA is not set or it does not have the right data to be able to display the button
                return;
            }

            _alternateCtaButton = new CapsuleButtonTertiary(alternateCtaText);
            // `ToggleDismiss` shows the button on mouse enter and hides it again on mouse exit.
            _alternateCtaButton.Hidden = true; // hide the button and only show it when the row is hovered
            _alternateCtaClickSubscription = _alternateCtaButton.AsObservable().
                ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).
                Subscribe(_ =>
            {
                alternateCta?.Invoke();
            });
            AddSubview(_alternateCtaButton);

            // With a main CTA, the elements run right to left: CTA, then the "|" separator 2
            // points to its left, then the alternate button anchored to the separator. A separator
            // exists only in this case.
            if (_ctaButton != null)
            {
                _ctaSeparator = new NSTextField
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    BackgroundColor = NSColor.Clear,
                    Bordered = false,
                    Editable = false,
                    Selectable = false,
                    Alignment = NSTextAlignment.Left,
                    LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                    TextColor = LightGrey,
                    Font = NSFont.SystemFontOfSize(12),
                    Identifier = nameof(_ctaSeparator),
                    StringValue = "|",
                    Hidden = true, // hide the separator and only show it when the row is hovered
                };
                AddSubview(_ctaSeparator);
                _ctaSeparator.SetContentCompressionResistancePriority(1.0f, NSLayoutConstraintOrientation.Horizontal);

                AddConstraints(_ctaSeparatorConstraints = new[]
                {
                    _ctaSeparator.CenteredVertically(this),
                    _ctaSeparator.ToTheLeftOf(_ctaButton).Plus(-2),
                });


                AddConstraints(_alternateCtaButtonConstraints = new[]
                {
                    _alternateCtaButton.CenteredVertically(this),
                    _alternateCtaButton.ToTheLeftOf(_ctaSeparator).Plus(20),
                });
            }
            else
            {
                // Without a main CTA, the alternate button takes the trailing position itself,
                // with no separator.
                AddConstraints(_alternateCtaButtonConstraints = new[]
                {
                    _alternateCtaButton.CenteredVertically(this),
                    _alternateCtaButton.SameTrailingAs(this).Plus(-20),
                });
            }
        }

        /// <summary>
        /// The trailing limits are chosen case by case. Details end before the alternate button if
        /// there is one along with a CTA, before the CTA if there is only a CTA, and 20 points
        /// before the cell edge if there is no CTA. The message ends before the alternate button or
        /// the CTA when there are no details, and before the details when there are details but no
        /// CTA. Otherwise the message is held within 20 points of the cell edge. For example, with
        /// message, details and CTA but no alternate button, the details end before the CTA and the
        /// message falls to that last case.
        /// </summary>
        private void ReevaluateTrailingConstraints()
        {
            if (_necessaryTrailingConstraints != null)
            {
                RemoveConstraints(_necessaryTrailingConstraints);
            }

            var ensureTrailingConstraints = new List<NSLayoutConstraint>();
            if (_detailView != null)
            {
                if (_ctaButton == null)
                {
                    ensureTrailingConstraints.Add(_detailView.SameTrailingAs(this).OrLessThan().Plus(-20));
                }
                else if (_alternateCtaButton != null)
                {
                    // The hidden alternate button still takes part in layout, so the details stay
                    // clear of it even when it is not shown.
                    ensureTrailingConstraints.Add(_detailView.ToTheLeftOf(_alternateCtaButton).OrLessThan().Plus(-1));
                }
                else
                {
                    ensureTrailingConstraints.Add(_detailView.ToTheLeftOf(_ctaButton).OrLessThan().Plus(-1));
                }
            }

            if (_messageView != null)
            {
                if (_alternateCtaButton != null && _detailView == null)
                {
                    ensureTrailingConstraints.Add(_messageView.ToTheLeftOf(_alternateCtaButton).OrLessThan().Plus(-1));
                }
                else if (_ctaButton != null && _detailView == null)
                {
                    ensureTrailingConstraints.Add(_messageView.ToTheLeftOf(_ctaButton).OrLessThan().Plus(-1));
                }
                else if (_ctaButton == null && _detailView != null)
                {
                    ensureTrailingConstraints.Add(_messageView.ToTheLeftOf(_detailView).OrLessThan().Plus(-1));
                }
                else
                {
                    ensureTrailingConstraints.Add(_messageView.SameTrailingAs(this).OrLessThan().Plus(-20));
                }
            }
            // The array is stored so the next call can remove exactly these constraints; clearing
            // the list afterwards does not affect the array.
            AddConstraints(_necessaryTrailingConstraints = ensureTrailingConstraints.ToArray());
            ensureTrailingConstraints.Clear();
        }

        private void ToggleDismiss(bool show)
        {
            // Only the alternate button and its separator react to hover; when there is no
            // alternate button, hover has no effect.
            if (_alternateCtaButton != null)
            {
                _alternateCtaButton.Hidden = !show;
                if (_ctaSeparator != null)
                {
                    _ctaSeparator.Hidden = !show;
                }
            }
        }

        public void RefreshView(string statusText, [CanBeNull] Action statusAction, [CanBeNull] string statusDetailText, [CanBeNull] string ctaText, [CanBeNull] Action cta, [CanBeNull] string alternateCtaText = null, [CanBeNull] Action alternateCta = null)
        {
            // Only null throws here. An empty `statusText` reaches `UpdateMessage`, which reports
            // it and keeps the previous message.
            if (statusText == null)
            {
                throw new ArgumentNullException(nameof(statusText));
            }

            UpdateMessage(statusText, statusAction);
            UpdateDetails(statusDetailText);
            UpdateCta(ctaText, cta);
            UpdateAlternateCta(alternateCtaText, alternateCta);
            // This must run last, because it reads which of the message, details, CTA and
            // alternate button exist after all four updates.
            ReevaluateTrailingConstraints();
            NeedsDisplay = true;
        }

        public NSImage Icon
        {
            set
            {
                // After `Dispose` sets `_iconView` to null, setting the icon is silently ignored.
                if (_iconView != null)
                {
                    _iconView.Image = value;
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// A colour set while there are no details is dropped. A colour set earlier is also lost
        /// whenever details go empty and come back, because the recreated field starts with
        /// `FadedTextColor`.
        /// </summary>
        public NSColor DetailsColor
        {
            private get => _detailView?.TextColor ?? UIExtensions.FadedTextColor;
            set
            {
                if (_detailView != null)
                {
                    _detailView.TextColor = value;
                    NeedsDisplay = true;
                }
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            ToggleDismiss(true);
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent == null)
            {
                throw new ArgumentNullException(nameof(theEvent));
            }

            if (theEvent.TrackingArea == _trackingArea) // Don't hide if mouse leaves a child view (hiding makes the mouse leave the original area)
            {
                ToggleDismiss(false);
            }

            base.MouseExited(theEvent);
        }

        public override void UpdateTrackingAreas()
        {
            // AppKit calls this when the view's geometry changes, so the area is rebuilt to match
            // the current `Bounds`. `ActiveAlways` keeps hover working even when the window is not
            // key.
            base.UpdateTrackingAreas();

            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            _trackingArea = new NSTrackingArea(Bounds,
                (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways), this, null);
            AddTrackingArea(_trackingArea);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscriptions are disposed before the views so no click handler runs against
                // a disposed button.
                _messageClickSubscription?.Dispose();
                _ctaClickSubscription?.Dispose();
                _alternateCtaClickSubscription?.Dispose();
                _iconView?.Dispose();
                _messageView?.Dispose();
                _detailView?.Dispose();
                _ctaButton?.Dispose();
                _ctaSeparator?.Dispose();
                _alternateCtaButton?.Dispose();
                _trackingArea?.Dispose();
            }

            // null out all references to services after disposal, this helps catching disposal issues
            _messageClickSubscription = null;
            _ctaClickSubscription = null;
            _iconView = null;
            _messageView = null;
            _messageViewConstraints = null;
            _detailView = null;
            _detailConstraints = null;
            _ctaButton = null;
            _ctaButtonConstraints = null;
            _necessaryTrailingConstraints = null;
            _ctaSeparatorConstraints = null;
            _alternateCtaButtonConstraints = null;
            _trackingArea = null;
            base.Dispose(disposing);
        }
    }
}
