using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Services;

/// <summary>
/// Stores result from FileSystem.FileOrFolderQuery
/// </summary>
[ExcludeFromCodeCoverage]
public class PathTargetInfo
{
    /// <summary>
    /// Constructor for a success result with type and path
    /// </summary>
    public PathTargetInfo(LocalFileSystemObject fso)
    {
        // Null is rejected because every property is copied from this object.
        if (fso == null) throw new ArgumentNullException(nameof(fso));

        Path = fso.Path;
        Type = fso.TargetType;
        // The reason is copied whatever the type is, so callers should read it only when the type
        // is unknown.
        UnknownReason = fso.UnknownReason;
    }

    public string Path { get; }

    public TargetType Type { get; }

    public TargetTypeUnknownReason UnknownReason { get; }
}
