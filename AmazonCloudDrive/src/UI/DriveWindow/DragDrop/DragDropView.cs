/*
 * Shows a drop-target overlay made of a tinted backdrop, a dashed rounded border, a circle with an
 * upload icon, and a caption, all placed with constraints. Drag callbacks set the Active flag on
 * the folder option taken from the DragDropViewModel. A subscription to that flag restyles the
 * border and resizes the icon on the main thread. On drop, the file paths on the pasteboard are
 * read: if none resolves to a file, they go to the option's OnDrop; otherwise a warning dialog is
 * shown. Active is cleared when a drag exits, ends or is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DragDrop;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using Splat;
using System.Threading.Tasks;

using static Amazon.CloudDrive.UI.Theme.Colors;

namespace Amazon.CloudDrive.UI.DriveWindow.DragDrop
{
    public class DragDropView : NSView
    {
        /// <summary>
        /// Uniform type identifier for file URLs; its presence on the pasteboard decides whether
        /// dropped paths are read at all.
        /// </summary>
        private const string PasteboardUrlProperty = "public.file-url";

        /// <summary>
        /// Holds the Active flag that drives the highlight, and the option that receives dropped
        /// folders.
        /// </summary>
        private readonly StaticDragDropOptionViewModel _staticDragDropOptionViewModel;

        /// <summary>
        /// Keeps the Active subscription created in WireEvents.
        /// </summary>
        private IDisposable _subscription;

        private NSView _dragDropArea;
        private DashedBorderBox _dashedRectangle;
        private NSBox _circle;
        private NSImageView _uploadIcon;
        private NSTextField _dropFileToUploadText;
        /// <summary>
        /// Kept in fields so UpdateActive can change the icon size in place; every other constraint
        /// is fixed.
        /// </summary>
        private NSLayoutConstraint _iconWidthConstraint;
        private NSLayoutConstraint _iconHeightConstraint;

        private readonly float _dashedRectangleMargins;
        private readonly float _uploadIconSize;
        private readonly float _circleSize;

        /// <summary>
        /// When a drag is active, the icon grows by this factor, from 32 to 38.4 points, over this
        /// many seconds.
        /// </summary>
        private readonly float _animationScale;
        private readonly float _animationDuration;

        private readonly NSFont _dropFilesTextFont;
        private readonly NSColor _dropFilesTextColor;
        private readonly NSColor _dashedBorderActiveColor;
        private readonly NSColor _dashedBorderColor;
        private readonly NSColor _circleColor;
        private readonly NSColor _dragDropBackgroundColor;

        public DragDropView([NotNull] DragDropViewModel dragDropViewModel)
        {
            if (dragDropViewModel == null) throw new ArgumentNullException(nameof(dragDropViewModel), "[NullGuard] dragDropViewModel is null.");

            _dashedRectangleMargins = 8;
            _uploadIconSize = 32;
            _circleSize = 56;

            _animationScale = 1.2F;
            _animationDuration = 0.25F;

            _dropFilesTextFont = UIExtensions.GetEmberFontOrDefault(15, UIExtensions.FontWeight.Bold);
            _dropFilesTextColor = UIExtensions.GetNSColor(Primary);
            _dashedBorderActiveColor = UIExtensions.GetNSColor(Secondary1);
            _dashedBorderColor = UIExtensions.GetNSColor(Secondary2);
            _circleColor = UIExtensions.GetNSColor(Secondary4);
            _dragDropBackgroundColor = UIExtensions.GetNSColor(BackgroundDragDrop, 204);

            _staticDragDropOptionViewModel = dragDropViewModel.ChooseFolderOption;
            RegisterForDraggedTypes(new string[] { NSPasteboard.NSFilenamesType });

            // Initialize must run before WireEvents, because UpdateActive touches the border and
            // the icon constraints that Initialize creates.
            Initialize();
            WireEvents();

            // Runs after Initialize so that the subviews added there are visited, and each visited
            // view has its dragged types unregistered.
            this.PostOrderVisitDescendants(view =>
            {
                view.UnregisterDraggedTypes();
                return;
            });
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;

            // Backdrop that fills the whole view and carries the tinted background.
            _dragDropArea = new NSView { TranslatesAutoresizingMaskIntoConstraints = false, WantsLayer = true };
            _dragDropArea.SetBackgroundColor(_dragDropBackgroundColor);

            _dashedRectangle = new DashedBorderBox
            {
                BorderColor = _dashedBorderColor,
                CornerRadius = 12,
                BorderWidth = 3,
                StrokeDash = 5
            };
            // A corner radius of half the 56-point size turns the square box into a circle.
            _circle = new NSBox
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                BorderType = NSBorderType.NoBorder,
                TitlePosition = NSTitlePosition.NoTitle,
                Title = string.Empty,
                BoxType = NSBoxType.NSBoxCustom,
                BorderWidth = 0,
                CornerRadius = _circleSize / 2,
                FillColor = _circleColor
            };

            _uploadIcon = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true,
                Image = Images.Assets[ImageType.CloudUpload],
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                Identifier = "DragDrop_Upload_Icon"
            };

            _dropFileToUploadText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = _dropFilesTextFont,
                TextColor = _dropFilesTextColor,
                Identifier = "DragDrop_DropFileToUpload_Text",
                StringValue = Strings.clouddrive_desktop_dragdrop_drop_files_text,
                Alignment = NSTextAlignment.Center
            };


            // The order sets the z-order: backdrop at the back, then border, circle, icon and
            // caption, so the icon draws over the circle.
            AddSubview(_dragDropArea);
            AddSubview(_dashedRectangle);
            AddSubview(_circle);
            AddSubview(_uploadIcon);
            AddSubview(_dropFileToUploadText);


            AddConstraints(_dragDropArea.FillingView(this));

            // Unlike the rest, these are created and activated directly so that UpdateActive can
            // later change their constants.
            _iconWidthConstraint = _uploadIcon.WidthAnchor.ConstraintEqualTo(_uploadIconSize);
            _iconHeightConstraint = _uploadIcon.HeightAnchor.ConstraintEqualTo(_uploadIconSize);
            _iconWidthConstraint.Active = true;
            _iconHeightConstraint.Active = true;
            _iconWidthConstraint.Constant = _uploadIconSize;
            _iconHeightConstraint.Constant = _uploadIconSize;

            // The border is inset 8 points on each side, and the right and bottom offsets are
            // negative because those edges move inward. Circle and icon share the view's center,
            // so the icon sits inside the circle. The caption hangs 12 points below the circle and
            // is capped at 300 points wide.
            AddConstraints(
                _dashedRectangle.SameLeftAs(this).Plus(_dashedRectangleMargins),
                _dashedRectangle.SameRightAs(this).Plus(-_dashedRectangleMargins),

                _dashedRectangle.SameTopAs(this).Plus(_dashedRectangleMargins),
                _dashedRectangle.SameBottomAs(this).Plus(-_dashedRectangleMargins),

                _circle.CenteredHorizontally(this),
                _circle.CenteredVertically(this),
                _circle.WithWidth(_circleSize),
                _circle.WithHeight(_circleSize),

                _uploadIcon.CenteredHorizontally(this),
                _uploadIcon.CenteredVertically(this),

                _dropFileToUploadText.Below(_circle).Plus(12),
                _dropFileToUploadText.CenteredHorizontally(this),
                _dropFileToUploadText.WithWidth(300).OrLessThan()
            );
        }

        private void WireEvents()
        {
            // ObservableForProperty reports only later changes, not the current value. Each change
            // is moved onto the main thread before it touches any view.
            _subscription = _staticDragDropOptionViewModel.ObservableForProperty(vm => vm.Active).ObserveOn(RxApp.MainThreadScheduler).Subscribe(active => { UpdateActive(active.Value); });
        }

        private void UpdateActive(bool active)
        {
            // The border color switches at once; NeedsDisplay requests a redraw so the new color
            // appears.
            _dashedRectangle.BorderColor = active ? _dashedBorderActiveColor : _dashedBorderColor;
            _dashedRectangle.NeedsDisplay = true;

            // Growing is animated: with implicit animation allowed, changing the constants and
            // laying out inside the context animates the icon to 38.4 points over 0.25 seconds.
            // Shrinking back to 32 points happens without animation.
            if (active)
                NSAnimationContext.RunAnimation(context =>
                {
                    WantsLayer = true;

                    context.Duration = _animationDuration;
                    context.AllowsImplicitAnimation = true;

                    _iconWidthConstraint.Constant = _uploadIconSize * _animationScale;
                    _iconHeightConstraint.Constant = _uploadIconSize * _animationScale;

                    LayoutSubtreeIfNeeded();
                });
            else
            {
                _iconWidthConstraint.Constant = _uploadIconSize;
                _iconHeightConstraint.Constant = _uploadIconSize;
                _uploadIcon.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Ending a drag clears Active, and the subscription then restores the border color and the
        /// icon size.
        /// </summary>
        public override void DraggingEnded(INSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            _staticDragDropOptionViewModel.Active = false;
        }

        public override void DraggingExited([CanBeNull] INSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            _staticDragDropOptionViewModel.Active = false;
        }

        public override NSDragOperation DraggingEntered([CanBeNull] INSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            // Active is set for every entering drag, even one that AcceptsDrag refuses.
            _staticDragDropOptionViewModel.Active = true;

            var result = AcceptsDrag(sender);

            return result;
        }

        private NSDragOperation AcceptsDrag(INSDraggingInfo sender)
        {
            var pasteBoard = sender.DraggingPasteboard;
            // Copy is offered only when the pasteboard carries file names; anything else yields
            // None.
            var result = pasteBoard.Types.Contains(NSPasteboard.NSFilenamesType) ? NSDragOperation.Copy : NSDragOperation.None;

            return result;
        }

        public override bool PerformDragOperation([NotNull] INSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            var pasteboard = sender.DraggingPasteboard;
            // Capacity is preset to the number of pasteboard items.
            var files = new List<string>(pasteboard.PasteboardItems.Length);

            // Paths are read only when file URLs are present; otherwise files stays empty and the
            // method still returns true.
            if (pasteboard.Types.Contains(PasteboardUrlProperty))
            {
                var items = pasteboard.GetPropertyListForType(NSPasteboard.NSFilenamesType) as NSArray;
                // Each entry of the file-names property list becomes a path string.
                for (uint index = 0; index < items!.Count; ++index) files.Add(NSString.FromHandle(items.ValueAt(index)));
            }

            // Services are resolved from the Splat locator at drop time.
            var fileSystem = Locator.Current.GetService<IFileSystem>();
            var dialogService = Locator.Current.GetService<IDialogService>();

            if (files.Count > 0)
            {
                // Starts true and is ANDed for each path, so a single file among folders, such as
                // two folders and one file, makes it false.
                var onlyFolders = true;
                files.ForEach(path =>
                {
                    var localItem = fileSystem.GetPath(path);
                    onlyFolders &= localItem.TargetType != TargetType.File;
                });

                if (onlyFolders)
                {
                    // The whole path list goes to the option's OnDrop, and the returned value is
                    // passed to ObserveFaults instead of being awaited here.
                    _staticDragDropOptionViewModel.DragDropOption.OnDrop(files).ObserveFaults();
                }
                else
                {
                    // A drop that includes any file is not passed on; instead the warning is
                    // shown, and this call waits for the dialog's result.
                    var confirmed = dialogService.ShowWarning(Strings.clouddrive_desktop_schedules_warningmessage_only_drop_folders, string.Empty).Result;
                }
            }

            // Cleared after every drop, including empty or rejected ones, so the highlight always
            // resets.
            _staticDragDropOptionViewModel.Active = false;

            return true; //success
        }
    }
}
