/*
 * Node kind strings; File equals NodeType.File and Group equals NodeType.Group, so the two
 * constant sets overlap in value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model;

[ExcludeFromCodeCoverage]
public static class NodeKind
{
    public const string File = "FILE";
    public const string Folder = "FOLDER";
    public const string Asset = "ASSET";
    public const string Group = "GROUP";
    public const string VisualCollection = "VISUAL_COLLECTION";
}
