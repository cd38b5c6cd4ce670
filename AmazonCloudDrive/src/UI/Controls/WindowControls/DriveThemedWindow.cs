/*
 * Provides a window type with fixed collection behavior and a hidden title, plus a controller that
 * loads it from the DriveThemedWindow nib. The controller places a custom titlebar accessory sized
 * to the window's title bar. After the nib loads, it sets the style to titled, builds the
 * accessory from Title, and listens for resize, miniaturize and deminiaturize notifications. Each
 * of these recomputes the title bar size and pushes it to the accessory.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.Controls.WindowControls
{
    [Register(nameof(DriveThemedWindow))]
    public class DriveThemedWindow : NSWindow
    {
        public DriveThemedWindow(NativeHandle handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public DriveThemedWindow(NSCoder coder) : base (coder)
        {
            if (coder == null)
            {
                throw new ArgumentNullException("coder", "[NullGuard] coder is null.");
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        /// <summary>
        /// Reads of these two properties always return default collection behavior and a hidden
        /// title.
        /// </summary>
        public override NSWindowCollectionBehavior CollectionBehavior
        {
            get => NSWindowCollectionBehavior.Default;
        }

        public override NSWindowTitleVisibility TitleVisibility
        {
            get => NSWindowTitleVisibility.Hidden;
        }
    }

    [Register(nameof(DriveThemedWindowController))]
    public class DriveThemedWindowController : NSWindowController
    {
        private const NSWindowStyle DefaultStyleMask = NSWindowStyle.Titled;

        private DriveTitlebarAccessoryViewController _titleBarAccessoryController;

        /// <summary>
        /// Read once, in SetupTitleBar, so it must be set before WindowDidLoad runs to appear in
        /// the accessory.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public NSColor TitleColor { get; set; } = UIExtensions.PrimaryTextColor;

        public DriveThemedWindowController(IntPtr handle) : base(handle)
        {
        }

        public DriveThemedWindowController() : base("DriveThemedWindow")
        {
        }

        /// <summary>
        /// The setter ORs the value into the current mask, so it can add style bits but cannot
        /// clear any.
        /// </summary>
        public NSWindowStyle WindowStyle
        {
            get => Window.StyleMask;
            set
            {
                Window.StyleMask |= value;
                Window.DisplayIfNeeded();
            }
        }

        private event EventHandler<NSNotificationEventArgs> WindowSizeChanged;
        /// <summary>
        /// This CGSize struct is shared by SetupTitleBar and the size handler, and its fields are
        /// overwritten in place on each recompute.
        /// </summary>
        private CGSize _windowTitleFrame = CGSize.Empty;

        /// <summary>
        /// A typed view of the base window. It is null when the loaded window is not a
        /// DriveThemedWindow.
        /// </summary>
        public new DriveThemedWindow Window => base.Window as DriveThemedWindow;

        /// <summary>
        /// The given size also becomes the minimum size, so the user cannot shrink the window below
        /// it.
        /// </summary>
        public CGRect WindowFrame
        {
            set
            {
                Window.SetFrame(value, true);
                Window.MinSize = value.Size;
                Window.Center();
            }
        }

        public NSColor BackgroundColor
        {
            set
            {
                Window.BackgroundColor = value;
                Window.DisplayIfNeeded();
            }
        }

        public override void AwakeFromNib()
        {
            // Resets the style to titled only before the base runs. WindowStyle can add bits
            // afterwards.
            Window.StyleMask = DefaultStyleMask;
            base.AwakeFromNib();
        }

        public override void WindowDidLoad()
        {
            // The title bar is set up before the resize handler is attached, because the handler
            // writes to the accessory controller that SetupTitleBar creates.
            SetupTitleBar();
            ObserveWindowResizeEvents();
            base.WindowDidLoad();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _titleBarAccessoryController?.Dispose();
            }

            // This cleanup and the detaching of the handler run whether or not disposing is true.
            if (Window != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(Window);
            }

            WindowSizeChanged -= DriveThemedWindowController_WindowSizeChanged;
            _titleBarAccessoryController = null;

            base.Dispose(disposing);
        }

        private void ObserveWindowResizeEvents()
        {
            WindowSizeChanged += DriveThemedWindowController_WindowSizeChanged;
            NSWindow.Notifications.ObserveDidResize(Window, WindowSizeChanged);
            NSWindow.Notifications.ObserveDidMiniaturize(Window, WindowSizeChanged);
            NSWindow.Notifications.ObserveDidDeminiaturize(Window, WindowSizeChanged);
        }

        private void SetupTitleBar()
        {
            _windowTitleFrame.Width = Window.Frame.Width;
            // The title bar height is the gap between the content view's superview and the content
            // view. For example, a 500-high frame view over a 472-high content view gives 28.
            _windowTitleFrame.Height = Window.ContentView.Superview.Frame.Height - Window.ContentView.Frame.Height;

            _titleBarAccessoryController = new DriveTitlebarAccessoryViewController(_windowTitleFrame, Title);

            for (int i = 0; i < Window.TitlebarAccessoryViewControllers.Length; i++)
            {
                Window.RemoveTitlebarAccessoryViewControllerAtIndex(i);
            }

            // The accessory receives the width and height computed above together with Title.
            Window.AddTitlebarAccessoryViewController(_titleBarAccessoryController);
        }

        /// <summary>
        /// Any exception while resizing the title bar is swallowed and recorded as a health metric.
        /// </summary>
        private void DriveThemedWindowController_WindowSizeChanged(object sender, NSNotificationEventArgs arg)
        {
            try
            {
                if (Window == null)
                {
                    return;
                }

                _windowTitleFrame.Width = Window.Frame.Width;
                _windowTitleFrame.Height = Window.ContentView.Superview.Frame.Height - Window.ContentView.Frame.Height;

                _titleBarAccessoryController.WindowTitleFrameSize = _windowTitleFrame;
            }
            catch (Exception)
            {
                App.AddHealthMetric(HealthMetrics.WindowError.TitleBarResize);
            }
        }

    }
}
