/*
 * Builds a conflict prompt that is 600 points wide. A rounded container holds a vertical stack: a
 * warning icon beside a title, body text, a row of three action buttons and a "do not ask again"
 * checkbox, all with texts from the view model. The constructor builds the whole tree once through
 * CreateView. CreateView also assigns the four button fields, which the click observables and
 * IsDoNotAskAgainChecked read. The view itself only exposes the clicks and the checkbox state, and
 * acting on them is left to whoever subscribes.
 */
using System;
using System.Reactive;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Foundation;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab
{
    public class FileNameConflictView : NSView
    {
        public FileNameConflictView(FileNameConflictViewModel vm)
        {
            // The view model must be stored before CreateView runs, because CreateView reads every
            // displayed text from it.
            this._vm = vm.IfNull(nameof(vm));

            // CreateView assigns the button fields, so the observable properties below depend on
            // this call having happened.
            var rootView = CreateView();
            AddSubview(rootView);
            // The root container is constrained to fill this view on every edge.
            AddConstraints(rootView.FillingView(this));

            // Only the width is fixed, so the height comes from the stacked content plus the
            // container's insets.
            AddConstraints(new[] { this.WithWidth(600) });
        }

        /// <summary>
        /// Each click observable wraps a button that CreateView created, so subscribers get that
        /// button's clicks for the life of the view.
        /// </summary>
        public IObservable<Unit> SaveAsNewFileButtonClick => this._saveAsNewFileButton.AsObservable();

        public IObservable<Unit> IgnoreButtonClick => this._ignoreButton.AsObservable();

        public IObservable<Unit> ReplaceButtonClick => this._replaceButton.AsObservable();

        /// <summary>
        /// Fires on every toggle, whether checking or unchecking, so subscribers read
        /// IsDoNotAskAgainChecked to learn the new state.
        /// </summary>
        public IObservable<Unit> DoNotAskAgainCheckboxClick => this._doNotAskAgainCheckboxButton.AsObservable();

        /// <summary>
        /// Only the On state counts as checked, so any other cell state reads as false.
        /// </summary>
        public bool IsDoNotAskAgainChecked => this._doNotAskAgainCheckboxButton.State == NSCellStateValue.On;

        private NSView CreateView()
        {
            // Every element gets a fixed Identifier string, which lets it be found by identifier
            // independently of its text.
            var container = new RoundedNSView
            {
                WantsLayer = true,
                BackgroundColor = UIExtensions.BackgroundColor,
                CornerRadius = LayoutParams.FromLTRB(32f),
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "FileNameConflictView"
            };

            var stackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 32
            };

            var warningIcon = new NSImageView
            {
                Image = Images.Assets[ImageType.Error32],
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "FileNameConflictView_WarningIcon_Image"
            };

            // The title is a plain label: not editable, not selectable, no bezel and no
            // background. It wraps by character up to three lines and truncates the last visible
            // line. The tooltip carries the full title, so text cut off by truncation can still be
            // read.
            var titleTextField = new NSTextField();
            titleTextField.TranslatesAutoresizingMaskIntoConstraints = false;
            titleTextField.Editable = false;
            titleTextField.Selectable = false;
            titleTextField.DrawsBackground = false;
            titleTextField.Highlighted = false;
            titleTextField.Bezeled = false;
            titleTextField.Alignment = NSTextAlignment.Left;
            titleTextField.Font = NSFont.BoldSystemFontOfSize(24);
            titleTextField.TextColor = UIExtensions.PrimaryTextColor;
            titleTextField.ToolTip = this._vm.TitleText;
            titleTextField.AttributedStringValue = new NSAttributedString(this._vm.TitleText);
            titleTextField.MaximumNumberOfLines = 3;
            titleTextField.Identifier = "FileNameConflictView_Title_Text";
            titleTextField.Cell.TruncatesLastVisibleLine = true;
            titleTextField.Cell.LineBreakMode = NSLineBreakMode.CharWrapping;

            // The icon and title sit side by side from the leading edge, 8 points apart.
            var stackViewIcon = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Distribution = NSStackViewDistribution.EqualCentering,
                Spacing = 8
            };

            stackViewIcon.SetViews(new NSView[] { warningIcon, titleTextField }, NSStackViewGravity.Leading);

            // The body is centred and wraps by word, with no line limit set, unlike the title.
            var bodyTextField = new NSTextField();
            bodyTextField.TranslatesAutoresizingMaskIntoConstraints = false;
            bodyTextField.Editable = false;
            bodyTextField.Selectable = false;
            bodyTextField.DrawsBackground = false;
            bodyTextField.Highlighted = false;
            bodyTextField.Bezeled = false;
            bodyTextField.Font = NSFont.SystemFontOfSize(20);
            bodyTextField.TextColor = UIExtensions.PrimaryTextColor;
            bodyTextField.Alignment = NSTextAlignment.Center;
            bodyTextField.AttributedStringValue = new NSAttributedString(this._vm.BodyText);
            bodyTextField.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            bodyTextField.Identifier = "FileNameConflictView_Body_Text";

            // All three buttons use the same secondary capsule style, so none is visually marked
            // as the default.
            this._saveAsNewFileButton = new CapsuleButtonSecondary()
            {
                Title = this._vm.SaveAsNewFileButtonText,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "FileNameConflictView_SaveAsNew_Button"
            };

            this._ignoreButton = new CapsuleButtonSecondary()
            {
                Title = this._vm.IgnoreButtonText,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "FileNameConflictView_Ignore_Button"
            };

            this._replaceButton = new CapsuleButtonSecondary
            {
                Title = this._vm.ReplaceButtonText,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "FileNameConflictView_Replace_Button"
            };

            // FillEqually gives every button the same width. The display order is Replace, Ignore,
            // Save as new, which is not the order in which they were created.
            var buttonsStackView = new NSStackView
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Distribution = NSStackViewDistribution.FillEqually,
                Spacing = 12
            };

            buttonsStackView.SetViews(new[]
            {
                this._replaceButton, this._ignoreButton, this._saveAsNewFileButton
            }, NSStackViewGravity.Leading);

            // The checkbox title truncates in the middle, and its tooltip repeats the full text.
            this._doNotAskAgainCheckboxButton = new NSButton
            {
                Title = this._vm.DoNotAskAgainCheckboxText,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Font = NSFont.SystemFontOfSize(16),
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                ToolTip = this._vm.DoNotAskAgainCheckboxText,
                Identifier = "FileNameConflictView_DoNotAskAgain_Checkbox"
            };
            // Switch makes the button a checkbox whose State flips between On and Off with each
            // click; IsDoNotAskAgainChecked relies on this.
            this._doNotAskAgainCheckboxButton.SetButtonType(NSButtonType.Switch);

            // The four rows are stacked vertically, centred, with 32 points between them.
            stackView.SetViews(new NSView[]
            {
                stackViewIcon,
                bodyTextField,
                buttonsStackView,
                this._doNotAskAgainCheckboxButton
            }, NSStackViewGravity.Center);

            container.AddSubview(stackView);

            // The button row is stretched to the stack's full width. The stack is inset 20 points
            // from the container's top and bottom and 40 points from its sides; the negative
            // constants put the bottom and trailing edges inside the container.
            container.AddConstraints(new[]
            {
                buttonsStackView.SameLeadingAs(stackView),
                buttonsStackView.SameTrailingAs(stackView),
                stackView.SameTopAs(container).Plus(20),
                stackView.SameBottomAs(container).Plus(-20),
                stackView.SameLeadingAs(container).Plus(40),
                stackView.SameTrailingAs(container).Plus(-40)
            });

            return container;
        }

        /// <summary>
        /// These fields are not readonly because CreateView assigns them, not the constructor
        /// directly.
        /// </summary>
        private NSButton _saveAsNewFileButton;
        private NSButton _ignoreButton;
        private NSButton _replaceButton;
        private NSButton _doNotAskAgainCheckboxButton;
        private readonly FileNameConflictViewModel _vm;
    }
}
