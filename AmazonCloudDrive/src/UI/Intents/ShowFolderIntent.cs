using System;
using Amazon.CloudDrive.Diagnostics;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to view the content of a folder.
/// </summary>
public class ShowFolderIntent : UserIntentEvent
{
    public ShowFolderIntent()
    {
    }

    /// <summary>
    /// The path is required when built here. The metric defaults to SelectiveSyncLocal when the
    /// caller gives none.
    /// </summary>
    public ShowFolderIntent(string path, BusinessMetrics metric = BusinessMetrics.SelectiveSyncLocal)
    {
        Path = path ?? throw new ArgumentNullException(nameof(path));
        Metric = metric;
    }

    public string Path { get; set; }

    public BusinessMetrics Metric { get; set; }
}
