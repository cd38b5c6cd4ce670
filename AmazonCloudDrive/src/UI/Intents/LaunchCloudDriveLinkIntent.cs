/*
 * Carries a link to open in a browser, plus an optional tag. The migration banner view model
 * passes its page name as that tag.
 */
using Amazon.CloudDrive.Helpers;
using System;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants <c>Link</c> to be launched in a browser.
/// </summary>
public class LaunchCloudDriveLinkIntent : UserIntentEvent
{
    public LaunchCloudDriveLinkIntent()
    {
    }

    public LaunchCloudDriveLinkIntent(CloudDriveLink link)
    {
        Link = link ?? throw new ArgumentNullException(nameof(link));
    }

    public LaunchCloudDriveLinkIntent(CloudDriveLink link, string eventTag)
    {
        Link = link ?? throw new ArgumentNullException(nameof(link));
        // EventTag stays null with the one-argument constructor, but passing null explicitly to
        // this overload throws.
        EventTag = eventTag ?? throw new ArgumentNullException(nameof(eventTag));
    }

    public CloudDriveLink Link { get; private set; }
    
    [CanBeNull]
    public string EventTag { get; private set; }
}
