/*
 * Holds the string constant for the live-video asset type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model;

[ExcludeFromCodeCoverage]
public static class NodeAssetType
{
    public const string LiveVideo = "LIVE_VIDEO";
}
