/*
 * Read-only update settings (installer URL, arguments, timings, flags and source) that
 * IAppUpdateService methods take as input.
 */
namespace Amazon.CloudDrive.Infrastructure;

public interface IUpdateSettings
{
    string StubInstallerUrl { get; }

    string Arguments { get; }

    int DialUpValue { get; }

    int AutoUpdateAfterTimeInSeconds { get; }

    bool UpdateExists { get; }

    bool NotifyUpdateForSync { get; }

    Pivots.Source Source { get; }
}
