/*
 * Builds a clickable menu row as a horizontal stack of a check-mark label, an optional image and a
 * middle-truncating title. The constructor fills in size, font, mark and colour defaults, then
 * Initialize reads them to create the subviews, a fixed height constraint and the click
 * subscription. Later property setters write straight into the subviews Initialize created, so
 * they only work between construction and disposal. Mouse events are swallowed while Enabled is
 * false, and a click runs the constructor handler and then Activated subscribers.
 */
namespace Amazon.CloudDrive.UI.Controls
{
    using System;

    using AppKit;

    using CoreGraphics;

    using Helpers;
    using Amazon.CloudDrive.Helpers;

    /// <summary>
    /// Horizontal row of optional check mark, optional image and truncating title, acting as a menu
    /// item.
    /// </summary>
    public class CustomPopupMenuItem : StackView
    {
        /// <summary>
        /// Read once when the type is first used and shared by every instance's title and mark.
        /// </summary>
        private static readonly NSColor ColorPrimary = UIExtensions.GetNSColor(Theme.Colors.Primary);

        private NSTextField _checkedMarkText;
        private NSTextField _titleTextField;
        private NSImageView _imageView;
        private NSLayoutConstraint _constraintHeight;

        /// <summary>
        /// Handler passed to the constructor; it may be null, in which case only Activated
        /// subscribers hear clicks.
        /// </summary>
        private EventHandler<NSEvent> _eventHandler;

        private bool _selected;
        private bool _showSelectedMark;
        private bool _enabled;

        private string _title;
        private nfloat _height;
        private nfloat _maxTitleWidth;
        private nfloat _cornerRadius;
        private nfloat _fontSize;

        /// <summary>
        /// Setting the identifier also makes the view an accessibility element under the same
        /// identifier.
        /// </summary>
        public new string Identifier
        {
            // The property hides rather than overrides, so code holding this item as a base view
            // type sets only base.Identifier and skips the accessibility updates.
            get => base.Identifier;
            set
            {
                base.Identifier = value;
                AccessibilityIdentifier = value;
                AccessibilityElement = true;
            }
        }

        /// <summary>
        /// Reads Height, CornerRadius, colours and font size as they are at call time, so these
        /// must be set before this runs.
        /// </summary>
        private void Initialize(string title, NSImage image = null, EventHandler<NSEvent> eventHandler = null)
        {
            // Comes first because the Layer writes below need a backing layer to exist.
            WantsLayer = true;
            TranslatesAutoresizingMaskIntoConstraints = false;

            Orientation = NSUserInterfaceLayoutOrientation.Horizontal;
            Alignment = NSLayoutAttribute.CenterY;
            Opacity = 1;
            MouseEnteredOpacity = .8f;
            DisabledOpacity = .4f;

            Layer.Opacity = Opacity;
            Layer.CornerRadius = CornerRadius;
            HoverBackgroundColor = MouseOverColor;
            DefaultBackgroundColor = BackgroundColor;
            // Goes through the setter so the fixed height constraint is created.
            Height = _height;

            this.AccessibilityElement = true;
            this.AccessibilityRole = NSAccessibilityRoles.MenuItemRole;
            _eventHandler = eventHandler;
            // Subscribed once per item, since Initialize only runs from the constructor.
            Click += OnActivated;
            _title = title;

            // PreferredMaxLayoutWidth takes MaxTitleWidth, which is still zero here, so
            // MaxTitleWidth has to be set after construction to limit the title.
            _titleTextField = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                StringValue = _title,
                Font = UIExtensions.GetEmberFontOrDefault(_fontSize),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                TextColor = ColorPrimary,
                Alignment = NSTextAlignment.Left,
                PreferredMaxLayoutWidth = MaxTitleWidth
            };
            
            if (image != null)
            {
                _imageView = new NSImageView { TranslatesAutoresizingMaskIntoConstraints = false, WantsLayer = true, Image = image };
            }

            // Starts from _selected and _showSelectedMark, both false on a new item, so the mark
            // begins as UnselectedMark and hidden.
            _checkedMarkText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                StringValue = _selected ? SelectedMark : UnselectedMark,
                Font = UIExtensions.GetEmberFontOrDefault(_fontSize),
                TextColor = ColorPrimary,
                Hidden = !_showSelectedMark,
                BackgroundColor = NSColor.Clear,
                Bordered = false
            };

            // Fixed width keeps titles aligned whether or not the mark is visible.
            _checkedMarkText.WidthAnchor.ConstraintEqualTo(12f).Active = true;            

            // In a horizontal stack the Top gravity is the leading edge, so the order of these
            // calls gives left to right: mark, image, title.
            AddView(_checkedMarkText, NSStackViewGravity.Top);

            if (_imageView != null)
            {
                AddView(_imageView, NSStackViewGravity.Top);
            }

            AddView(_titleTextField, NSStackViewGravity.Top);

