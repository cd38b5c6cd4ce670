/*
 * A table cell with a vertical stack of left-aligned labels that shows either one line of text or
 * two. InitializeViews creates both labels but puts only the first into the stack. SetLabels then
 * adds the second label to the stack or takes it out, depending on whether its text is empty, so
 * the cell's height follows the content. The stack is handed to the base class as the cell's
 * content and is also tied to the cell's top edge. Null or empty text set through the line
 * properties displays as "--".
 */
using System;
using System.Linq;

using AppKit;
using CoreGraphics;
using Foundation;

using Amazon.CloudDrive.Helpers;

using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;

using static Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class TextTwoLinesLabelCell : TableCell
    {
        /// <summary>
        /// Placeholder shown in place of null or empty text on either line.
        /// </summary>
        private const string _defaultStringValue = "--";

        #region Data

        protected override NSView TableCellView => _labelContainer;

        /// <summary>
        /// Vertical stack with a spacing of -2, which pulls the second line slightly up into the
        /// first.
        /// </summary>
        private NSStackView _labelContainer;
        private NSTextField _labelViewLine1;
        /// <summary>
        /// The second label is created once and kept even when it is out of the stack, so SetLabels
        /// can put it back without rebuilding it.
        /// </summary>
        private NSTextField _labelViewLine2;

        public string StringValueLine1
        {
            get => _labelViewLine1?.StringValue;
            set
            {
                if (_labelViewLine1 != null)
                {
                    _labelViewLine1.StringValue = string.IsNullOrEmpty(value) ? _defaultStringValue : value;
                }
            }
        }

        /// <summary>
        /// Setting "" stores "--", so this getter never returns an empty string once a value has
        /// been set.
        /// </summary>
        public string StringValueLine2
        {
            get => _labelViewLine2?.StringValue;
            set
            {
                if (_labelViewLine2 != null)
                {
                    _labelViewLine2.StringValue = string.IsNullOrEmpty(value) ? _defaultStringValue : value;
                }
            }
        }

        /// <summary>
        /// The getters of both colour properties need their label to exist; only the setters check
        /// for null.
        /// </summary>
        public NSColor TextColorLine1
        {
            get => _labelViewLine1.TextColor;
            set
            {
                if (_labelViewLine1 != null)
                {
                    _labelViewLine1.TextColor = value;
                }
            }
        }

        public NSColor TextColorLine2
        {
            get => _labelViewLine2.TextColor;
            set
            {
                if (_labelViewLine2 != null)
                {
                    _labelViewLine2.TextColor = value;
                }
            }
        }
        #endregion

        #region Constructors

        public TextTwoLinesLabelCell(nfloat? horizontalPadding = null) : base(horizontalPadding)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Both arguments must be non-null; an empty second line hides it. For example,
        /// ("Uploading", "") gives one row, ("Uploading", "3 of 5") gives two, and ("", "") shows
        /// "--" on a single line.
        /// </summary>
        public void SetLabels(string labelLine1, string labelLine2 = "")
        {
            if (labelLine1 == null)
            {
                throw new ArgumentNullException(nameof(labelLine1), "[NullGuard] labelLine1 is null.");
            }
            if (labelLine2 == null)
            {
                throw new ArgumentNullException(nameof(labelLine2), "[NullGuard] labelLine2 is null.");
            }
            StringValueLine1 = labelLine1;
            // Null was rejected above, so only "" reaches this branch.
            if (string.IsNullOrEmpty(labelLine2))
            {
                // Through the property this stores "--", but it stays hidden because the label
                // leaves the stack next.
                StringValueLine2 = "";
                // The membership checks make repeated calls idempotent: the label is never removed
                // when it is absent and never added twice.
                if (_labelContainer.Views.Contains(_labelViewLine2))
                {
                    _labelContainer.RemoveView(_labelViewLine2);
                }
            }
            else
            {
                StringValueLine2 = labelLine2;
                if (!_labelContainer.Views.Contains(_labelViewLine2))
                {
                    _labelContainer.AddView(_labelViewLine2, NSStackViewGravity.Leading);
                }
            }
        }

        protected override void CreateConstraints()
        {
            base.CreateConstraints();

            // The stack is tied to the cell's top with zero offset, on top of whatever the base
            // class adds, so its first line sits at the top.
            AddConstraints(new NSLayoutConstraint[]
                {
                    _labelContainer.SameTopAs(this).Plus(0)
                });
        }

        protected override void InitializeViews()
        {
            _labelContainer = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_labelContainer",
                Alignment = NSLayoutAttribute.Leading,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = -2f
            };

            // Both lines use the same 12-point regular font and truncate at the tail.
            _labelViewLine1 = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Identifier = "BackupView_UploadItemStatus_Text_Line1",
                Font = GetEmberFontOrDefault(12, FontWeight.Regular)
            };

            _labelViewLine1.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;

            _labelViewLine2 = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Identifier = "BackupView_UploadItemStatus_Text_Line2",
                Font = GetEmberFontOrDefault(12, FontWeight.Regular)
            };

            _labelViewLine2.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;

            // Only the first line starts in the stack; the second is added on demand by SetLabels.
            _labelContainer.AddView(_labelViewLine1, NSStackViewGravity.Leading);

            base.InitializeViews();
        }

        /// <summary>
        /// Both labels are disposed whether or not they are in the stack at the time; the stack
        /// itself is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _labelViewLine1?.Dispose();
                _labelViewLine2?.Dispose();
            }

            _labelViewLine1 = null;
            _labelViewLine2 = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
