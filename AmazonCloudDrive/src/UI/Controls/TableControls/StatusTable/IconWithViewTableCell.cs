/*
 * Abstract cell that lays out an icon with a subclass-supplied view to its right inside a
 * tooltip-capable container. InitializeViews adds the subclass's SubView and the icon to the
 * container, so subclasses must create SubView before calling base.InitializeViews.
 * CreateConstraints sizes the icon, pins it to the leading edge and centres it vertically, and
 * places SubView IconViewPadding points to its right. SubView's trailing edge may stop short of
 * the container's. The IconSize setter swaps the size constraints for new ones at any time.
 */
using System.Runtime.InteropServices;
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class IconWithViewTableCell : TableCell
    {
        private CustomTooltipView _iconAndViewContainer;
        /// <summary>
        /// Default icon edge of 22 points, used by CreateConstraints during construction.
        /// </summary>
        private NFloat _iconSize = 22;
        protected abstract NSView SubView { get; }
        /// <summary>
        /// The currently active height and width constraints for IconView, swapped out whenever
        /// IconSize is set.
        /// </summary>
        private NSLayoutConstraint[] _iconSizeLayoutConstraints;

        /// <summary>
        /// Read only in CreateConstraints, which runs inside the base constructor, so a later
        /// change does not move an existing layout.
        /// </summary>
        public NFloat IconViewPadding { get; set; } = 10;

        protected IconWithViewTableCell(NFloat? horizontalPadding = null) : base(horizontalPadding)
        {
        }

        protected NSImageView IconView { get; private set; }

        /// <summary>
        /// Each set replaces both size constraints: setting 16 removes the old pair and adds height
        /// 16 and width 16.
        /// </summary>
        public NFloat IconSize
        {
            get => _iconSize;
            set
            {
                _iconSize = value;
                if (_iconSizeLayoutConstraints != null)
                {
                    RemoveConstraints(_iconSizeLayoutConstraints);
                    _iconSizeLayoutConstraints = null;
                }

                _iconSizeLayoutConstraints = new[]
                {
                    NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Height,
                        NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                        1, IconSize),
                    NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Width,
                        NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                        1, IconSize),
                };
                AddConstraints(_iconSizeLayoutConstraints);
            }
        }

        /// <summary>
        /// Write-only; the image is applied only while IconView exists.
        /// </summary>
        public virtual NSImage Icon
        {
            set
            {
                if (IconView != null)
                {
                    IconView.Image = value;
                }
            }
        }

        protected override NSView TableCellView => _iconAndViewContainer;

        public BaseTooltipView TooltipView
        {
            get => _iconAndViewContainer.TooltipView;
            set => _iconAndViewContainer.TooltipView = value;
        }

        public void HideTooltip()
        {
            _iconAndViewContainer?.HideTooltip();
        }

        protected override void InitializeViews()
        {
            _iconAndViewContainer = new CustomTooltipView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(IconWithViewTableCell)
            };
            // Hover tooltips show after 1000 ms and hide after 5000 ms, per the container's
            // properties.
            _iconAndViewContainer.AllowMouseOverTooltip = true;
            _iconAndViewContainer.TooltipShowTimeInMs = 1000;
            _iconAndViewContainer.TooltipHideTimeInMs = 5000;

            IconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
            };

            IconView.Identifier = "BackupDetailsView_Thumbnail";

            _iconAndViewContainer.AddSubview(SubView);
            _iconAndViewContainer.AddSubview(IconView);

            base.InitializeViews();
        }

        /// <summary>
        /// The base padding constraints come first; then the icon size pair and the icon-to-SubView
        /// layout are added.
        /// </summary>
        protected override void CreateConstraints()
        {
            base.CreateConstraints();

            _iconSizeLayoutConstraints = new[]
            {
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Height,
                NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                1, IconSize),
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Width,
                NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute,
                1, IconSize),
            };
            AddConstraints(_iconSizeLayoutConstraints);

            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _iconAndViewContainer, NSLayoutAttribute.Leading, 1f, 0),

                NSLayoutConstraint.Create(IconView, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    _iconAndViewContainer, NSLayoutAttribute.CenterY, 1f, 0),

                NSLayoutConstraint.Create(SubView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    IconView, NSLayoutAttribute.Trailing, 1f, IconViewPadding),

                NSLayoutConstraint.Create(SubView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.LessThanOrEqual, //Allows the textbox to be smaller then the available ammount
                    _iconAndViewContainer, NSLayoutAttribute.Trailing, 1f, 0),

                NSLayoutConstraint.Create(SubView, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal,
                    IconView, NSLayoutAttribute.CenterY, 1f, 0),
            });
        }

        /// <summary>
        /// A subclass that has already disposed and nulled its SubView, as IconWithLabelTableCell
        /// does, is skipped here by the null check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SubView?.Dispose();
                IconView?.Dispose();
                _iconAndViewContainer?.Dispose();
            }

            IconView = null;
            _iconAndViewContainer = null;

            base.Dispose(disposing);
        }
    }
}
