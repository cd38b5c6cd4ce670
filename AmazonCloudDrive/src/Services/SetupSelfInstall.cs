/*
 * TargetType is a bit-flag set with Unknown as zero, so File|Folder is 1|2 = 3; the file also
 * holds the unknown-reason and installer-mode enums.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;

namespace Amazon.CloudDrive.Services;

[Flags]
public enum TargetType
{
    Unknown = 0,
    File = 1 << 0,
    Folder = 1 << 1,
    Album = 1 << 2
}

public enum TargetTypeUnknownReason
{
    None,
    NotFound,
    Permissions
}

public enum StubInstallerMode
{
    Quiet,
    Unattended
}
