using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics.Xray.models;
using Amazon.CloudDrive.Helpers;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    /// <summary>
    /// Produces one report entry: the customer's settings that matter for support.
    /// </summary>
    public sealed class SettingsReport : IXrayReport
    {
        private readonly ICustomerSettings _customerSettings;

        public SettingsReport(ICustomerSettings customerSettings)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }

        public Task<IEnumerable<JObject>> CreateReportData()
        {
            // Only these settings go into the report; a setting added to it needs a model property
            // and a line here.
            var model = new CustomerSettingsReportModel
            {
                AppMode = _customerSettings.AppMode,
                ExcludeNewCloudFolders = _customerSettings.ExcludeNewCloudFolders,
                IsGetChangesInStuckState = _customerSettings.IsGetChangesInStuckState,
                SatisfiedConditonalEventHandlers = _customerSettings.SatisfiedConditonalEventHandlers,
                LastShownOverQuotaNotificationTime = _customerSettings.LastShownOverQuotaNotificationTime
            };

            // The reporter's shared serializer is used, so names and formats match the other
            // entries.
            return Task.FromResult<IEnumerable<JObject>>(JObject.FromObject(model, XrayReporter.DefaultJsonSerializer).FromSingle());
        }
    }
}
