/*
 * Builds a rounded startup panel entirely in code, with a logo, a hidden greeting, a loading
 * caption and a progress bar, and keeps it in step with the view model. The constructor creates
 * the subviews, applies a stacked first layout, then subscribes to the view model's Progress and
 * CustomerName on the main thread. Progress values drive the bar directly. A non-empty customer
 * name reveals the greeting and swaps the whole constraint set for one that centres the greeting
 * and pins the caption and bar near the bottom. Only one constraint set is active at a time,
 * tracked in _startupConstraints and removed before each replacement.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using JetBrains.Annotations;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.StartupWindow
{
    public class StartupWindowViewController : NSViewController
    {
        private readonly StartupWindowViewModel _startupWindowViewModel;

        /// <summary>
        /// Holds both subscriptions made in WireEvents; disposing it in Dispose stops callbacks
        /// from writing to views that have been released.
        /// </summary>
        private CompositeDisposable? _scope;
        /// <summary>
        /// These view fields are assigned in AddSubViews during construction, so they are non-null
        /// from then until Dispose resets them.
        /// </summary>
        private NSImageView _appImageView = null!;
        private NSTextField _greetingMessageTextField = null!;
        private NSTextField _loadingAppTextField = null!;
        private SquareProgressIndicator _startupProgressView = null!;
        /// <summary>
        /// The constraint set currently added to View; null only before the first layout is
        /// applied, and removed from View before either layout method replaces it.
        /// </summary>
        private NSLayoutConstraint[]? _startupConstraints;

        /// <summary>
        /// Loaded once and shared by every instance, so Dispose leaves it alone.
        /// </summary>
        private static readonly NSImage _appImageIcon = Images.Assets[ImageType.AmazonPhotosLogo];

        public StartupWindowViewController([NotNull] StartupWindowViewModel startupWindowViewModel)
        {
            _startupWindowViewModel = startupWindowViewModel ?? throw new ArgumentNullException(nameof(startupWindowViewModel), @"[NullGuard] startupWindowViewModel is null.");
            Initialize();
        }

        private void Initialize()
        {
            // WantsLayer makes AppKit back the view with a layer, which the Layer! access below
            // relies on to set the corner radius.
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                WantsLayer = true
            };

            View.Layer!.CornerRadius = 12;
            View.SetBackgroundColor(UIExtensions.BackgroundColor);

            // Subviews and their first constraints must exist before WireEvents, because the
            // subscription callbacks write to those views and rebuild their constraints.
            AddSubViews();
            WireEvents();
        }

        private void AddSubViews()
        {
            _appImageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = _appImageIcon,
                ImageScaling = NSImageScale.AxesIndependently,
                Identifier = nameof(_appImageView)
            };

            // Starts hidden and empty; it is shown and filled only once a non-empty customer name
            // arrives.
            _greetingMessageTextField = new NSTextField
            {
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = string.Empty,
                Editable = false,
                Bordered = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                TextColor = UIExtensions.PrimaryTextColor,
                Hidden = true,
                Font = NSFont.SystemFontOfSize(28, NSFontWeight.Light),
                Identifier = nameof(_greetingMessageTextField)
            };
            // In the customer layout, leading and trailing are pinned 5 points inside View. A
            // greeting wider than that is cut off with an ellipsis at its end.
            _greetingMessageTextField.Cell!.LineBreakMode = NSLineBreakMode.TruncatingTail;

            _loadingAppTextField = new NSTextField
            {
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_startupwindow_loadingmessage,
                Editable = false,
                Bordered = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                TextColor = UIExtensions.GetNSColor(Theme.Colors.Secondary1, 0xFF),
                Font = NSFont.SystemFontOfSize(13, NSFontWeight.Light),
                Identifier = nameof(_loadingAppTextField)
            };

            //NOTE: Indeterminate attribute in .NET is IsIndeterminate getter in AppKit 
            _startupProgressView = new SquareProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Style = NSProgressIndicatorStyle.Bar,
                Indeterminate = false,
                Bezeled = false,
                Identifier = nameof(_startupProgressView),
                MinValue = 0,
                MaxValue = 1
            };

            // Each subview has to be in View's hierarchy before constraints relating it to View or
            // to its siblings are added.
            View.AddSubview(_appImageView);
            View.AddSubview(_greetingMessageTextField);
            View.AddSubview(_startupProgressView);
            View.AddSubview(_loadingAppTextField);

            SetInitialConstraints();
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Each Progress value is written to the bar on the main thread, where AppKit views are
            // updated.
            _startupWindowViewModel.ObservableForPropertyValue(x => x.Progress)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(progress =>
                {
                    _startupProgressView.DoubleValue = progress;
                }).WithScope(_scope);

            // Null and empty names are filtered out, so the greeting stays hidden and the stacked
            // layout stays in place until a real name is set. Any later non-empty name reformats
            // the text and rebuilds the constraints again.
            _startupWindowViewModel.ObservableForPropertyValue(x => x.CustomerName)
                .Where(name => !string.IsNullOrEmpty(name))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(customerName =>
                {
                    _greetingMessageTextField.Hidden = false;
                    // The name is placed into the localized greeting format; the view model has
                    // already HTML-decoded it.
                    _greetingMessageTextField.StringValue = string.Format(Strings.clouddrive_desktop_startupwindow_greeting, customerName);
                    SetConstraintsWithCustomerData();
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// Customer layout: the logo keeps its size and position, the greeting is centred in the
        /// panel, and the caption and bar are pinned to the bottom instead of hanging below the
        /// logo. Worked: the bar's bottom sits 74 points above View's bottom and it is 8 tall, so
        /// its top is at 82. The caption's bottom at 87 leaves a 5-point gap above the bar.
        /// </summary>
        private void SetConstraintsWithCustomerData()
        {
            // Removing the stacked set first keeps its caption-below-logo and bar-below-caption
            // constraints from fighting the new bottom pins.
            if (_startupConstraints != null)
            {
                View.RemoveConstraints(_startupConstraints);
            }

            _startupConstraints = new[]
            {
                NSLayoutConstraint.Create( _appImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null,  NSLayoutAttribute.NoAttribute,    multiplier: 1, constant: 30),
                NSLayoutConstraint.Create( _appImageView, NSLayoutAttribute.Width,  NSLayoutRelation.Equal, null,  NSLayoutAttribute.NoAttribute,    multiplier: 1, constant: 160),
                NSLayoutConstraint.Create( _appImageView, NSLayoutAttribute.Top,    NSLayoutRelation.Equal, View,  NSLayoutAttribute.Top,               multiplier: 1, constant: 72),
                NSLayoutConstraint.Create( _appImageView, NSLayoutAttribute.CenterX,NSLayoutRelation.Equal, View,  NSLayoutAttribute.CenterX,           multiplier: 1, constant: 0),

                NSLayoutConstraint.Create( _greetingMessageTextField, NSLayoutAttribute.Leading,    NSLayoutRelation.Equal, View,                   NSLayoutAttribute.Leading,      multiplier: 1, constant: 5 ),
                NSLayoutConstraint.Create( _greetingMessageTextField, NSLayoutAttribute.Trailing,   NSLayoutRelation.Equal, View,                   NSLayoutAttribute.Trailing,     multiplier: 1, constant: -5 ),
                NSLayoutConstraint.Create( _greetingMessageTextField, NSLayoutAttribute.CenterX,    NSLayoutRelation.Equal, View,                   NSLayoutAttribute.CenterX,      multiplier: 1, constant: 0 ),
                NSLayoutConstraint.Create( _greetingMessageTextField, NSLayoutAttribute.CenterY,    NSLayoutRelation.Equal, View,                   NSLayoutAttribute.CenterY,      multiplier: 1, constant: 0 ),

                NSLayoutConstraint.Create( _loadingAppTextField, NSLayoutAttribute.Bottom,          NSLayoutRelation.Equal, View,                   NSLayoutAttribute.Bottom,       multiplier: 1, constant: -87 ),
                NSLayoutConstraint.Create( _loadingAppTextField, NSLayoutAttribute.CenterX,         NSLayoutRelation.Equal, View,                   NSLayoutAttribute.CenterX,      multiplier: 1, constant: 0 ),

                NSLayoutConstraint.Create( _startupProgressView, NSLayoutAttribute.Height,          NSLayoutRelation.Equal, null,                   NSLayoutAttribute.NoAttribute,  multiplier: 1, constant: 8 ),
                NSLayoutConstraint.Create( _startupProgressView, NSLayoutAttribute.Width,           NSLayoutRelation.Equal, null,                   NSLayoutAttribute.NoAttribute,  multiplier: 1, constant: 224 ),
                NSLayoutConstraint.Create( _startupProgressView, NSLayoutAttribute.Bottom,          NSLayoutRelation.Equal, View,                   NSLayoutAttribute.Bottom,       multiplier: 1, constant: -74 ),
                NSLayoutConstraint.Create( _startupProgressView, NSLayoutAttribute.CenterX,         NSLayoutRelation.Equal, View,                   NSLayoutAttribute.CenterX,      multiplier: 1, constant: 0 ),
            };

            View.AddConstraints(_startupConstraints);
        }

        /// <summary>
        /// Initial stacked layout: the logo is 72 points from the top and 30 tall, so it ends at
        /// 102. The caption starts 60 below it, at 162, and the bar sits 16 below the caption. The
        /// greeting gets no constraints here because it stays hidden until the customer layout
        /// positions it.
        /// </summary>
        private void SetInitialConstraints()
        {
            // Null on the first call from AddSubViews; the check also lets the method replace a
            // set that is already applied.
            if (_startupConstraints != null)
            {
                View.RemoveConstraints(_startupConstraints);
            }

            _startupConstraints = new[]
            {
                NSLayoutConstraint.Create( _appImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, multiplier: 1, constant: 30),
                NSLayoutConstraint.Create( _appImageView, NSLayoutAttribute.Width,  NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, multiplier: 1, constant: 160),
                NSLayoutConstraint.Create( _appImageView, NSLayoutAttribute.Top,    NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, multiplier: 1, constant: 72),
                NSLayoutConstraint.Create( _appImageView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, multiplier: 1, constant: 0),

                NSLayoutConstraint.Create( _loadingAppTextField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _appImageView, NSLayoutAttribute.Bottom, multiplier: 1, constant: 60),
                NSLayoutConstraint.Create( _loadingAppTextField, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, multiplier: 1, constant: 0),

                NSLayoutConstraint.Create( _startupProgressView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, multiplier: 1, constant: 8 ),
                NSLayoutConstraint.Create( _startupProgressView, NSLayoutAttribute.Width,  NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, multiplier: 1, constant: 224),
                NSLayoutConstraint.Create( _startupProgressView, NSLayoutAttribute.Top,    NSLayoutRelation.Equal, _loadingAppTextField, NSLayoutAttribute.Bottom, multiplier: 1, constant: 16 ),
                NSLayoutConstraint.Create( _startupProgressView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, multiplier: 1, constant: 0),

            };

            View.AddConstraints(_startupConstraints);
        }

        /// <summary>
        /// Views and subscriptions are released only when disposing is true, but the fields are
        /// reset on both paths before the base class runs its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _appImageView?.Dispose();
                _greetingMessageTextField?.Dispose();
                _startupProgressView?.Dispose();
                _scope?.Dispose();
            }
            _appImageView = null!;
            _greetingMessageTextField = null!;
            _startupProgressView = null!;
            _scope = null;

            base.Dispose(disposing);
        }
    }
}