            // Reassigns through the new setter so an identifier set earlier also reaches
            // accessibility.
            if (!string.IsNullOrEmpty(Identifier))
            {
                Identifier = Identifier;
            }
        }

        /// <summary>
        /// Passes a null image, so no image view is created and the row holds only the mark and the
        /// title.
        /// </summary>
        public CustomPopupMenuItem(string title, EventHandler<NSEvent> eventHandler) : this(null, title, eventHandler)
        {
        }

        public CustomPopupMenuItem(NSImage image, string title, EventHandler<NSEvent> eventHandler)
        {
            // These defaults are set before Initialize because it reads them, giving a 32-point
            // row with 13-point text.
            _height = 32;
            _fontSize = 13;
            _enabled = true;
            SelectedMark = "\u2713";
            UnselectedMark = string.Empty;
            BackgroundColor = UIExtensions.BackgroundColor;
            MouseOverColor = UIExtensions.ButtonBackgroundHoverColor;
            Initialize(title, image, eventHandler);
        }

        public event EventHandler<NSEvent> Activated;

        public string SelectedMark { get; set; }
        public string UnselectedMark { get; set; }

        public float DisabledOpacity { get; set; }
        public float MouseEnteredOpacity { get; set; }
        public float Opacity { get; set; }

        public NSColor MouseOverColor { get; set; }
        public NSColor BackgroundColor { get; set; }

        /// <summary>
        /// Auto-implemented override, so the value is kept in this class's own field;
        /// IntrinsicContentSize adds it after each visible subview.
        /// </summary>
        public override nfloat Spacing { get; set; }

        public NSImageView Image => _imageView;

        /// <summary>
        /// The setter writes to the title field, so it must not be called before Initialize has
        /// created it.
        /// </summary>
        public nfloat MaxTitleWidth
        {
            get => _maxTitleWidth;
            set
            {
                _maxTitleWidth = value;
                _titleTextField.PreferredMaxLayoutWidth = _maxTitleWidth;
            }
        }

        /// <summary>
        /// The old constraint is removed before adding the new one so two height constraints never
        /// conflict.
        /// </summary>
        public nfloat Height
        {
            get => _height;
            set
            {
                _height = value;

                if (_constraintHeight != null)
                {
                    RemoveConstraint(_constraintHeight);
                }

                _constraintHeight = HeightAnchor.ConstraintEqualTo(_height);
                _constraintHeight.Active = true;
            }
        }
          
        /// <summary>
        /// Width sums visible subviews plus Spacing after each; height is the tallest of Height and
        /// the visible subviews.
        /// </summary>
        public override CGSize IntrinsicContentSize
        {
            get
            {
                // Example: Height 32, Spacing 4, hidden mark, no image and a visible 70x17 title
                // give 70 + 4 = 74 wide and max(32, 17) = 32 high.
                var size = new CGSize(0, Height);

                foreach (var subview in Subviews)
                {
                    if (subview.Hidden)
                    {
                        continue;
                    }

                    size.Width += subview.IntrinsicContentSize.Width + Spacing;
                    size.Height = (nfloat)Math.Max((double)size.Height, (double)subview.IntrinsicContentSize.Height);
                }

                return size;
            }
        }

        /// <summary>
        /// Only changes opacity; the mouse overrides below drop events while disabled.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                // Equal values return early, so opacity is only written when the state flips.
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                // Opacity and DisabledOpacity are read at this moment; changing them later has no
                // effect until Enabled changes again.
                Layer.Opacity = _enabled ? Opacity : DisabledOpacity;
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                {
                    return;
                }

                _title = value;
                _titleTextField.StringValue = _title;
            }
        }

        public nfloat FontSize
        {
            get => _fontSize;
            set
            {
                // Only the title font changes; the mark keeps the font size it was created with in
                // Initialize.
                _fontSize = value;
                _titleTextField.Font = UIExtensions.GetEmberFontOrDefault(_fontSize);
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                {
                    return;
                }

                // The mark text is chosen only here and in Initialize, so new SelectedMark or
                // UnselectedMark strings show only after Selected next changes.
                _selected = value;
                _checkedMarkText.StringValue = _selected ? SelectedMark : UnselectedMark;
            }
        }

        public bool ShowSelectedMark
        {
            get => _showSelectedMark;
            set
            {
                if (_showSelectedMark == value)
                {
                    return;
                }

                _showSelectedMark = value;
                // IntrinsicContentSize skips hidden subviews, so toggling this also changes the
                // width it reports.
                _checkedMarkText.Hidden = !_showSelectedMark;
            }
        }

        /// <summary>
        /// The value is kept even without a layer, and Initialize applies it once the layer exists.
        /// </summary>
        public nfloat CornerRadius
        {
            get => _cornerRadius;
            set
            {
                _cornerRadius = value;

                if (Layer is null)
                {
                    return;
                }

                Layer.CornerRadius = _cornerRadius;
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            // Null events are rejected before the Enabled check, so even a disabled item throws on
            // null.
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            // While disabled the event returns here and never reaches the base StackView handling;
            // the other mouse overrides follow the same pattern.
            if (!Enabled)
            {
                return;
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            if (!Enabled)
            {
                return;
            }

            base.MouseExited(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            if (!Enabled)
            {
                return;
            }

            base.MouseUp(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent is null) throw new ArgumentNullException(nameof(theEvent));

            if (!Enabled)
            {
                return;
            }

            base.MouseDown(theEvent);
        }

        /// <summary>
        /// Resets the background and notifies the constructor handler first, then Activated
        /// subscribers.
        /// </summary>
        private void OnActivated(object sender, NSEvent e)
        {
            // The item's default BackgroundColor is put back before any handler runs, replacing
            // any hover background.
            this.SetBackgroundColor(BackgroundColor);
            _eventHandler?.Invoke(this, e);
            Activated?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            // Subviews are disposed only on an explicit dispose; the fields are cleared in both
            // cases.
            if (disposing)
            {
                _titleTextField?.Dispose();
                _checkedMarkText?.Dispose();
                _imageView?.Dispose();
            }

            // After this the Title, FontSize, Selected, ShowSelectedMark and MaxTitleWidth setters
            // would dereference null, so they must not be used on a disposed item.
            _titleTextField = null;
            _checkedMarkText = null;
            _imageView = null;
            base.Dispose(disposing);
        }
    }
}
