/*
 * Delighter notification for a this-day memory, holding a ThisDayInfo and, optionally, a calendar
 * map keyed by DateTimeOffset. It can't be dismissed, and only one may be live at a time. It keeps
 * the base status-popup and auto-elapse rules, so an expiration makes Publish schedule its
 * removal. CreateIntent needs an int parameter for the link.
 */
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
        public ThisDayNotification(ThisDayInfo thisDayInfo, [CanBeNull] DateTimeOffset? expiration, string id = null)
            : base(NotificationType.ThisDay, expiration, id)
        {
            ThisDayInfo = thisDayInfo;
        }

        public ThisDayNotification(ThisDayInfo thisDayInfo, Dictionary<DateTimeOffset, ThisDayInfo> calendarViewInfo,
            [CanBeNull] DateTimeOffset? expiration, string id = null)
            : this(thisDayInfo, expiration, id)
        {
            CalendarViewInfo = calendarViewInfo;
        }

        /// <summary>
        /// Unlike the other notifications, both data properties can be replaced after construction.
        /// </summary>
        public ThisDayInfo ThisDayInfo { get; set; }

        /// <summary>
        /// Null when built through the first constructor.
        /// </summary>
        public Dictionary<DateTimeOffset, ThisDayInfo> CalendarViewInfo { get; set; }

        public override bool IsDismissible => false;

        public override bool IsDelighter => true;

        public override bool AllowMultiple => false;
        
        public override UserIntentEvent CreateIntent(object parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            // The parameter is unboxed with a cast, so it must be a boxed int, or
            // InvalidCastException is thrown.
            var intent = new LaunchCloudDriveLinkIntent(CloudDriveLink.GetThisDayLink((int)parameter));
            if (intent == null)
                throw new InvalidOperationException(nameof(intent));

            return intent;
        }
    }
}
