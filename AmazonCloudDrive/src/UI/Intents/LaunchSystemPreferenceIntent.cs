using System;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating we should launch a preference within the path specified
/// </summary>
public class LaunchSystemPreferenceIntent : UserIntentEvent
{
    /// <summary>
    /// Only null is rejected. The path is kept unchanged, without validation.
    /// </summary>
    public LaunchSystemPreferenceIntent(string urlPath)
    {
        UrlPath = urlPath ?? throw new ArgumentNullException(nameof(urlPath));
    }

    public string UrlPath { get; private set; }
}
