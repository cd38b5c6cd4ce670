using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// When the Auth service tries to show the sign-in window again after
    /// we have already serialized the refresh token to disk, we should restart
    /// the app completely. This is because the sign-in window is only shown when
    /// we have incorrect or bad tokens, and those tokens are serialized at this point
    /// </summary>
    public class AppRestartAuthPortalWindow : IAuthPortalWindow
    {
        private readonly IAppRestart _appRestart;
        private readonly ILogger _logger;

        public AppRestartAuthPortalWindow(IAppRestart appRestart, ILogger logger)
        {
            if (appRestart == null)
            {
                throw new ArgumentNullException("appRestart");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _appRestart = appRestart;
            _logger = logger;
        }
        /// <summary>
        /// Any request to show the sign-in window restarts the whole app instead of prompting,
        /// logged as fatal because the stored tokens are already bad at this point.
        /// </summary>
        public Task<AuthPortalResult> ShowAuthPortal()
        {
            _logger.Fatal("Auth service is requesting that auth window be shown after application has already successfully authorized.");

            _appRestart.Restart();

            // Returns a default result straight away; callers get no real sign-in outcome since
            // the app is going down.
            return Task.FromResult(default(AuthPortalResult));
        }
    }
}
