/*
 * Extends the auth library's IAppInfo contract with read-only strings for app identity, device
 * identifiers, storage, log and thumbnail paths, and naming and Pmet values.
 */
namespace Amazon.CloudDrive
{
    /// <summary>
    /// It has the same simple name as its base, so files importing both namespaces must qualify
    /// which one they mean.
    /// </summary>
    public interface IAppInfo : Amazon.Auth.Map.IAppInfo
    {
        string PackageName { get; }
        string Version { get; }
        string DeviceTypeId { get; }
        string DeviceSerialId { get; }
        string HttpUserAgentName { get; }
        string CommitId { get; }
        string AssemblyVersion { get; }
        string LocalStoragePath { get; }
        string DatabaseStoragePath { get; }
        string LogsPath { get; }
        string CrashLogsPath { get; }
        string SpectatorName { get; }
        string PmetDomain { get; }
        string PmetSource { get; }
        string InternalAppName { get; }
        string ThumbnailsPath { get; }
        string ThisDayThumbnailsPath { get; }
    }
}
