/*
 * Search box made of a text field with a square button on its right edge, where the button toggles
 * between starting a search and clearing it. Each press of the button, or of Return through its
 * key equivalent, reads the field's text, updates the mode and publishes a string on Clicked.
 * InvalidateView then writes that string back and swaps the icon. Changing the text while in Clear
 * mode puts the bar back into Search mode. All subscriptions live in one CompositeDisposable that
 * Dispose releases.
 */
using AppKit;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;

using CoreGraphics;

using ReactiveUI;

using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;

namespace Amazon.CloudDrive.UI.Controls.Buttons;

public class TextSearchBar : NSView
{
    /// <summary>
    /// Shared by every instance; InvalidateView switches the button between these two images
    /// according to the mode.
    /// </summary>
    private static readonly NSImage SearchImage = NSImage.ImageNamed("search-icon-brown14");
    private static readonly NSImage ClearImage = NSImage.ImageNamed("clear-icon-brown12");
    private readonly SubjectLite<string> _clicked;
    private CompositeDisposable _scope;
    /// <summary>
    /// In Search mode the search icon shows and the next press submits; in Clear mode a search has
    /// been submitted and the next press empties the field.
    /// </summary>
    private Mode _currentMode;
    private NSTextField _textView;
    private DriveButton _actionButton;
    public TextSearchBar()
    {
        _currentMode = Mode.Search;

        _clicked      = new SubjectLite<string>();

        CreateAndAddViews();
        WireEvents();
    }

    private void CreateAndAddViews()
    {
        // The bar and both subviews are sized by constraints, the subviews by those added below.
        TranslatesAutoresizingMaskIntoConstraints = false;

        _textView = new NSTextField
                    {
                        Font                               = NSFont.SystemFontOfSize(13f),
                        Editable                           = true,
                        Selectable                         = true,
                        BackgroundColor                    = NSColor.Clear,
                        StringValue                        = string.Empty,
                        TranslatesAutoresizingMaskIntoConstraints = false,
                        Identifier                         = "SearchBar_TextField",
                        LineBreakMode                      = NSLineBreakMode.TruncatingMiddle,
                        TextColor                          = UIExtensions.PrimaryTextColor,
                        FocusRingType                      = NSFocusRingType.None,
                        Alignment                          = NSTextAlignment.Justified
                    };
        _textView.WantsLayer = true;
        _textView.Layer.BorderColor = UIExtensions.DividerColor.CGColor;
        _textView.Layer.BorderWidth = 1f;
        _actionButton = DriveButton.ImageButton
                        (
                         SearchImage,
                         new CGSize(16f, 16f)
                        );
        _actionButton.CornerRadius = new LayoutParams
                                     {
                                         L = 0f,
                                         R = 8f,
                                         T = 0f,
                                         B = 8f
                                     };
        _actionButton.WantsLayer = true;
        _actionButton.Layer.BorderColor = UIExtensions.DividerColor.CGColor;
        _actionButton.Layer.BorderWidth = 1f;
        _actionButton.VerticalPadding   = 5f;
        _actionButton.HorizontalPadding = 5f;
        // Return activates the button, so pressing Return in the field behaves like clicking it.
        _actionButton.KeyEquivalent     = "\r";
        _actionButton.Identifier        = "SearchConfirm_Button";
        AddSubview(_textView);
        AddSubview(_actionButton);

        // The text field spans the full height from the leading edge, and the 28-point button sits
        // to its right, flush with the trailing edge, so the field takes the remaining width.
        AddConstraints
        (
         new[]
         {
             _textView.SameHeightAs(this),
             _textView.SameLeadingAs(this),
             _actionButton.CenteredVertically(_textView),
             _actionButton.WithWidth(28f),
             _actionButton.SameHeightAs(_textView),
             _actionButton.ToTheRightOf(_textView),
             _actionButton.SameTrailingAs(this)
         }
        );
    }

    private void WireEvents()
    {
        _scope = new CompositeDisposable();

        // Handled on the main thread because the handler reads and writes the text field and the
        // button.
        _actionButton.AsObservable()
                     .ObserveOn(RxApp.MainThreadScheduler)
                     .Subscribe
                     (
                         _ =>
                         {
                             var searchText = _textView.StringValue;

                             // Example: in Search with "cats", the mode becomes Clear and "cats"
                             // is published; pressing again in Clear publishes an empty string and
                             // returns to Search; in Search with an empty field, the mode stays
                             // Search and the empty string is still published.
                             switch (_currentMode)
                             {
                                 case Mode.Search when !string.IsNullOrEmpty(searchText):
                                     _currentMode = Mode.Clear;
                                     break;

                                 case Mode.Clear:
                                     searchText = string.Empty;
                                     _currentMode = Mode.Search;
                                     break;

                                 default:
                                     break;
                             }

                             // Published before the view is redrawn, so subscribers get the same
                             // text the field is about to show.
                             _clicked.OnNext(searchText);
                             InvalidateView(searchText);
                         }
                     )
                     .WithScope(_scope);

        // Editing after a search leaves Clear mode, so the icon goes back to the search image; in
        // Search mode, text changes are ignored.
        this.ObservableForPropertyValue(x => x._textView.StringValue)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe
            (
                currentValue =>
                {
                    if (_currentMode == Mode.Clear)
                    {
                        _currentMode = Mode.Search;
                        // Writes the value back and swaps to the search icon; the mode is already
                        // Search, so if that write is observed again, nothing more happens.
                        InvalidateView(currentValue);
                    }
                }
            )
            .WithScope(_scope);
    }

    /// <summary>
    /// Keeps the field text and the icon in step with _currentMode, so callers must set the mode
    /// first.
    /// </summary>
    private void InvalidateView(string searchText)
    {
        _textView.StringValue = searchText;
        _actionButton.Image = _currentMode == Mode.Search ? SearchImage : ClearImage;
        NeedsDisplay = true;
    }

    public string PlaceholderText
    {
        set
        {
            // Null or empty values are ignored, so this setter cannot clear an existing
            // placeholder.
            if (!string.IsNullOrEmpty(value))
            {
                _textView.PlaceholderString = value;
                NeedsDisplay                = true;
            }
        }
    }

    public bool Enabled
    {
        set
        {
            // The null checks let this run after Dispose has cleared the subviews.
            if (_textView != null)
                _textView.Enabled = value;

            if (_actionButton != null)
                _actionButton.Enabled = value;

            NeedsDisplay = true;
        }
    }

    /// <summary>
    /// Emits the text of each press: the entered text when searching, or an empty string when
    /// clearing or when the field was empty.
    /// </summary>
    public IObservable<string> Clicked
    {
        get
        {
            return _clicked;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Subscriptions are released first, so no handler runs against subviews that are being
            // disposed.
            _scope?.Dispose();
            _actionButton?.Dispose();
            _textView?.Dispose();
        }

        // Cleared whether or not disposing, so later calls to Enabled find null and skip the
        // subviews.
        _scope  = null;
        _actionButton = null;
        _textView    = null;

        base.Dispose(disposing);
    }

    private enum Mode
    {
        Search,

        Clear
    }
}
