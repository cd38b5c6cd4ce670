/*
 * Makes business metric log events. Fire fills in the standard customer, session, client and
 * device fields, merges the caller's fields over them and stamps the time. The constructor turns
 * every field into a log property named after its enum value, behind a fixed template. The typed
 * Fields dictionary stays on the event, and the uploader's Parse rebuilds events through the same
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Serilog.Events;
using Serilog.Parsing;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// A business metric written through the logger: each field is also a log event property, so
    /// the business metric sink can write it to its file and the uploader can read it back.
    /// </summary>
    public class BusinessMetricEvent : LogEvent
    {
        /// <summary>
        /// Parsed once and shared by every event; the template holds only the event name token, and
        /// the values travel in the properties.
        /// </summary>
        private static readonly MessageTemplate Template = new MessageTemplateParser().Parse("{EVENT_NAME}");

        public BusinessMetricEvent(DateTimeOffset timestamp, LogEventLevel level, IDictionary<BusinessMetricFields, object> fields)
            : base(timestamp, level, null, Template,
                fields.Select(f => new LogEventProperty(f.Key.ToString(), new ScalarValue(f.Value))))
        {
            Fields = fields;
        }

        public IDictionary<BusinessMetricFields, object> Fields { get; }

        public static BusinessMetricEvent Fire(ICustomerInfo customer, BusinessMetrics eventName, IAppInfo appInfo, IEnvironment environment,
            long eventCount = 1, string eventTag = null, string pageName = null, LogEventLevel level = LogEventLevel.Information, string status = null)
        {
            // Name and count are always set, while tag, page and status are added only when given,
            // so a missing one is absent from the dictionary rather than null.
            var fields = new Dictionary<BusinessMetricFields, object>
            {
                [BusinessMetricFields.EVENT_NAME] = eventName.ToString(),
                [BusinessMetricFields.EVENT_COUNT] = eventCount,
            };
            if (eventTag != null) fields[BusinessMetricFields.EVENT_TAG] = eventTag;
            if (pageName != null) fields[BusinessMetricFields.PAGE_NAME] = pageName;
            if (status != null) fields[BusinessMetricFields.STATUS] = status;

            // The general overload adds the standard fields, and these values override them where
            // keys match.
            return Fire(customer, fields, appInfo, environment, level);
        }

        /// <summary>
        /// The customer, session, client and device fields are filled in; a field the caller gives
        /// wins over them.
        /// </summary>
        public static BusinessMetricEvent Fire(ICustomerInfo customer, IDictionary<BusinessMetricFields, object> fields, IAppInfo appInfo, IEnvironment environment,
            LogEventLevel level = LogEventLevel.Information)
        {
            // One reading of the clock gives the event timestamp and both the start and end
            // fields, so they agree; the text is invariant-culture and stops at whole seconds.
            var now = DateTimeOffset.UtcNow;
            var time = now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            var all = new Dictionary<BusinessMetricFields, object>
            {
                [BusinessMetricFields.CUSTOMER_ID] = customer?.CustomerId,
                [BusinessMetricFields.SESSION_ID] = App.SessionId,
                [BusinessMetricFields.START_DATETIME_UTC] = time,
                [BusinessMetricFields.END_DATETIME_UTC] = time,
                [BusinessMetricFields.CLIENT_ID] = appInfo.DeviceTypeId,
                [BusinessMetricFields.CLIENT_VERSION] = appInfo.Version,
                [BusinessMetricFields.CLIENT_TAG] = appInfo.InternalAppName,
                [BusinessMetricFields.DEVICE_PLATFORM] = environment.OS,
                [BusinessMetricFields.DEVICE_VERSION] = environment.OSVersion?.ToString(),
                [BusinessMetricFields.DEVICE_MODEL] = environment.OSModel,
                [BusinessMetricFields.DEVICE_SERIAL_NUMBER] = appInfo.DeviceSerialId,
            };
            foreach (var field in fields)
            {
                // The indexer overwrites, so a caller's field such as START_DATETIME_UTC replaces
                // the default one.
                all[field.Key] = field.Value;
            }

            return new BusinessMetricEvent(now, level, all);
        }
    }
}
