/*
 * Node type strings; Source is mixed case, unlike the uppercase FILE and GROUP.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model;

[ExcludeFromCodeCoverage]
public static class NodeType
{
    public const string File = "FILE";
    public const string Group = "GROUP";
    public const string Source = "Source";
}
