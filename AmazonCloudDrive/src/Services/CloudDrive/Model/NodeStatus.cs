/*
 * Node status strings; INodeService uses Available as its default status filter for children and
 * counts.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model;

[ExcludeFromCodeCoverage]
public static class NodeStatus
{
    public const string Available = "AVAILABLE";
    public const string Pending = "PENDING";
    public const string Trash = "TRASH";
    public const string Purged = "PURGED";
}
