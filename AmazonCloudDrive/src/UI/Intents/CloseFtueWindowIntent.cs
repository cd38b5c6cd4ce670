namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating that the desired window has been closed.
/// </summary>
public class CloseFtueWindowIntent : UserIntentEvent
{
    /// <summary>
    /// The flag tells whether the window closed after the first-run flow was completed.
    /// </summary>
    public CloseFtueWindowIntent(bool completedFtue)
    {
        CompletedFtue = completedFtue;
    }

    public bool CompletedFtue { get; }
}
