/*
 * Icon-and-label cell: supplies a single non-editable text field as the SubView that
 * IconWithViewTableCell places to the right of the icon, and exposes that field's text, colour and
 * font. The setters do nothing once Dispose has nulled the field.
 */
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class IconWithLabelTableCell : IconWithViewTableCell
    {
        /// <summary>
        /// Shown whenever StringValue is set to null or an empty string.
        /// </summary>
        private const string _defaultStringValue = "--";

        private NSTextField _labelView;

        public IconWithLabelTableCell(NFloat? horizontalPadding = null) : base(horizontalPadding)
        {
        }

        public string StringValue
        {
            get => _labelView.StringValue;
            set
            {
                if (_labelView != null)
                {
                    _labelView.StringValue = string.IsNullOrEmpty(value) ? _defaultStringValue : value;
                }
            }
        }

        public NSColor TextColor
        {
            get => _labelView.TextColor;
            set
            {
                if (_labelView != null)
                {
                    _labelView.TextColor = value;
                }
            }
        }

        public NSFont Font
        {
            get => _labelView.Font;
            set
            {
                if (_labelView != null)
                {
                    _labelView.Font = value;
                }
            }
        }

        /// <summary>
        /// The label must exist before base.InitializeViews, because the base adds SubView to its
        /// container.
        /// </summary>
        protected override void InitializeViews()
        {
            _labelView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Identifier = "TableView_ItemName_Text"
            };

            _labelView.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

            base.InitializeViews();
        }

        protected override NSView SubView => _labelView;

        /// <summary>
        /// The label is disposed and nulled before base.Dispose, so the base's SubView?.Dispose
        /// then sees null and skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _labelView?.Dispose();
            }
            _labelView = null;

            base.Dispose(disposing);
        }
    }
}
