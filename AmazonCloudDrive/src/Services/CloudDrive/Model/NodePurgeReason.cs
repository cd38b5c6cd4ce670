/*
 * Uppercase strings naming why a node was purged: manually, or on trash, trial or legacy expiry.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model;

[ExcludeFromCodeCoverage]
public static class NodePurgeReason
{
    public const string Manual = "MANUAL";
    public const string ExpiredTrash = "EXPIRED_TRASH";
    public const string ExpiredTrial = "EXPIRED_TRIAL";
    public const string ExpiredLegacy = "EXPIRED_LEGACY";
}
