/*
 * Pairs a cloud drive picker view model with an album picker view model, exposing both through one
 * ICloudTransferViewModel for a download flow.
 */
using Amazon.CloudDrive.UI.AlbumPicker;
using NullGuard;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class CloudDriveDownloadViewModel : ICloudTransferViewModel
    {
        public CloudDriveDownloadViewModel(CloudDrivePickerViewModel cloudDrivePickerViewModel,
            AlbumPickerViewModel albumPickerViewModel)
        {
            // Both arguments are required: a null one throws before anything is assigned, so
            // neither read-only property is ever null on a constructed instance.
            if (cloudDrivePickerViewModel == null) throw new ArgumentNullException(nameof(cloudDrivePickerViewModel));
            if (albumPickerViewModel == null) throw new ArgumentNullException(nameof(albumPickerViewModel));
            CloudDrivePickerViewModel = cloudDrivePickerViewModel;
            AlbumPickerViewModel = albumPickerViewModel;
        }

        public CloudDrivePickerViewModel CloudDrivePickerViewModel { get; }
        public AlbumPickerViewModel AlbumPickerViewModel { get; }
    }
}
