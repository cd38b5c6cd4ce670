/*
 * Wraps a side-menu capsule button in a view that takes its size from the button, and exposes the
 * button's clicks, title, icon, selection and collapsed state. Collapsing removes the button's
 * minimum-width constraint and expanding adds it back, so a collapsed item can shrink to the
 * button's own size.
 */
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Splat;
using System;
using System.Reactive;

namespace Amazon.CloudDrive.UI.NavMenuWindow
{
    public class NavMenuItemView : NSView
    {
        /// <summary>
        /// Created once in Initialize, then removed and re-added as Collapsed changes rather than
        /// rebuilt.
        /// </summary>
        private NSLayoutConstraint _expandedWidthConstraint;
        private CapsuleButton _button;

        /// <summary>
        /// Kept so the Icon getter can return the enum value, since the button holds only the
        /// resulting image.
        /// </summary>
        private ImageType _imageType;
        public NavMenuItemView()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            Initialize();
        }

        private void Initialize()
        {
            _button = new CapsuleButtonSideMenu();
            // The minimum width depends on the button's image position at creation: ImageOnly
            // gives 40 points and any other position gives 160.
            var expandedWidth = _button.ImagePosition == NSCellImagePosition.ImageOnly ? 40f : 160f;

            AddSubview(_button);
            // GreaterThanOrEqual makes this a lower bound, so a long title can still widen the
            // button past 160.
            _expandedWidthConstraint = NSLayoutConstraint.Create(view1:_button,
                attribute1:NSLayoutAttribute.Width,
                relation:NSLayoutRelation.GreaterThanOrEqual,
                view2:null,
                attribute2:NSLayoutAttribute.NoAttribute,
                multiplier:1,
                constant:expandedWidth);

            // The button is pinned to all four edges, so the item view takes its size from the
            // button. The width constraint is active from the start, so a new item begins in the
            // expanded layout.
            AddConstraints(new []
            {
                NSLayoutConstraint.Create(view1:_button,
                    attribute1:NSLayoutAttribute.Top,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Top,
                    multiplier:1,
                    constant:0),

                NSLayoutConstraint.Create(view1:_button,
                    attribute1:NSLayoutAttribute.Leading,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Leading,
                    multiplier:1,
                    constant:0),

                _expandedWidthConstraint,

                NSLayoutConstraint.Create(view1:_button,
                    attribute1:NSLayoutAttribute.Trailing,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Trailing,
                    multiplier:1,
                    constant:0),

                NSLayoutConstraint.Create(view1:_button,
                    attribute1:NSLayoutAttribute.Bottom,
                    relation:NSLayoutRelation.Equal,
                    view2:this,
                    attribute2:NSLayoutAttribute.Bottom,
                    multiplier:1,
                    constant:0)
            });
        }

        public IObservable<Unit> ButtonClick => _button.AsObservable();

        public bool Collapsed
        {
            get => _button.Collapsed;
            set
            {
                // After Dispose has cleared _button, setting Collapsed does nothing.
                if (_button == null)
                {
                    return;
                }

                _button.Collapsed = value;
                this.ToggleButtonConstraints();
            }
        }

        /// <summary>
        /// Reads the state Collapsed has just set on the button: collapsed removes the minimum
        /// width and expanded adds it back.
        /// </summary>
        private void ToggleButtonConstraints()
        {
            if (_button.Collapsed)
            {
                if (_expandedWidthConstraint != null)
                {
                    this.RemoveConstraint(_expandedWidthConstraint);
                }
            }
            else
            {
                this.AddConstraint(_expandedWidthConstraint);
            }
        }

        public bool Selected
        {
            set
            {
                if (_button == null)
                {
                    return;
                }

                _button.Selected = value;
                // Marks the view for redraw so the new selection shows.
                NeedsDisplay = true;
            }
            get => _button.Selected;
        }

        public string Title
        {
            get => _button.Title;
            set => _button.Title = value;
        }

        public ImageType Icon
        {
            get => _imageType;
            set
            {
                _imageType = value;
                // Looks up the image for the new value in Images.Assets on every set.
                _button.Image = Images.Assets[_imageType];
            }
        }

        /// <summary>
        /// Forwards identifiers to the inner button, so a lookup by identifier finds the button. A
        /// null value is ignored and the existing identifier stays.
        /// </summary>
        public override string Identifier
        {
            set
            {
                if (value != null)
                {
                    _button.SetIdentifier(value);
                }
            }
            get => _button.Identifier;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _button?.Dispose();
            }

            // Cleared whether or not disposing, so the guarded setters see null afterwards.
            _button = null;
            base.Dispose(disposing);
        }
    }
}
