using Amazon.CloudDrive.Services.FileSystem;
using System;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to hide the unconnected drive window.
/// </summary>
public sealed class HideAutoConnectWindowIntent : UserIntentEvent
{
    /// <summary>
    /// The path is required and cannot be changed after construction. An empty string is still
    /// accepted.
    /// </summary>
    public HideAutoConnectWindowIntent(string path)
    {
        Path = path ?? throw new ArgumentNullException(nameof(path));
    }

    /// <summary>
    /// Gets the path to the drive which we want to hide the auto connect window.
    /// </summary>
    public string Path { get; }
}
