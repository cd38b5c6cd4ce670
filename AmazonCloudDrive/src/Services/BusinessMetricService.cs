/*
 * Turns business metric requests into BusinessMetricEvent objects and sends each one down a fixed
 * path. The event is written to the app logger, announced as a FeedbackRequestEvent on the event
 * service, and stored in the metrics database when App.WriteMetricsToDatabase is set. Both public
 * overloads stamp the event with App.Info, App.Environment and the current customer before handing
 * it to the shared core method.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Amazon.CloudDrive.Database.Metrics;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.Services.Weblab;
using Serilog.Events;

namespace Amazon.CloudDrive.Services
{
    [UsedImplicitly]
    public class BusinessMetricService : IBusinessMetricService
    {
        private readonly Serilog.ILogger _logger;
        private readonly IEventService _eventService;
        private readonly IMetricsDatabase _metricsDatabase;
        /// <summary>
        /// Read on every metric. When TryInvoke yields null, the UnknownCustomer placeholder is
        /// used instead, so metrics can be recorded before a customer is known.
        /// </summary>
        private readonly Mutable<ICustomerInfo> _customerInfo;

        public BusinessMetricService(Serilog.ILogger logger, IEventService eventService, IMetricsDatabase metricsDatabase, Mutable<ICustomerInfo> customerInfo)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _metricsDatabase = metricsDatabase ?? throw new ArgumentNullException(nameof(metricsDatabase));
            _customerInfo = customerInfo ?? throw new ArgumentNullException(nameof(customerInfo));
        }

        public void AddBusinessMetric(BusinessMetrics eventName, long eventCount = 1, string? eventTag = null, string? pageName = null, LogEventLevel level = LogEventLevel.Information, string? status = null)
        {
            var businessData = App.Info;
            var environment = App.Environment;
            var currentCustomer = ResolveCustomerInfo();

            var metric = BusinessMetricEvent.Fire(
                currentCustomer,
                eventName,
                businessData,
                environment,
                eventCount,
                eventTag,
                pageName,
                level,
                status
            );

            AddBusinessMetricCore(metric);
        }

        public void AddBusinessMetric(IDictionary<BusinessMetricFields, object> fields, LogEventLevel level = LogEventLevel.Information)
        {
            // Only the dictionary itself is checked. Its contents go to BusinessMetricEvent.Fire
            // as given.
            if (fields == null) throw new ArgumentNullException(nameof(fields));

            var businessData = App.Info;
            var environment = App.Environment;
            var currentCustomer = ResolveCustomerInfo();

            var metric = BusinessMetricEvent.Fire(
                currentCustomer,
                fields,
                businessData,
                environment,
                level
            );

            AddBusinessMetricCore(metric);
        }

        /// <summary>
        /// Observers see these steps in order: the log entry is written first, feedback subscribers
        /// hear of the metric next, and the database write comes last.
        /// </summary>
        private void AddBusinessMetricCore(BusinessMetricEvent metric)
        {
            App.Logger.Write(metric);
            // The feedback request is published for every metric, whether or not the database
            // write below happens.
            TriggerFeedbackRequest(metric);

            if (App.WriteMetricsToDatabase)
            {
                _metricsDatabase.AddBusinessMetric(metric.Fields);
            }
        }

        private void TriggerFeedbackRequest(BusinessMetricEvent metric)
        {
            metric.Fields.TryGetValue(BusinessMetricFields.EVENT_NAME, out var eventName);
            metric.Fields.TryGetValue(BusinessMetricFields.PAGE_NAME, out var pageName);
            metric.Fields.TryGetValue(BusinessMetricFields.EVENT_TAG, out var tag);
            // A missing field comes back as null and joins as empty text. For example, an event
            // name Upload with tag Start and no page name gives Upload__Start.
            var metricName = string.Join("_", eventName, pageName, tag);

            _eventService.Publish(new FeedbackRequestEvent(metricName));
        }

        private ICustomerInfo ResolveCustomerInfo()
        {
            return _customerInfo.TryInvoke() ?? CustomerInfo.UnknownCustomer;
        }
    }
}
