using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow;
using Serilog;
using Splat;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    /// <summary>
    /// Controller for About Window.
    /// </summary>
    public class AboutViewController : NSViewController
    {
        /// <summary>
        /// Gets or sets a value indicating whether the view controller is in the process of closing.
        /// </summary>
        public bool ViewClosing { get; set; }

        private CompositeDisposable _scope;        
        private readonly DriveWindowViewModel _driveWindowViewModel;
        private bool _sendingLogs;
        private readonly bool _enableAboutViewSimplification;

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutViewController"/> class.
        /// </summary>
        /// <param name="viewModel">The view model associated with the view controller.</param>
        /// <exception cref="ArgumentNullException">Thrown when the viewModel parameter is null.</exception>
        public AboutViewController(AboutViewModel viewModel)
        {
            _ = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            _driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            // The flag is read once here, so the layout and its wiring stay fixed for this
            // controller's lifetime even if the view model value changes later.
            _enableAboutViewSimplification = _driveWindowViewModel.EnableAboutViewSimplification;

            if (_enableAboutViewSimplification)
            {
                // The view type chosen here must match the View or ViewSimplification cast used
                // later, or that cast throws InvalidCastException.
                base.View = new AboutViewSimplification(viewModel);
            }
            else
            {
                base.View = new AboutView(viewModel);
            }

            // Setting CornerRadius through Layer assumes the view has a backing layer at this
            // point.
            base.View.Layer.CornerRadius = 12;
            base.View.SetBackgroundColor(UIExtensions.BackgroundColor);

            // Created before Initialize because every subscription made there is added to this
            // scope.
            _scope = new CompositeDisposable();
            Initialize();
        }

        /// <summary>
        /// Initializes the event handlers for the associated view.
        /// </summary>
        /// <remarks>
        /// This method sets up the necessary event wiring for the view interactions. It should be called once
        /// after the view has been instantiated and before performing any interactions with the view.
        /// If the initialization is not done correctly, it can lead to incorrect or no handling of user interactions.
        /// </remarks>
        protected void Initialize()
        {
            // Only one set of handlers is wired, matching the view built in the constructor.
            if (_enableAboutViewSimplification)
            {
                WireEventsSimplification();

                return;
            }

            WireEvents();            
        }

        private void WireEventsSimplification()
        {
            ViewSimplification.CloseButton.Subscribe(_ => UIExtensions.CreateCommand<Commands.CloseAboutWindowCommand>().Execute(null)).WithScope(_scope);
            ViewSimplification.TermsOfUseLink.Subscribe(_ => UIExtensions.CreateCommand<Commands.LaunchCloudDriveTermsOfUseLinkCommand>().Execute(null)).WithScope(_scope);
            ViewSimplification.PrivacyNoticeLink.Subscribe(_ => UIExtensions.CreateCommand<Commands.LaunchCloudDriveLinkCommand>().Execute(CloudDriveLink.PrivacyNotice)).WithScope(_scope);
            ViewSimplification.ThirdPartyLicenesLink.Subscribe(_ => UIExtensions.CreateCommand<Commands.LaunchCloudDriveLinkCommand>().Execute(CloudDriveLink.ThirdPartyLicenses)).WithScope(_scope);
            ViewSimplification.SendLogsButton.Subscribe(_ => ExecuteSendLogsCommandSimplificationAsync()).WithScope(_scope);
        }

        private void WireEvents()
        {
            // close About View link
            View.CloseButton.Subscribe(_ =>
            {
                UIExtensions.CreateCommand<Commands.CloseAboutWindowCommand>().Execute(null);
            }).WithScope(_scope);

            // launch Terms of Use link
            View.TermsOfUseLink.Subscribe(_ =>
            {
                UIExtensions.CreateCommand<Commands.LaunchCloudDriveTermsOfUseLinkCommand>().Execute(null);
            }).WithScope(_scope);

            // launch Privacy Notice link
            View.PrivacyNoticeLink.Subscribe(_ =>
            {
                UIExtensions.CreateCommand<Commands.LaunchCloudDriveLinkCommand>().Execute(CloudDriveLink.PrivacyNotice);
            }).WithScope(_scope);

            // launch Third Party Licenses page
            View.ThirdPartyLicenesLink.Subscribe(_ =>
            {
                UIExtensions.CreateCommand<Commands.LaunchCloudDriveLinkCommand>().Execute(CloudDriveLink.ThirdPartyLicenses);
            }).WithScope(_scope);

            View.SendLogsButton.Subscribe(_ => ExecuteSendLogsCommandAsync()).WithScope(_scope);
        }

        /// <summary>
        /// async void so it can be started from a Subscribe callback; the finally always resets the
        /// flag, so a later click can send again even when the command throws.
        /// </summary>
        private async void ExecuteSendLogsCommandAsync()
        {
            // A click while a send is in flight is ignored, so at most one send runs at a time;
            // both layouts share this flag.
            if (_sendingLogs)
            {
                return;
            }

            _sendingLogs = true;
            View?.ToggleSpinner(true);

            try
            {
                var sendLogCommand = (Commands.SendLogsCommand)UIExtensions.CreateCommand<Commands.SendLogsCommand>();
                await sendLogCommand.ExecuteAsync();
                // The spinner is hidden only after a send that completes; if the controller was
                // disposed meanwhile, ObjectDisposedException skips this and is swallowed.
                View?.ToggleSpinner(false);
            }
            catch (ObjectDisposedException) {}
            finally
            {
                _sendingLogs = false;
            }
        }

        /// <summary>
        /// Same flow as ExecuteSendLogsCommandAsync, but drives the spinner on the simplified view.
        /// </summary>
        private async void ExecuteSendLogsCommandSimplificationAsync()
        {
            if (_sendingLogs)
            {
                return;
            }

            _sendingLogs = true;
            ViewSimplification?.ToggleSpinner(true);

            try
            {
                var sendLogCommand = (Commands.SendLogsCommand)UIExtensions.CreateCommand<Commands.SendLogsCommand>();
                await sendLogCommand.ExecuteAsync();
                ViewSimplification?.ToggleSpinner(false);
            }
            catch (ObjectDisposedException) {}
            finally
            {
                _sendingLogs = false;
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the scope first removes the button subscriptions before the view they
                // observe is disposed.
                _scope.Dispose();
                // Disposes through the accessor that matches the constructed view type, so the
                // cast cannot fail.
                if (_enableAboutViewSimplification)
                {
                    ViewSimplification?.Dispose();
                }
                else
                {
                    View?.Dispose();
                }
                
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the casted NSView instance as an AboutView
        /// </summary>
        private new AboutView View => (AboutView)base.View;

        /// <summary>
        /// Gets the casted NSView instance as an AboutViewSimplification
        /// </summary>
        private AboutViewSimplification ViewSimplification => (AboutViewSimplification)base.View;
    }
}
