/*
 * A table cell that shows one non-editable label, which truncates at the tail, inside a container
 * view that it hands to the base class as its content. InitializeViews creates the container and
 * the label and nests them before the base implementation runs, and CreateConstraints adds the
 * label's own constraints to those of the base class. StringValue shows "--" for null or empty
 * text. The setters do nothing while the label does not exist, that is before InitializeViews and
 * after Dispose.
 */
using System;

using AppKit;
using Foundation;

using Newtonsoft.Json;

using Amazon.CloudDrive.Helpers;

using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;

using static Amazon.CloudDrive.Helpers.UIExtensions;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class TextLabelCell : TableCell
    {
        /// <summary>
        /// Placeholder text: setting StringValue to null or "" makes the label, and the getter,
        /// read "--".
        /// </summary>
        private const string _defaultStringValue = "--";

        #region Data

        /// <summary>
        /// The base class positions this container; the label only stretches horizontally within
        /// it.
        /// </summary>
        protected override NSView TableCellView => _labelContainer;

        private NSView _labelContainer;
        private NSTextField _labelView;

        /// <summary>
        /// Returns null when the label has not been created or has been disposed; in that state the
        /// setter ignores the value.
        /// </summary>
        public string StringValue
        {
            get => _labelView?.StringValue;
            set
            {
                if (_labelView != null)
                {
                    _labelView.StringValue = string.IsNullOrEmpty(value) ? _defaultStringValue : value;
                }
            }
        }

        /// <summary>
        /// Only the setter tolerates a missing label; reading this before InitializeViews or after
        /// Dispose dereferences a null field.
        /// </summary>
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

        /// <summary>
        /// Like TextColor, reading needs the label to exist, while writing is skipped silently when
        /// it is absent.
        /// </summary>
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
        #endregion

        #region Constructors

        public TextLabelCell(nfloat? horizontalPadding = null) : base(horizontalPadding)
        {
        }
        #endregion

        #region Methods

        protected override void CreateConstraints()
        {
            base.CreateConstraints();

            // The label is vertically centred and spans the container's width; the container's own
            // placement is left to the constraints the base class creates.
            AddConstraints(new NSLayoutConstraint[]
                {
                    NSLayoutConstraint.Create(_labelView, NSLayoutAttribute.Leading,  NSLayoutRelation.Equal, _labelContainer, NSLayoutAttribute.Leading, 1f, 0f),
                    NSLayoutConstraint.Create(_labelView, NSLayoutAttribute.Trailing,  NSLayoutRelation.Equal, _labelContainer, NSLayoutAttribute.Trailing, 1f, 0f),
                    NSLayoutConstraint.Create(_labelView, NSLayoutAttribute.CenterY,  NSLayoutRelation.Equal, _labelContainer, NSLayoutAttribute.CenterY, 1f, 0f)
                });
        }

        /// <summary>
        /// Both fields are assigned and the label is already inside the container by the time
        /// base.InitializeViews runs.
        /// </summary>
        protected override void InitializeViews()
        {
            _labelContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_labelContainer"
            };

            _labelView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false,
                Alignment = NSTextAlignment.Left,
                Identifier = "BackupView_UploadItemStatus_Text"
            };

            // Text longer than the cell is cut off with an ellipsis at the end instead of
            // wrapping.
            _labelView.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;

            _labelContainer.AddSubview(_labelView);

            base.InitializeViews();
        }

        /// <summary>
        /// The label field is cleared even on the finalizer path, which turns the property setters
        /// into no-ops afterwards; the container field is left as it is.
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

        #endregion
    }
}
