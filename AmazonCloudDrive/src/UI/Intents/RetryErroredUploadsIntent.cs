using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating the user wants to retry the errored uploads belonging to a certain backup schedule
/// </summary>
public class RetryErroredUploadsIntent : UserIntentEvent
{
    /// <summary>
    /// Leaves ScheduleId null, the same as passing null to the other constructor.
    /// </summary>
    public RetryErroredUploadsIntent()
    {
    }

    /// <summary>
    /// Null is allowed. The schedule id picks which backup schedule's uploads to retry.
    /// </summary>
    public RetryErroredUploadsIntent([CanBeNull] string scheduleId)
    {
        ScheduleId = scheduleId;
    }

    public string ScheduleId { get; set; }
}
