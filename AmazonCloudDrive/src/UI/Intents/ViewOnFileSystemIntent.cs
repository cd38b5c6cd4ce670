using System;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to view a on file system.
/// </summary>
public class ViewOnFileSystemIntent : UserIntentEvent
{
    public ViewOnFileSystemIntent()
    {
    }

    /// <summary>
    /// Only null is rejected. The private setter means the path cannot change after construction.
    /// </summary>
    public ViewOnFileSystemIntent(string path)
    {
        Path = path ?? throw new ArgumentNullException(nameof(path));
    }

    public string Path { get; private set; }
}
