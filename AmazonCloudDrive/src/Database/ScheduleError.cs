/*
 * Lists the reasons a schedule cannot run. Each Description holds a text key, and None plus the
 * last three codes have an empty Description.
 */
using System.ComponentModel;
using Amazon.CloudDrive.Services.CloudDrive.Model;
namespace Amazon.CloudDrive.Database;

/// <summary>
/// These need to be unique, do not change the values here without updating DatabaseContext scripts
/// </summary>
public enum ScheduleError
{
    [Description("")]
    None             = 0,

    [Description("clouddrive_desktop_statuswindow_scheduleconfiguration_missinglocalpatherrormessage")]
    LocalFolderNotFound = 1,

    [Description("clouddrive_desktop_statuswindow_scheduleconfiguration_missingcloudpatherrormessage")]
    DestinationNodeNotAvailable  = 2,

    [Description("clouddrive_desktop_statuswindow_scheduleconfiguration_missingexternaldrive_errormessage")]
    ExternalDriveMissing  = 3,

    [Description("clouddrive_desktop_statuswindow_scheduleconfiguration_nameconflict")]
    NameConflict  = 4,
    /// <summary>
    /// An empty Description here, as on the next two members, leaves no text key to look up.
    /// </summary>
    [Description("")]
    ConnectionError = 5,
    [Description("")]
    ExternalDriveNotIdentified = 6,
    [Description("")]
    SourceNodeNotAvailable = 7
}
