/*
 * Shows an option tile that lights up while a drag hovers over it and passes dropped file paths to
 * its option. The constructor keeps the images and texts, registers the tile for filename drags,
 * builds the icon and two labels, and subscribes to the view model's Active flag. The drag
 * callbacks only write Active, and the subscription reads it back on the main thread to swap the
 * border colour, the image and the label colours. So Active is the one piece of state shared
 * between the drag handling and the drawing. Dispose ends the subscription and releases the
 * subviews.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DragDrop;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using CoreAnimation;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.DriveWindow.DragDrop
{
    /// <summary>
    /// Option tile for drag and drop: it swaps its image, border and text colour while a drag
    /// hovers, and passes dropped paths to its option's OnDrop.
    /// </summary>
    public class StaticDragDropOptionView : NSView
    {
        /// <summary>
        /// This type is only the gate in PerformDragOperation; the paths themselves are read under
        /// the filenames type.
        /// </summary>
        private const string PasteboardUrlProperty = "public.file-url";

        /// <summary>
        /// Drag callbacks write this view model's Active flag and WireEvents observes it. Its
        /// DragDropOption receives each non-empty drop.
        /// </summary>
        private readonly StaticDragDropOptionViewModel _viewModel;

        private readonly NSImage _image;

        private readonly NSImage _activeImage;

        private readonly string _description;

        private readonly string _helpText;

        /// <summary>
        /// Set once by WireEvents and disposed in Dispose.
        /// </summary>
        private IDisposable _activeSub;

        private NSImageView _iconView;

        private NSTextField _descriptionLabel;

        private NSTextField _helpTextLabel;

        public StaticDragDropOptionView(
            StaticDragDropOptionViewModel viewModel,
            NSImage image,
            NSImage activeImage,
            string description,
            string helpText = "")
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");
            if (image == null) throw new ArgumentNullException(nameof(image), "[NullGuard] image is null.");
            if (activeImage == null) throw new ArgumentNullException(nameof(activeImage), "[NullGuard] activeImage is null.");
            if (description == null) throw new ArgumentNullException(nameof(description), "[NullGuard] description is null.");
            // The help text defaults to empty rather than null, and null is rejected.
            if (helpText == null) throw new ArgumentNullException(nameof(helpText), "[NullGuard] helpText is null.");

            _viewModel = viewModel;
            _image = image;
            _activeImage = activeImage;
            _description = description;
            _helpText = helpText;

            // Only the filenames type is registered, and AcceptsDrag offers Copy only when that
            // same type is on the pasteboard.
            RegisterForDraggedTypes(new string[] { NSPasteboard.NSFilenamesType });

            Initialize();

            // After the subviews exist, they are unregistered so that drags resolve to this tile
            // alone.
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
            // The 8-point border stays clear until the tile becomes active, so the highlight never
            // shifts the layout.
            Layer.BorderWidth = 8;
            Layer.BorderColor = NSColor.Clear.CGColor;

            // CreateViews runs before WireEvents, so the icon and labels already exist when
            // UpdateActive first writes to them.
            CreateViews();
            WireEvents();
        }

        private void CreateViews()
        {
            // ProportionallyDown shrinks a large image to fit but never enlarges a small one.
            _iconView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = _image,
                ImageScaling = NSImageScale.ProportionallyDown
            };

            _descriptionLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSTextAlignment.Center,
                StringValue = _description,
                Editable = false,
                TextColor = UIExtensions.AccentColor,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Font = NSFont.SystemFontOfSize(20),
                LineBreakMode = NSLineBreakMode.ByWordWrapping
            };

            _helpTextLabel = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Alignment = NSTextAlignment.Center,
                StringValue = _helpText,
                Editable = false,
                TextColor = UIExtensions.OverlayTextColor,
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Font = NSFont.SystemFontOfSize(16),
                LineBreakMode = NSLineBreakMode.ByWordWrapping
            };

            // The -20 offset lifts the icon above the centre, and each label hangs 10 points below
            // the view above it. For example, in a 200-point-tall tile the icon's centre sits at
            // 80 rather than 100.
            var constraints = new[]
            {
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_iconView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, -20),

                NSLayoutConstraint.Create(_descriptionLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_descriptionLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _iconView, NSLayoutAttribute.Bottom, 1, 10),

                NSLayoutConstraint.Create(_helpTextLabel, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_helpTextLabel, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _descriptionLabel, NSLayoutAttribute.Bottom, 1, 10)
            };

            AddSubview(_iconView);
            AddSubview(_descriptionLabel);
            AddSubview(_helpTextLabel);
            // The subviews have to be in the hierarchy before these constraints are added, or
            // adding them would fail.
            AddConstraints(constraints);
        }

        private void WireEvents()
        {
            _activeSub = _viewModel
                .ObservableForProperty(vm => vm.Active)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(active => { UpdateActive(active.Value); });
        }

        /// <summary>
        /// Runs on the main thread through the ObserveOn above, because it changes layer and view
        /// properties.
        /// </summary>
        private void UpdateActive(bool active)
        {
            // Only the colour changes here, because the border width stays at 8 in both states.
            Layer.BorderColor = active ? UIExtensions.OverlayActiveColor.CGColor : NSColor.Clear.CGColor;
            // The tile switches between the two images passed to the constructor.
            _iconView.Image = active ? _activeImage : _image;

            var textColor = active ? UIExtensions.OverlayActiveColor : UIExtensions.OverlayTextColor;
            // The chained assignment gives both labels the same colour in each state.
            _descriptionLabel.TextColor = _helpTextLabel.TextColor = textColor;
        }

        public override void DraggingEnded(INSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            // Any end of a drag clears the highlight, whether the drop landed here or elsewhere.
            _viewModel.Active = false;
        }

        public override void DraggingExited([CanBeNull] INSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            // Leaving the tile clears the highlight, even when no drop follows.
            _viewModel.Active = false;
        }

        public override NSDragOperation DraggingEntered([CanBeNull] INSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            // Active is set before the pasteboard is checked, so a drag that gets None still
            // highlights the tile.
            _viewModel.Active = true;

            return AcceptsDrag(sender);
        }

        public override bool PerformDragOperation([NotNull] INSDraggingInfo sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null.");

            var pasteboard = sender.DraggingPasteboard;
            // The item count only sets the list's starting capacity; the list fills from the
            // filenames property list below.
            var files = new List<string>(pasteboard.PasteboardItems.Length);

            // Both pasteboard types are needed: the check looks for file URLs, but the paths are
            // read as filenames.
            if (pasteboard.Types.Contains(PasteboardUrlProperty))
            {
                var items = pasteboard.GetPropertyListForType(NSPasteboard.NSFilenamesType) as NSArray;
                // Each array element is turned into a path string by its handle, in pasteboard
                // order.
                for (uint index = 0; index < items!.Count; ++index) files.Add(NSString.FromHandle(items.ValueAt(index)));
            }

            // Unlike DragDropView, this tile does not check for folders; any non-empty drop is
            // passed on.
            if (files.Count > 0) _viewModel.DragDropOption.OnDrop(files).ObserveFaults();

            // This is cleared on every path, including a drop that produced no files.
            _viewModel.Active = false;

            // True is returned even when nothing was passed on, so AppKit treats every drop here
            // as accepted.
            return true; //success
        }

        private NSDragOperation AcceptsDrag(INSDraggingInfo sender)
        {
            var pasteBoard = sender.DraggingPasteboard;
            // For example, a drag of plain text carries no filenames type and gets None, so no
            // drop is offered.
            var supportsDragOperation = pasteBoard.Types.Contains(NSPasteboard.NSFilenamesType);

            var dragOperation = supportsDragOperation ? NSDragOperation.Copy : NSDragOperation.None;

            return dragOperation;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The tile stops being a drag destination before its subviews are torn down.
                UnregisterDraggedTypes();
                this.RemoveAllSubviews();
                // This must not be null when disposing, which holds because the constructor always
                // runs WireEvents.
                _activeSub.Dispose();
                // The null-conditional calls let these run even if a subview field was never set.
                _iconView?.Dispose();
                _descriptionLabel?.Dispose();
                _helpTextLabel?.Dispose();
            }

            // Base disposal runs last, after this view's own subscription and subviews are
            // released.
            base.Dispose(disposing);
        }
    }
}
