/*
 * Upload selection kinds; Files is the default value 0.
 */
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public enum UploadSelectionType
    {
        Files,
        Folders
    }
}
