/*
 * Handles URLs routed to the "installer" handler. Only the "quit" event shuts the app down and
 * records a health metric, and the result is produced synchronously.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure.Url.Handlers
{
    public class InstallerUrlHandler : IUrlHandler
    {
        private const string HandlerName = "installer"; 
        private readonly IAppShutdown _appShutdown;
        
        [ExcludeFromCodeCoverage]
        public InstallerUrlHandler(IAppShutdown appShutdown)
        {
            _appShutdown = appShutdown ?? throw new ArgumentNullException("appShutdown");
        }

        [ExcludeFromCodeCoverage]
        public string Name => HandlerName;

        public Task<bool> Execute(PhotosRequest request)
        {
            if (request == null) {
                throw new ArgumentNullException("request");
            }

            var success = false;

            // The comparison is exact and case-sensitive. Any other event name leaves success
            // false and has no side effect.
            if (request.EventName == "quit") { 
                _appShutdown.Quit();
                success = true;
                // The metric is recorded only after Quit has been called.
                App.AddHealthMetric(HealthMetrics.InstallerUrlHandler.Quit, 1);
            }

            return Task.FromResult(success);
        }
    }
}
