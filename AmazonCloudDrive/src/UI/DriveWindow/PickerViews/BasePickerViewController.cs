/*
 * Builds the shared frame for picker screens. The root view is layer-backed, with a 60-point title
 * header pinned to the top and a 60-point footer pinned to the bottom. The footer holds Cancel and
 * a primary action button, and subclasses fill the middle through AddContentView. Construction
 * runs in a fixed order: create the click subjects, build the header, footer and content, then
 * wire each button's clicks, observed on the main-thread scheduler, into CancelClicked and
 * PrimaryButtonClicked.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using ReactiveUI;
using Splat;
using System.Reactive.Linq;
using Color = System.Drawing.Color;
using ConstraintExtensions = Amazon.CloudDrive.UI.Utilities.ConstraintExtensions;

namespace Amazon.CloudDrive.UI.DriveWindow.PickerViews
{
    /// <summary>
    /// Every virtual step is called from this base constructor, so overrides run before any derived
    /// constructor body and cannot rely on fields it assigns; ViewModel is set first and is already
    /// available to them.
    /// </summary>
    public abstract class BasePickerViewController<TViewModel> : NSViewController where TViewModel : ReactiveLiteObject
    {
        protected NSView HeaderViewContainer;
        
        private NSTextField _pickerTitleView;

        protected NSView FooterViewContainer;

        protected NSButton CancelButton;
        protected NSButton PrimaryActionButton;

        private Subject<Unit> _cancelClicked;
        private Subject<Unit> _primaryButtonClicked;
        
        /// <summary>
        /// Resolved from the Splat locator during field initialisation, before the constructor
        /// body, so CreateHeaderView and CreateFooterView can already read its flag.
        /// </summary>
        protected readonly DriveWindowViewModel DriveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();

        protected TViewModel ViewModel { get; private set; }

        /// <summary>
        /// Non-null only after WireEvents runs; subscriptions added here, by this class or a
        /// subclass, are disposed together in Dispose.
        /// </summary>
        protected CompositeDisposable Scope { get; private set; }

        /// <summary>
        /// Write-only; a null or empty value is ignored and the previous title stays.
        /// </summary>
        public string PickerTitle
        {
            set
            {
                if (_pickerTitleView != null && !string.IsNullOrEmpty(value))
                {
                    _pickerTitleView.StringValue = value;
                    View.NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// CreateFooterView gives the primary button no title, so callers set one here; null or
        /// empty text is ignored.
        /// </summary>
        public string PrimaryActionButtonText
        {
            set
            {
                if (PrimaryActionButton != null && !string.IsNullOrEmpty(value))
                {
                    PrimaryActionButton.Title = value;
                    View.NeedsDisplay = true;
                }
            }
        }

        protected BasePickerViewController(TViewModel viewModel)
        {
            ViewModel = viewModel;
            Initialize();
        }

        private void Initialize()
        {
            _cancelClicked = new Subject<Unit>();
            _primaryButtonClicked = new Subject<Unit>();

            // The footer must exist before WireEvents subscribes to CancelButton and
            // PrimaryActionButton, so an override of CreateFooterView has to assign both.
            CreateAndAddViews();
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "PickerView"
            };
            View.WantsLayer = true;
            // Header and footer layers get z-position 2100, above this root layer's 2000.
            View.Layer.ZPosition = 2000;

            CreateHeaderView();
            CreateFooterView();
            AddContentView();
        }

        /// <summary>
        /// Creates and adds the title header, which is visible at the top of all picker views.
        /// </summary>
        protected virtual void CreateHeaderView()
        {
            HeaderViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "HeaderViewContainer"
            };
            // When EnableCXUploadSimplification is true the background is clear, otherwise the
            // shared background colour; the footer makes the same choice.
            HeaderViewContainer.SetBackgroundColor(DriveWindowViewModel.EnableCXUploadSimplification ? NSColor.Clear
                : UIExtensions.BackgroundColor);
            HeaderViewContainer.WantsLayer = true;
            HeaderViewContainer.Layer.ZPosition = 2100;

            _pickerTitleView = new NSTextField
            {
                Bordered = false,
                Editable = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "CloudDrivePicker_SelectFolderHeader_Text",
                Font = NSFont.SystemFontOfSize(14),
                TextColor = UIExtensions.PrimaryTextColor
            };
            HeaderViewContainer.AddSubview(_pickerTitleView);

            View.AddSubview(HeaderViewContainer);
            // The title sits vertically centred, inset 25 points from the header's leading edge.
            View.AddConstraints(
                HeaderViewContainer.WithHeight(60),
                HeaderViewContainer.SameTopAs(View),
                HeaderViewContainer.SameLeadingAs(View),
                HeaderViewContainer.SameTrailingAs(View),
                _pickerTitleView.CenteredVertically(HeaderViewContainer),
                _pickerTitleView.SameLeadingAs(HeaderViewContainer)
                    .Plus(25));
        }

        /// <summary>
        /// Creates and adds the bottom footer view.
        /// </summary>
        protected virtual void CreateFooterView()
        {
            FooterViewContainer = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "FooterViewContainer"
            };
            FooterViewContainer.SetBackgroundColor(DriveWindowViewModel.EnableCXUploadSimplification ? NSColor.Clear
                : UIExtensions.BackgroundColor);
            FooterViewContainer.WantsLayer = true;
            FooterViewContainer.Layer.ZPosition = 2100;
            
            // The Escape key equivalent triggers Cancel, and Return triggers the primary button.
            CancelButton = new CapsuleButtonSecondary
            {
                Title = Strings.clouddrive_desktop_clouddrivepicker_cancelbutton,
                Identifier = "CloudDrivePicker_Cancel_Button",
                KeyEquivalent = "\u001B"
            };
            
            PrimaryActionButton = new CapsuleButtonPrimary
            {
                Identifier = "CloudDrivePicker_Select_Button",
                KeyEquivalent = "\r"
            };
            
            FooterViewContainer.AddSubview(CancelButton);
            FooterViewContainer.AddSubview(PrimaryActionButton);

            View.AddSubview(FooterViewContainer);
            // The primary button sits 25 points in from the trailing edge and Cancel ends 11
            // points to its left, both centred in the footer.
            View.AddConstraints(
                FooterViewContainer.WithHeight(60),
                FooterViewContainer.SameBottomAs(View),
                FooterViewContainer.SameLeadingAs(View),
                FooterViewContainer.SameTrailingAs(View),
                PrimaryActionButton.CenteredVertically(FooterViewContainer),
                PrimaryActionButton.SameTrailingAs(FooterViewContainer).Plus(-25),
                CancelButton.CenteredVertically(FooterViewContainer),
                CancelButton.ToTheLeftOf(PrimaryActionButton).Plus(-11)
                );
        }

        protected virtual void WireEvents()
        {
            Scope = new CompositeDisposable();

            // Re-emitting on the main-thread scheduler lets subscribers touch AppKit views
            // directly.
            CancelButton.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                _ =>
                {
                    _cancelClicked.OnNext(Unit.Default);
                }).WithScope(Scope);

            PrimaryActionButton.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(
                _ =>
                {
                    _primaryButtonClicked.OnNext(Unit.Default);
                }).WithScope(Scope);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Scope is disposed first so button subscriptions stop before the subjects they
                // push into are disposed.
                Scope?.Dispose();
                _cancelClicked?.Dispose();
                _primaryButtonClicked?.Dispose();
                HeaderViewContainer?.Dispose();
                _pickerTitleView?.Dispose();
                FooterViewContainer?.Dispose();
                CancelButton?.Dispose();
                PrimaryActionButton?.Dispose();
            }

            // Fields are nulled whether or not disposing is true; afterwards CancelClicked and
            // PrimaryButtonClicked return null.
            Scope = null;
            _cancelClicked = null;
            _primaryButtonClicked = null;
            HeaderViewContainer = null;
            _pickerTitleView = null;
            FooterViewContainer = null;
            CancelButton = null;
            PrimaryActionButton = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called after the header and footer exist, so content can be constrained between
        /// HeaderViewContainer and FooterViewContainer.
        /// </summary>
        protected abstract void AddContentView();

        public IObservable<Unit> CancelClicked => _cancelClicked;
        public IObservable<Unit> PrimaryButtonClicked => _primaryButtonClicked;
    }
}
