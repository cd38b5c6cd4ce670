/*
 * Opens the terms-of-use page, picking the link according to whether the customer is signed in.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Launch Cloud Drive Terms of use link
    /// </summary>
    public class LaunchCloudDriveTermsOfUseLinkCommand : CommandBase
    {
        readonly ICloudDriveWebNavigator _cloudDriveWebNavigator;
        readonly IAppStatus _appStatus;

        public LaunchCloudDriveTermsOfUseLinkCommand(ICloudDriveWebNavigator cloudDriveWebNavigator, IAppStatus appStatus)
        {
            _cloudDriveWebNavigator = cloudDriveWebNavigator;
            _appStatus = appStatus;
        }

        public override void Execute(object parameter)
        {
            // A signed-in customer gets CloudDriveLink.TermsOfUse and anyone else gets
            // TermsOfUseFlag; the command parameter is not used.
            _cloudDriveWebNavigator.NavigateTo(_appStatus.IsCustomerSignedIn ? CloudDriveLink.TermsOfUse : CloudDriveLink.TermsOfUseFlag);
        }
    }
}
