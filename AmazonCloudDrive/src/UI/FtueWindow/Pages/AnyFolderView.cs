/*
 * Draws one row of the folder-selection list: a remove button on the left, a 48-point folder icon,
 * then a title above a clickable, shortened path. The constructor builds the subviews first and
 * then fills them from the view model, picking the icon and accessibility identifiers by
 * FolderType. A click on the path publishes a ShowFolderIntent through the event service resolved
 * from Splat's locator. Remove-button clicks are exposed as an observable for the parent to
 * handle.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Utilities;
using CoreGraphics;
using Splat;
using static Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Controls;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
    public class AnyFolderView : NSView
    {

        /// <summary>
        /// Actually holds an NSStackView, created in AddSubviews.
        /// </summary>
        private NSView _textContainer;
        private LinkTextField _pathText;
        private NSTextField _titleText;
        private NSButton _removeButton;
        private NSView _imageContainer;
        private NSImageView _folderImage;

        private DefaultFolderViewModel _defaultFolderViewModel;

        /// <summary>
        /// Each subscription attaches its own handler to Activated and detaches it when disposed.
        /// Every click comes out as a null NSEvent, because the event arguments carry no event.
        /// </summary>
        public IObservable<NSEvent> OnRemoveFolderButtonClicked =>
            Observable.FromEvent<EventHandler, EventArgs>(h => (s, e) => h(e), h => _removeButton.Activated += h, h => _removeButton.Activated -= h)
                .Select(_ => (NSEvent)null);

        public AnyFolderView(DefaultFolderViewModel defaultFolderViewModel)
        {
            if (defaultFolderViewModel == null)
            {
                throw new ArgumentNullException(nameof(defaultFolderViewModel), "[NullGuard] defaultFolderViewModel is null.");
            }

            // Must run before the Title, Path and FolderImage setters below, which write into the
            // subviews it creates.
            Initialize();

            _defaultFolderViewModel = defaultFolderViewModel;
            Title = _defaultFolderViewModel.Name;
            Path = _defaultFolderViewModel.Path;
            // Videos rows get the movies icon and Pictures rows the pictures icon. Every other
            // type gets the regular folder icon, and each case has its own identifiers.
            if (defaultFolderViewModel.FolderType == FolderType.Videos)
            {
                FolderImage = Images.Assets[ImageType.FtueMoviesFolder];
                _titleText.Identifier = "FTUE_FolderSelection_Movies_Text";
                _removeButton.Identifier = "FTUE_RemoveFolder_Movies_Button";
            }
            else if (defaultFolderViewModel.FolderType == FolderType.Pictures)
            {
                FolderImage = Images.Assets[ImageType.FtuePicturesFolder];
                _titleText.Identifier = "FTUE_FolderSelection_Pictures_Text";
                _removeButton.Identifier = "FTUE_RemoveFolder_Pictures_Button";
            }
            else
            {
                FolderImage = Images.Assets[ImageType.FtueRegularFolder];
                _titleText.Identifier = "FTUE_FolderSelection_Folder_Text";
                _removeButton.Identifier = "FTUE_RemoveFolder_Button";
            }
        }

        private void Initialize()
        {
            // Opts the row into Auto Layout, so its size and position come only from constraints.
            TranslatesAutoresizingMaskIntoConstraints = false;
            Identifier = "AnyFolderView";
            AddSubviews();
        }

        private void AddSubviews()
        {
            _removeButton = new NSButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = Images.Assets[ImageType.FtueRemoveIconDefault],
                AlternateImage = Images.Assets[ImageType.FtueRemoveIconHover],
                BezelStyle = NSBezelStyle.RegularSquare,
                Bordered = false,
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                AccessibilityEnabled = true
            };
            AddSubview(_removeButton);

            _imageContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_imageContainer"
            };
            _folderImage = new NSImageView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_folderImage",
                ImageAlignment = NSImageAlignment.Center,
                ImageFrameStyle = NSImageFrameStyle.None
            };

            
            _imageContainer.AddSubview(_folderImage);

            AddSubview(_imageContainer);

            _textContainer = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Alignment = NSLayoutAttribute.Leading,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_textContainer"
            };

            _titleText = new NSTextField
            {
                Font = UIExtensions.GetEmberFontOrDefault(16, UIExtensions.FontWeight.Regular),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_titleText",
                TextColor = UIExtensions.PrimaryTextColor,
                LineBreakMode = NSLineBreakMode.TruncatingTail
            };

            _pathText = new LinkTextField()
            {
                Font = UIExtensions.GetEmberFontOrDefault(14, UIExtensions.FontWeight.Regular),
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_pathText",
                TextColor = UIExtensions.SecondaryTextColor
            };


            // Added with AddSubview rather than as arranged views, so the stack does not place
            // these fields; the explicit constraints below do.
            _textContainer.AddSubview(_titleText);
            _textContainer.AddSubview(_pathText);


            AddSubview(_textContainer);

            // Horizontal trace: the button spans x 8 to 32, the icon column starts 12 later at 44
            // and ends at 92, and the text column starts at 98 and is 256 wide. Both text fields
            // sit 8 in from the column edge and are 240 wide. The title sits 16 below the column's
            // top and the path 16 above its bottom.
            AddConstraints(
                _removeButton.WithHeight(24),
                _removeButton.WithWidth(24),
                _removeButton.SameLeftAs(this).Plus(8),
                _removeButton.CenteredVertically(this),

                _imageContainer.SameHeightAs(this),
                _imageContainer.WithWidth(48),
                _imageContainer.ToTheRightOf(_removeButton).Plus(12),

                _folderImage.WithHeight(48),
                _folderImage.WithWidth(48),
                _folderImage.CenteredVertically(this),
                _folderImage.CenteredHorizontally(_imageContainer),

                _textContainer.SameHeightAs(this),
                _textContainer.WithWidth(256),

                _pathText.WithWidth(240),
                _titleText.WithWidth(240),

                _titleText.SameLeftAs(_textContainer).Plus(8),
                _titleText.SameTopAs(_textContainer).Plus(16),

                _pathText.SameLeftAs(_textContainer).Plus(8),
                _pathText.Below(_titleText),
                _pathText.SameBottomAs(_textContainer).Plus(-16),

                _textContainer.ToTheRightOf(_imageContainer).Plus(6)
            );
        }
        /// <summary>
        /// Write-only; the field's value can only be read through the text field itself.
        /// </summary>
        public string Title
        {
            set
            {
                _titleText.StringValue = value;
                NeedsDisplay = true;
            }
        }

        public string Path
        {
            set
            {
                // Longer paths are cut to this many characters plus "...": a 40-character path
                // shows its first 28 characters and then the ellipsis, 31 in all.
                int PathTextLength = 28;

                var eventService = Locator.Current.GetService<IEventService>();
                // With no event service registered, the setter returns before writing any text, so
                // the path field stays empty.
                if (eventService == null)
                {
                    return;
                }

                _pathText.AwakeFromNib();
                // The tooltip keeps the full path even when the visible text is shortened.
                _pathText.ToolTip = value;
                _pathText.LinkText = value;
                // The lambda captures the full value, not the shortened text, so a click opens the
                // real folder and tags it with the SelectiveSyncLocal metric.
                _pathText.TextFieldClickedAction = text => eventService.Publish(new ShowFolderIntent(value, BusinessMetrics.SelectiveSyncLocal));
                // Shortening happens after the tooltip and click action are set, so it changes
                // only what is displayed.
                if (_pathText.LinkText.Length > PathTextLength)
                {
                    _pathText.LinkText = _pathText.LinkText.Substring(0, PathTextLength) + "...";
                }
            }
        }

        public NSImage FolderImage
        {
            set
            {
                // Scaled to 48 by 48 to match the image view's fixed size constraints.
                _folderImage.Image = value.Resize(new CGSize(48, 48));
                NeedsDisplay = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes each subview; the fields are then set to null whether or not disposing
                // is true.
                _textContainer.Dispose();
                _pathText.Dispose();
                _titleText.Dispose();
                _removeButton?.Dispose();
                _imageContainer.Dispose();
                _folderImage.Dispose();
            }
            _pathText = null;
            _titleText = null;
            _textContainer = null;
            _removeButton = null;
            _imageContainer = null;
            _folderImage = null;
            _defaultFolderViewModel = null;
            base.Dispose(disposing);
        }
    }
}
