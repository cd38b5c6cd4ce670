/*
 * Navigates to a CloudDriveLink value through a single void method.
 */
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services;

public interface ICloudDriveWebNavigator
{
    void NavigateTo(CloudDriveLink urlType);
}
