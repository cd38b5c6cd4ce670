/*
 * Uppercase string values for a node's resume state: retry later, in progress, ready for
 * completion, completed, failed or expired.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model;

[ExcludeFromCodeCoverage]
public static class NodeResumeState
{
    public const string RetryLater = "RETRY_LATER";
    public const string InProgress = "IN_PROGRESS";
    public const string ReadyForCompletion = "READY_FOR_COMPLETION";
    public const string Completed = "COMPLETED";
    public const string Failed = "FAILED";
    public const string Expired = "EXPIRED";
}
