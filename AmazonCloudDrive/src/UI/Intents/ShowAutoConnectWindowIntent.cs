using Amazon.CloudDrive.Services.FileSystem;
using System;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to show unconnected drive window for a given drive as per param <c>driveDetails</c>.
/// </summary>
public class ShowAutoConnectWindowIntent : UserIntentEvent
{
    /// <summary>
    /// Drive details are required and cannot be changed after construction, so every instance names
    /// a drive.
    /// </summary>
    public ShowAutoConnectWindowIntent(DriveDetails driveDetails)
    {
        DriveDetails = driveDetails ?? throw new ArgumentNullException(nameof(driveDetails));
    }

    /// <summary>
    /// Gets the drive details.
    /// </summary>
    public DriveDetails DriveDetails { get; }
}
