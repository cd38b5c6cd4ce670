using System;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services;

/// <summary>
/// Opens a page of the cloud store's web site in the browser; the address comes from the
/// customer's domain.
/// </summary>
public class CloudDriveWebNavigator : ICloudDriveWebNavigator
{
    private readonly IDomainProvider _domainProvider;
    private readonly IBrowserLauncher _browserLauncher;

    public CloudDriveWebNavigator(IDomainProvider domainProvider, IBrowserLauncher browserLauncher)
    {
        _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
        _browserLauncher = browserLauncher ?? throw new ArgumentNullException(nameof(browserLauncher));
    }

    public void NavigateTo(CloudDriveLink urlType)
    {
        _browserLauncher.LaunchUrl(_domainProvider.BuildLink(urlType));
    }
}
