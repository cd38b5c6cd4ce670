/*
 * Reacts to an invalid refresh token by clearing the startup status, deleting stored tokens and
 * asking the app to restart, in that order. Every path completes synchronously and reports true.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Threading.Tasks;
    using Amazon.Auth.Map;

    /// <summary>
    ///     Removes all stored tokens and restarts the app.
    /// </summary>
    public class AppRestartInvalidRefreshTokenHandler : IInvalidRefreshTokenHandler
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly IAppRestart _appRestart;
        private readonly IAppStartup _appStartup;

        public AppRestartInvalidRefreshTokenHandler(ITokenProvider tokenProvider, IAppRestart appRestart, IAppStartup appStartup)
        {
            if (tokenProvider == null)
            {
                throw new ArgumentNullException(nameof(tokenProvider), "[NullGuard] tokenProvider is null.");
            }

            if (appRestart == null)
            {
                throw new ArgumentNullException(nameof(appRestart), "[NullGuard] appRestart is null.");
            }

            if (appStartup == null)
            {
                throw new ArgumentNullException(nameof(appStartup), "[NullGuard] appStartup is null.");
            }

            _tokenProvider = tokenProvider;
            _appRestart = appRestart;
            _appStartup = appStartup;
        }

        public Task<bool> Handle()
        {
            // While the app is shutting down nothing is cleared or restarted, yet true is still
            // returned.
            if (App.ShuttingDown)
            {
                return Task.FromResult(true);
            }

            // All three steps run on the caller's thread before the completed task is returned; a
            // throw from any step leaves the later steps undone and surfaces as a direct
            // exception, not a faulted task.
            _appStartup.SetApplicationStartupStatus(false);
            _tokenProvider.RemoveStoredTokens();
            _appRestart.Restart();

            return Task.FromResult(true);
        }
    }
}
