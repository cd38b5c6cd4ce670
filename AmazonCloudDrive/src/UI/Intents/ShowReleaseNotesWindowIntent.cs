using JetBrains.Annotations;
using ReactiveUI;
using System;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating that the release notes window should be shown.  
/// </summary>
public class ShowReleaseNotesWindowIntent : UserIntentEvent
{
    /// <summary>
    /// Leaves Source null, which the CanBeNull attribute allows.
    /// </summary>
    public ShowReleaseNotesWindowIntent() { }

    /// <summary>
    /// Only null is rejected here. The property stays settable, so it can be set to null later.
    /// </summary>
    public ShowReleaseNotesWindowIntent(string source) { Source = source ?? throw new ArgumentNullException(nameof(source)); }

    [CanBeNull]
    public string Source { get; set; }
}
