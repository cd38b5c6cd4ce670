using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Newtonsoft.Json;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay
{
    [ExcludeFromCodeCoverage]
    [JsonConverter(typeof(ThisDayNotificationJsonConverter))]
    public sealed class ThisDayNotification : NotificationBase
    {
        public ThisDayInfo ThisDayInfo { get; set; }

        public Dictionary<DateTimeOffset, ThisDayInfo> CalendarViewInfo { get; set; }

        public override bool IsDismissible => false;

        public override bool IsDelighter => true;

        public override bool AllowMultiple => false;
        
        public override UserIntentEvent CreateIntent(object parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            var intent = new LaunchCloudDriveLinkIntent(CloudDriveLink.GetThisDayLink((int)parameter));
            if (intent == null)
                throw new InvalidOperationException(nameof(intent));

            return intent;
        }
    }
}
