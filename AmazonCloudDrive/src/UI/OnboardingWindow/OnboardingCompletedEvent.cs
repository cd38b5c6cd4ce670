/*
 * Empty event type implementing ICloudDriveEvent; it carries no data, so only its type conveys
 * meaning.
 */
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.OnboardingWindow;

public class OnboardingCompletedEvent : ICloudDriveEvent
{
}
