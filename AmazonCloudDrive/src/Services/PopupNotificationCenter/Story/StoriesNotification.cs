/*
 * Notification for one or more stories, shown as a delighter outside the status popup. It can't be
 * dismissed, and several may be live at once. It never auto elapses, even when given an
 * expiration. CreateIntent opens a specific story's link when given a StoryInfo, and the general
 * Stories link otherwise. JSON reading goes through StoriesNotificationJsonConverter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Story
{
    [ExcludeFromCodeCoverage]
    [JsonConverter(typeof(StoriesNotificationJsonConverter))]
    public class StoriesNotification : NotificationBase
    {
        public StoriesNotification(
            [JetBrains.Annotations.NotNull] IEnumerable<StoryInfo> storyInfos,
            [CanBeNull] DateTimeOffset? expiration,
            string id = null)
            : base(NotificationType.Story, expiration, id)
        {
            if (storyInfos == null)
                throw new ArgumentNullException(nameof(storyInfos));

            StoryInfos = storyInfos;
        }

        public StoriesNotification(
            [JetBrains.Annotations.NotNull] StoryInfo storyInfo,
            [CanBeNull] DateTimeOffset? expiration,
            string id = null)
            : base(NotificationType.Story, expiration, id)
        {
            if (storyInfo == null)
                throw new ArgumentNullException(nameof(storyInfo));

            // StoryInfos is a get-only property that only the constructors set, so it is still
            // null here and this always takes the FromSingle branch with the given story.
            StoryInfos = StoryInfos == null ? storyInfo.FromSingle() :
                StoryInfos.Concat(storyInfo.FromSingle());
        }

        public override bool IsDismissible => false;

        public override bool IsDelighter => true;

        public override bool AllowMultiple => true;

        /// <summary>
        /// Because of this override, Publish marks the notification read immediately and raises no
        /// unread event.
        /// </summary>
        public override bool IsForStatusPopup => false;

        /// <summary>
        /// Overrides the base rule, so Publish schedules no timer even when Expiration is set.
        /// </summary>
        public override bool CanAutoElapse => false;

        [CanBeNull]
        public IEnumerable<StoryInfo> StoryInfos { get; }

        public override UserIntentEvent CreateIntent([CanBeNull] object parameter)
        {
            // Any parameter that is not a StoryInfo, including null, falls through to the general
            // Stories link.
            var storyInfo = parameter as StoryInfo;
            if (storyInfo != null)
                return new LaunchCloudDriveLinkIntent(CloudDriveLink.GetStoryLink(storyInfo)) ??
                    throw new InvalidOperationException("intent");

            var intent = new LaunchCloudDriveLinkIntent(CloudDriveLink.Stories);
            if (intent == null)
                throw new InvalidOperationException("intent");

            return intent;
        }
    }
}
