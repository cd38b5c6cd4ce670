/*
 * Mac login step: shows the login window on the main queue, waits for the sign-in flow to finish,
 * then checks the account status. ShowAuthPortal links the main-queue UI work to its caller
 * through a TaskCompletionSource, which is completed once LoginCompletion returns. The shared
 * _authenticated flag tells the window's close handler whether a close means the customer gave up.
 * It is reset when validation fails, so a later close counts as a cancellation again. The window
 * controller is reused across attempts and released only after a valid account.
 */
using Amazon.Auth.Map;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.StartupTasks;
using CoreFoundation;
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Login
{
    public class MacLoginTask : LoginTask
    {
        private bool _authenticated;
        private readonly IEventService _eventService;
        private readonly Func<LoginWindowController> _loginWindowFactory;
        private LoginWindowController _loginWindowController;
        private IAccountStatusValidator _accountStatusValidator;
        private int _identifier;

        public MacLoginTask(
            [JetBrains.Annotations.NotNull] IAuthService authService,
            [JetBrains.Annotations.NotNull] IAppShutdown appShutdown,
            [JetBrains.Annotations.NotNull] Func<LoginWindowController> loginWindowFactory,
            [JetBrains.Annotations.NotNull] IObservable<Services.Events.ICloudDriveEvent> events,
            [JetBrains.Annotations.NotNull] IEventService eventService,
            [JetBrains.Annotations.NotNull] IAccountStatusValidator accountStatusValidator)
            : base(authService, appShutdown, events, accountStatusValidator)
        {
            // A per-instance number that pairs the window open and close events this task
            // publishes.
            this._identifier = Guid.NewGuid().GetHashCode();
            this._loginWindowFactory = loginWindowFactory;
            this._eventService = eventService;
            this._accountStatusValidator = accountStatusValidator;
        }



        protected override async Task<bool> ShowAuthPortal(ShowAuthPortalEventArgs e)
        {
            var loginCompletionTask = new TaskCompletionSource<AuthPortalResult>();

            DispatchQueue.MainQueue.DispatchAsync(async () =>
            {
                if (_loginWindowController == null)
                {
                    _loginWindowController = _loginWindowFactory();
                }
                // Refresh builds the views and the policy delegate LoginCompletion awaits, for a new window too.
                _loginWindowController.Refresh();

                _eventService.Publish(new UI.WindowOpenEvent(_identifier));

                _loginWindowController.ShowWindow(null);
                _loginWindowController.Window.MakeKeyWindow();
                _loginWindowController.Window.Center();
                App.AddBusinessMetric(Diagnostics.BusinessMetrics.LoginScreenOpen);
                App.AddHealthMetric(HealthMetrics.WindowOpened.Login);

                // A close before LoginCompletion finishes leaves _authenticated false, so it is
                // reported as the customer closing the window.
                _loginWindowController.Window.WillClose += (sender, args) =>
                {
                    if (!_authenticated)
                    {
                        CustomerClosedWindow();
                    }
                };

                var loginCompletion = await _loginWindowController.LoginCompletion();

                _authenticated = true;
                loginCompletionTask.TrySetResult(loginCompletion);
            });

            // Result blocks the calling thread until the main-queue block sets the outcome.
            var authAttempt = loginCompletionTask.Task.Result;
            e.SetHandled(authAttempt);

            _eventService.Publish(new UI.WindowCloseEvent(_identifier));

            // The portal outcome is passed on before validation runs, and the return value reports
            // only whether the account is valid.
            var validationStatus = await _accountStatusValidator.ValidateAccountStatus();
            var validAccount = _accountStatusValidator.IsAccountValid(validationStatus);
            if (validAccount)
            {
                // With a valid account the window is closed and its controller dropped, so the
                // next call creates a new one from the factory.
                DispatchQueue.MainQueue.DispatchAsync(() =>
                {
                    _loginWindowController.Close();
                    _loginWindowController = null;
                });
            }
            else
            {
                DispatchQueue.MainQueue.DispatchAsync(() =>
                {
                    _authenticated = false;
                });
            }
            return validAccount;
        }
    }
}
