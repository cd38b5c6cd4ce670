/*
 * Signs the customer in at startup by renewing the access token and passing any request to show
 * the sign-in portal to the subclass's ShowAuthPortal. It repeats after a sign-out until a portal
 * attempt succeeds or no portal is needed. It then records sign-in dwell time and waits for the
 * first customer settings event to report a login success metric. Subclasses supply the portal UI
 * and call CustomerClosedWindow when the customer abandons it.
 */
using Amazon.CloudDrive.Diagnostics;
using System.Diagnostics;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive.StartupTasks
{
    public abstract class LoginTask : StartupTask
    {
        private readonly IAuthService _authService;
        private readonly IAppShutdown _appShutdown;
        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly IAccountStatusValidator _accountStatusValidator;
        /// <summary>
        /// Holds the settings-event subscription from InternalRun until AddCustomerLoginMetric
        /// disposes it.
        /// </summary>
        private IDisposable? _subscription;

        protected LoginTask(IAuthService authService, IAppShutdown appShutdown, IObservable<ICloudDriveEvent> events, IAccountStatusValidator accountStatusValidator)
        {
            _authService = authService;
            _appShutdown = appShutdown;
            _events = events;
            _accountStatusValidator = accountStatusValidator;
        }

        protected override async Task InternalRun(StartupContext args)
        {
            var stopwatch = Stopwatch.StartNew();
            var validAccountStatus = true;

            do
            {
                // A fresh completion source on each pass carries the portal result from the event
                // handler back to this loop.
                var tcs = new TaskCompletionSource<bool>();

                Action<ShowAuthPortalEventArgs> loginRetryHandler = async (ShowAuthPortalEventArgs e) =>
                {
                    validAccountStatus = false;
                    tcs.SetResult(await ShowAuthPortal(e));
                };

                // The portal subscription lives only while RenewAccessTokenAsync runs. Any portal
                // request raised in that time flags the context and starts ShowAuthPortal.
                using (_authService.ShowingAuthPortal.Do(obj =>
                       {
                           args.CustomerWasShownLoginWindow = true;
                       }).Subscribe(loginRetryHandler))
                {
                    await _authService.RenewAccessTokenAsync().ConfigureAwait(false);
                }

                // if window was not shown, therefore, we don't need to try to sign-in again - we are done already
                if (args.CustomerWasShownLoginWindow) {

                    // wait for a result from the sign in window
                    var renewResult = await tcs.Task;

                    validAccountStatus = renewResult;
                    // A failed portal sign-in signs the account out, and the loop renews the token
                    // again.
                    if(!validAccountStatus) {
                        await _accountStatusValidator.SignOut(false);
                    }
                }

            } while (!validAccountStatus);

            stopwatch.Stop();

            App.AddBusinessMetric(BusinessMetrics.SignInDwellTime, stopwatch.ElapsedMilliseconds, null, "sign-in");

            void OnCustomerSettingsAvailable(CustomerSettingsAvailableEvent o)
            {
                AddCustomerLoginMetric(args);
            }

            // The first CustomerSettingsAvailableEvent records the login metric, which then
            // disposes this subscription.
            _subscription = _events.OfType<CustomerSettingsAvailableEvent>().Subscribe(OnCustomerSettingsAvailable);
        }

        protected abstract Task<bool> ShowAuthPortal(ShowAuthPortalEventArgs e);

        protected void AddCustomerLoginMetric(StartupContext args)
        {
            // Success is counted only when the login window was shown, but the subscription is
            // disposed either way.
            if (args.CustomerWasShownLoginWindow)
            {
                App.AddBusinessMetric(BusinessMetrics.LoginSuccess, 1L);
                App.AddHealthMetric(HealthMetrics.Startup.LoginSuccess);
            }

            _subscription?.Dispose();
        }

        protected void CustomerClosedWindow()
        {
            App.AddHealthMetric(HealthMetrics.Startup.LoginAbandoned);
            App.AddBusinessMetric(BusinessMetrics.OnboardingAbandoned, 1L, null, "sign-in");

            _appShutdown.Quit();
        }
    }
}
