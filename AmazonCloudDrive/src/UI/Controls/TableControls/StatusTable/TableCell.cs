/*
 * Abstract NSView base for status-table cells. The constructor applies the optional padding and
 * then calls the virtual InitializeViews, CreateConstraints and WireEvents in that order, so
 * derived overrides run before the derived constructor body, though after derived field
 * initializers. The view returned by TableCellView is inset horizontally by the padding and takes
 * the cell's full height.
 */
using System.Runtime.InteropServices;
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public abstract class TableCell : NSView
    {
        protected abstract NSView TableCellView { get; }

        /// <summary>
        /// Defaults to 10 points; the constructor replaces it only when a padding value is passed.
        /// </summary>
        protected virtual NFloat HorizontalPadding { get; } = 10;

        protected TableCell(NFloat? horizontalPadding = null)
        {
            if (horizontalPadding.HasValue)
            {
                HorizontalPadding = horizontalPadding.Value;
            }

            TranslatesAutoresizingMaskIntoConstraints = false;
            Initialize();
        }

        private void Initialize()
        {
            InitializeViews();
            CreateConstraints();
            WireEvents();
        }

        protected virtual void InitializeViews()
        {
            // TableCellView must already be non-null here, so subclasses build it before calling
            // this base method.
            AddSubview(TableCellView);
        }

        protected virtual void CreateConstraints()
        {
            // With padding 10, the view starts 10 points from the leading edge, ends 10 points
            // before the trailing edge and matches the cell's height.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(TableCellView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, 
                    this, NSLayoutAttribute.Leading, 1, HorizontalPadding),
                NSLayoutConstraint.Create(TableCellView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, 
                    this, NSLayoutAttribute.Trailing, 1, -HorizontalPadding),
                NSLayoutConstraint.Create(TableCellView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 
                    this, NSLayoutAttribute.Height, 1, 0)
            });
        }

        protected virtual void WireEvents()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes whatever view the subclass still returns; subclasses that nulled it
                // first make this a no-op.
                TableCellView?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
