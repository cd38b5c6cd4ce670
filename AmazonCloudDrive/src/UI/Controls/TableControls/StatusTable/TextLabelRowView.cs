/*
 * A table row view with one line of text centred in the row, starting with a localized default
 * message for an empty item list. The constructor builds everything: a container pinned to all
 * four edges of the row, and a borderless, non-editable label centred inside it, with the row's
 * divider turned off. StringValue writes straight through to the label and marks the row for
 * redraw.
 */
using AppKit;
using CoreGraphics;
using Foundation;

using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class TextLabelRowView : TableRowView
    {
        #region Constructors

        /// <summary>
        /// The views are built here rather than lazily, so StringValue can be used as soon as the
        /// row exists.
        /// </summary>
        public TextLabelRowView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;
            DrawsDivider = false;
            InitializeViews();
        }

        #endregion

        #region Data

        /// <summary>
        /// The container fills the row exactly, so centring the text on the container centres it on
        /// the row.
        /// </summary>
        private NSView _container;
        private NSTextField _textView;

        /// <summary>
        /// Unlike the table cells, there is no null check and no "--" placeholder: the value is
        /// shown exactly as given, and access after Dispose throws.
        /// </summary>
        public string StringValue
        {
            get => _textView.StringValue;
            set
            {
                _textView.StringValue = value;
                NeedsDisplay = true;
            }
        }

        #endregion

        #region Methods

        private void InitializeViews()
        {
            // Add container
            _container = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_container",
            };

            // Add Text
            _textView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                StringValue = Strings.clouddrive_desktop_displayitememptymessage_default,
                Identifier = "_textView",
                BackgroundColor = NSColor.Clear
            };
            // Long text is shortened with an ellipsis at the end rather than wrapped.
            _textView.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;

            // Add subviews
            _container.AddSubview(_textView);
            // Both views must already be in the hierarchy before constraints linking them to the
            // row are added, because AppKit needs the constrained views to share an ancestor.
            AddSubview(_container);

            // Add contraints
            AddConstraints(new NSLayoutConstraint[]
                {
                // Text
                NSLayoutConstraint.Create(_textView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _container, NSLayoutAttribute.CenterX, 1f, 0f),
                NSLayoutConstraint.Create(_textView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _container, NSLayoutAttribute.CenterY, 1f, 0f),

                // Container
                NSLayoutConstraint.Create(_container, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1f, 0f),
                NSLayoutConstraint.Create(_container, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1f, 0f),
                NSLayoutConstraint.Create(_container, NSLayoutAttribute.Left, NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, 1f, 0f),
                NSLayoutConstraint.Create(_container, NSLayoutAttribute.Right, NSLayoutRelation.Equal, this, NSLayoutAttribute.Right, 1f, 0f),
                });
        }

        /// <summary>
        /// Both subviews are disposed, and the fields are cleared on either path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _textView?.Dispose();
                _container?.Dispose();
            }
            _textView = null;
            _container = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
