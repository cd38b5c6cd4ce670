/*
 * Parses incoming URLs with PhotosRequest and sends each one to the handler registered under its
 * host name, recording one health metric for each outcome: bad request, success, event not found,
 * error or handler not found.
 */
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure.Url.Handlers;
using NullGuard;
using Serilog;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Infrastructure.Url
{
    public class UrlRouter : IUrlRouter
    {
        private readonly ILogger _logger;
        private readonly IDictionary<string, IUrlHandler> _handlerMap;

        public UrlRouter(ILogger logger, IEnumerable<IUrlHandler> handlers)
        {
            _logger = logger;
            // ToDictionary throws if two handlers share a Name; lookups use the default
            // case-sensitive comparer, and parsed handler names are lowercase.
            _handlerMap = handlers.ToDictionary(h => h.Name);
        }

        public async Task Route(string url)
        {
            var request = PhotosRequest.FromURL(url);
            if (request == null)
            {
                _logger.Warning($"UrlRouter failed to parse request for '{url}'");
                App.AddHealthMetric(HealthMetrics.UrlRouter.BadRequest);
                return;
            }

            // Handler exceptions are caught and logged here, so Route does not throw because of a
            // handler.
            if (_handlerMap.TryGetValue(request.HandlerName, out var handler))
            {
                try
                {
                    if (await handler.Execute(request).ConfigureAwait(false))
                    {
                        App.AddHealthMetric(HealthMetrics.UrlRouter.Success);
                        return;
                    }

                    // A false result from Execute means the handler did not handle the event,
                    // which is recorded as EventNotFound.
                    _logger.Warning($"{handler.GetType().Name} handler failed to handle event '{url}'");
                    App.AddHealthMetric(HealthMetrics.UrlRouter.EventNotFound);
                }
                catch (System.Exception e)
                {
                    _logger.Error(e, $"{handler.GetType().Name} handler errored when executing '{url}'");
                    App.AddHealthMetric(HealthMetrics.UrlRouter.Errored);
                }
                return;
            }

            _logger.Warning($"{nameof(UrlRouter)} could nto find handler for '{url}'");
            App.AddHealthMetric(HealthMetrics.UrlRouter.HandlerNotFound);
        }
    }
}
